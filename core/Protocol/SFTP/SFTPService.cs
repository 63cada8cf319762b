/*
 * Reaches a server over SFTP with SSH.NET. Connect builds the connection details from the key
 * files, the site's password and its proxy, opens the session through ProtocolHelper.Retry and
 * returns the start folder. The other members work on the SftpClient that Connect stored, so
 * Connect must come first, and Disconnect clears it. Calls that SSH.NET offers only synchronously
 * are moved to the thread pool with Task.Run, and DeleteDir removes a tree by calling ListDir,
 * DeleteFile and itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace FTPRushCore.Protocol.SFTP
{
    /// <summary>
    /// SFTP through SSH.NET. Logs in with the key files of Options.Setting.SFTPKeyFiles, tried in
    /// turn, then with the site's password.
    /// </summary>
    public class SFTPService : IClient
    {
        private SftpClient _client;

        public SFTPService(Server server)
        {
            Server = server;
        }

        public Server Server { get; }

        /// <summary>
        /// Also reads the session's own state, so a dropped connection shows as not connected
        /// before Disconnect runs.
        /// </summary>
        public bool IsConnected => _client != null && _client.IsConnected;

        public bool CanAppend => true;

        public async Task<string> Connect(CancellationToken token)
        {
            _client = new SftpClient(CreateConnectionInfo());
            if (Options.Setting.DataConnectionTimeOut > 0)
                _client.OperationTimeout = TimeSpan.FromSeconds(Options.Setting.DataConnectionTimeOut);
            // Authentication failures pass straight through, since the same credentials would fail
            // again; other errors are retried under the settings.
            await ProtocolHelper.Retry(() => _client.ConnectAsync(token), ex => !(ex is SshAuthenticationException), token);
            Rush.Log(LogFrom.Protocol, LogLevel.Status, Server.DisplayText + ": " + _client.ConnectionInfo.ServerVersion);
            // A configured start path wins; otherwise the result is the folder the server puts the
            // user in after login.
            return Rush.FormatDir(string.IsNullOrEmpty(Server.DefaultRemotePath) ? _client.WorkingDirectory : Server.DefaultRemotePath);
        }

        private ConnectionInfo CreateConnectionInfo()
        {
            var methods = new List<AuthenticationMethod>();
            var keys = new List<IPrivateKeySource>();
            foreach (var keyFile in Options.Setting.SFTPKeyFiles)
            {
                // A key file that fails to load is logged and skipped, so one bad file does not
                // stop the other keys or the password login.
                try
                {
                    keys.Add(new PrivateKeyFile(keyFile.Path, string.IsNullOrEmpty(keyFile.Password) ? null : keyFile.Password));
                }
                catch (Exception ex)
                {
                    Rush.Log(LogFrom.Protocol, LogLevel.Warning, keyFile.Path + ": " + ex.Message);
                }
            }
            if (keys.Count > 0)
                methods.Add(new PrivateKeyAuthenticationMethod(Server.Username, keys.ToArray()));
            // The password method is always added, after any key method, and a missing password is
            // sent as empty.
            methods.Add(new PasswordAuthenticationMethod(Server.Username, Server.Password ?? string.Empty));

            var proxy = Server.GetProxy();
            // Any proxy type other than HTTP is used as SOCKS5.
            var info = proxy == null
                ? new ConnectionInfo(Server.Host, Server.Port, Server.Username, methods.ToArray())
                : new ConnectionInfo(Server.Host, Server.Port, Server.Username,
                    proxy.Type == ProxyType.HTTP ? ProxyTypes.Http : ProxyTypes.Socks5,
                    proxy.Host, proxy.Port, proxy.Username, proxy.Password, methods.ToArray());
            if (Options.Setting.ConnectionTimeOut > 0)
                info.Timeout = TimeSpan.FromSeconds(Options.Setting.ConnectionTimeOut);
            return info;
        }

        public Task Disconnect()
        {
            // The field is cleared first, so IsConnected turns false at once and a second call
            // finds nothing to close. The finally block disposes the client even when Disconnect
            // throws.
            var client = _client;
            _client = null;
            return client == null ? Task.CompletedTask : Task.Run(() =>
            {
                try
                {
                    client.Disconnect();
                }
                finally
                {
                    client.Dispose();
                }
            });
        }

        public Task<List<RushFileInfo>> ListDir(string dir, CancellationToken token)
        {
            // The token only keeps the work from starting; a listing already running is not
            // interrupted. The "." and ".." entries are dropped.
            return Task.Run(() => _client.ListDirectory(dir).Where(f => f.Name != "." && f.Name != "..").Select(ToFileInfo).ToList(), token);
        }

        private static RushFileInfo ToFileInfo(ISftpFile file)
        {
            return new RushFileInfo(file.Name, file.IsDirectory, file.IsDirectory ? 0 : file.Length, file.LastWriteTime);
        }

        public Task<RushFileInfo> GetInfo(string path, CancellationToken token)
        {
            return Task.Run(() =>
            {
                try
                {
                    // The trailing slash is removed before the lookup, and a missing path gives
                    // null instead of an exception.
                    return ToFileInfo(_client.Get(path.TrimEnd('/')));
                }
                catch (SftpPathNotFoundException)
                {
                    return null;
                }
            }, token);
        }

        public Task CreateDir(string path, CancellationToken token)
        {
            return Task.Run(() => _client.CreateDirectory(path.TrimEnd('/')), token);
        }

        public Task DeleteFile(string path, CancellationToken token)
        {
            return _client.DeleteFileAsync(path, token);
        }

        public async Task DeleteDir(string path, CancellationToken token)
        {
            // Contents are deleted first, depth first, so each folder is empty by the time it is
            // removed. Trimming the slash keeps child paths from getting a double slash.
            path = path.TrimEnd('/');
            foreach (var item in await ListDir(path, token))
            {
                if (item.Dir)
                    await DeleteDir(path + "/" + item.Name, token);
                else
                    await DeleteFile(path + "/" + item.Name, token);
            }
            await Task.Run(() => _client.DeleteDirectory(path), token);
        }

        public Task Rename(string from, string to, CancellationToken token)
        {
            return _client.RenameFileAsync(from.TrimEnd('/'), to.TrimEnd('/'), token);
        }

        public async Task<Stream> OpenRead(string path, long offset, CancellationToken token)
        {
            var stream = await _client.OpenAsync(path, FileMode.Open, FileAccess.Read, token);
            stream.Seek(offset, SeekOrigin.Begin);
            return stream;
        }

        public async Task Upload(Stream source, string path, long offset, CancellationToken token)
        {
            // With an offset, the existing file is kept (or one is made); with 0, it is replaced.
            using (var target = await _client.OpenAsync(path, offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write, token))
            {
                // Cuts off anything past the offset left by an earlier attempt. For example, a
                // 1000-byte partial file resumed at 600 becomes 600 bytes, and the rest is written
                // from there.
                target.SetLength(offset);
                target.Seek(offset, SeekOrigin.Begin);
                await source.CopyToAsync(target, 81920, token);
            }
        }

        public Task SetModified(string path, DateTime time, CancellationToken token)
        {
            return Task.Run(() => _client.SetLastWriteTime(path, time), token);
        }
    }
}

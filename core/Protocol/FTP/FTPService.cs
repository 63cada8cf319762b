/*
 * Implements the client interface for FTP and FTPS on FluentFTP's async client. Connect builds a
 * configured client, optionally behind a SOCKS5 or HTTP proxy, and stores it in one field that the
 * other members then use, so Connect must succeed first and Disconnect clears it. File operations
 * map almost one to one onto FluentFTP calls; uploads read the final server reply themselves. FXP
 * drives two connected instances by raw commands to copy between servers, switching their data
 * protection for the copy and restoring it after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;
using FluentFTP.Exceptions;
using FluentFTP.Proxy.AsyncProxy;
using FTPRushCore.Models;
using FTPRushCore.Settings;

namespace FTPRushCore.Protocol.FTP
{
    /// <summary>
    /// FTP and FTPS (implicit or explicit TLS) through FluentFTP, with the site's proxy and the
    /// FTP options. The server's certificate is accepted as it is.
    /// </summary>
    public class FTPService : IClient
    {
        /// <summary>
        /// Replaced on each connect attempt and set to null by Disconnect; members other than
        /// Connect, Disconnect and IsConnected use it without a null check.
        /// </summary>
        private AsyncFtpClient _ftp;

        public FTPService(Server server)
        {
            Server = server;
        }

        public Server Server { get; }

        public bool IsConnected => _ftp != null && _ftp.IsConnected;

        /// <summary>
        /// A positive offset makes Upload use APPE.
        /// </summary>
        public bool CanAppend => true;

        public async Task<string> Connect(CancellationToken token)
        {
            // The second argument is false for FtpAuthenticationException, setting a rejected
            // login apart from other failures; each attempt builds a fresh client, so _ftp ends up
            // holding the last one.
            await ProtocolHelper.Retry(async () =>
            {
                // FluentFTP's Connect heeds neither the token nor its own timeouts while it waits
                // for the greeting, so on Cancel or after the timeout the client is disposed,
                // without the QUIT that would wait behind the greeting.
                var ftp = _ftp = CreateFtpClient();
                using (var login = CancellationTokenSource.CreateLinkedTokenSource(token))
                using (login.Token.Register(() => { ftp.Config.DisconnectWithQuit = false; ftp.Dispose(); }))
                {
                    // The setting is in seconds: 30 gives a 30000 ms deadline, linked with the
                    // caller's token.
                    login.CancelAfter(Options.Setting.ConnectionTimeOut * 1000);
                    await ftp.Connect(login.Token);
                }
            }, ex => !(ex is FtpAuthenticationException), token);
            // Only without a default path is the server asked (PWD) for its current folder.
            var dir = string.IsNullOrEmpty(Server.DefaultRemotePath) ? await _ftp.GetWorkingDirectory(token) : Server.DefaultRemotePath;
            return Rush.FormatDir(dir);
        }

        private AsyncFtpClient CreateFtpClient()
        {
            var setting = Options.Setting;
            // An empty user name logs in as anonymous, also through a proxy.
            var user = string.IsNullOrEmpty(Server.Username) ? "anonymous" : Server.Username;
            var proxy = Server.GetProxy();
            AsyncFtpClient ftp;
            if (proxy == null)
            {
                ftp = new AsyncFtpClient(Server.Host, user, Server.Password, Server.Port);
            }
            else
            {
                var profile = new FtpProxyProfile
                {
                    ProxyHost = proxy.Host,
                    ProxyPort = proxy.Port,
                    ProxyCredentials = string.IsNullOrEmpty(proxy.Username) ? null : new NetworkCredential(proxy.Username, proxy.Password),
                    FtpHost = Server.Host,
                    FtpPort = Server.Port,
                    FtpCredentials = new NetworkCredential(user, Server.Password)
                };
                // The profile carries both the proxy and the FTP host; the subclasses below decide
                // whether data connections use the proxy too.
                ftp = proxy.Type == ProxyType.SOCKS5 ? (AsyncFtpClient)new Socks5Proxy(profile) : new HttpProxy(profile);
            }
            var config = ftp.Config;
            // Any mode other than Implicit or Explicit means plain FTP.
            config.EncryptionMode = Server.FTPEnryptMode == FTPEnryptMode.Implicit ? FtpEncryptionMode.Implicit
                : Server.FTPEnryptMode == FTPEnryptMode.Explicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
            config.DataConnectionEncryption = setting.SSLOnData;
            config.ValidateAnyCertificate = true;
            // All timeouts are stored in seconds and FluentFTP takes milliseconds.
            config.ConnectTimeout = setting.ConnectionTimeOut * 1000;
            config.ReadTimeout = setting.ConnectionTimeOut * 1000;
            config.DataConnectionConnectTimeout = setting.DataConnectionTimeOut * 1000;
            config.DataConnectionReadTimeout = setting.DataConnectionTimeOut * 1000;
            // 1 forces PASV, 2 forces PORT, any other value uses FluentFTP's AutoPassive.
            config.DataConnectionType = setting.FTPDataTransferMode == 1 ? FtpDataConnectionType.PASV
                : setting.FTPDataTransferMode == 2 ? FtpDataConnectionType.PORT : FtpDataConnectionType.AutoPassive;
            // The options page stores FluentFTP's numbers up to IBM (IBMzOS), then NonStop as 7;
            // its Legacy (-1) FluentFTP no longer has, so it parses as Auto.
            config.ListingParser = setting.FTPListParser == 7 ? FtpParser.NonStop : (FtpParser)Math.Max(setting.FTPListParser, 0);
            // Listed times are converted to local time, the same basis LocalClient's file times
            // use.
            config.TimeConversion = FtpDate.LocalTime;
            // 0 keeps FluentFTP's default encoding; any other value is a code page number.
            if (setting.FTPCharset != 0)
                ftp.Encoding = Encoding.GetEncoding(setting.FTPCharset);
            // Every FluentFTP trace line passes through Log below.
            ftp.LegacyLogger = Log;
            return ftp;
        }

        /// <summary>
        /// Commands and replies always reach the log; FluentFTP's own trace only with
        /// ShowDetailLog.
        /// </summary>
        private static void Log(FtpTraceLevel level, string msg)
        {
            // Strips the prefix at each line start, so "Response: 230 Logged in" is logged as "230
            // Logged in".
            var text = Regex.Replace(msg, @"^(Command|Response|Status):\s*", string.Empty, RegexOptions.Multiline);
            // The prefix test uses the raw message and wins over the level; any level other than
            // Info, Warn and Error is shown only with ShowDetailLog.
            if (msg.StartsWith("Command:"))
                Rush.Log(LogFrom.Protocol, LogLevel.Command, text);
            else if (msg.StartsWith("Response:"))
                Rush.Log(LogFrom.Protocol, LogLevel.Response, text);
            else if (level == FtpTraceLevel.Warn || level == FtpTraceLevel.Error)
                Rush.Log(LogFrom.Protocol, level == FtpTraceLevel.Warn ? LogLevel.Warning : LogLevel.Error, text);
            else if (level == FtpTraceLevel.Info || Options.Setting.ShowDetailLog)
                Rush.Log(LogFrom.Protocol, LogLevel.Status, text);
        }

        private static FtpListOption ListOption
        {
            get
            {
                // 1 LIST, 2 STAT, 3 NLST; any other value leaves the choice to FluentFTP.
                switch (Options.Setting.FTPListCommand)
                {
                    case 1:
                        return FtpListOption.ForceList;
                    case 2:
                        return FtpListOption.UseStat;
                    case 3:
                        return FtpListOption.ForceNameList;
                    default:
                        return FtpListOption.Auto;
                }
            }
        }

        public async Task Disconnect()
        {
            if (_ftp == null)
                return;
            try
            {
                await _ftp.Disconnect();
            }
            finally
            {
                // Dispose and clearing run even when the goodbye fails, so IsConnected turns false
                // and the error still reaches the caller.
                _ftp.Dispose();
                _ftp = null;
            }
        }

        public async Task<List<RushFileInfo>> ListDir(string dir, CancellationToken token)
        {
            var items = await _ftp.GetListing(dir, ListOption, token);
            return items.Where(i => i.Name != "." && i.Name != "..").Select(ToInfo).ToList();
        }

        private static RushFileInfo ToInfo(FtpListItem item)
        {
            // A name listing gives no size (-1), which a RushFileInfo would take for a shortcut.
            bool dir = item.Type == FtpObjectType.Directory;
            // Folders always get size 0, so their own listed size is ignored.
            return new RushFileInfo(item.Name, dir, dir ? 0 : Math.Max(item.Size, 0), item.Modified);
        }

        public async Task<RushFileInfo> GetInfo(string path, CancellationToken token)
        {
            // A trailing slash is dropped so a folder path names the folder itself.
            path = path.TrimEnd('/');
            // With MLST one command answers; without it, up to four (folder test, file test, size,
            // time) are needed.
            if (_ftp.HasFeature(FtpCapability.MLST))
            {
                var item = await _ftp.GetObjectInfo(path, false, token);
                return item == null ? null : ToInfo(item);
            }
            var name = Rush.GetPathLastPart(path);
            if (await _ftp.DirectoryExists(path, token))
                return new RushFileInfo(name, true, 0, DateTime.MinValue);
            if (!await _ftp.FileExists(path, token))
                return null;
            // The 0 is what FluentFTP returns when the size cannot be read.
            return new RushFileInfo(name, false, await _ftp.GetFileSize(path, 0, token), await _ftp.GetModifiedTime(path, token));
        }

        public Task CreateDir(string path, CancellationToken token)
        {
            // true also creates missing parent folders.
            return _ftp.CreateDirectory(path.TrimEnd('/'), true, token);
        }

        public Task DeleteFile(string path, CancellationToken token)
        {
            return _ftp.DeleteFile(path, token);
        }

        public Task DeleteDir(string path, CancellationToken token)
        {
            return _ftp.DeleteDirectory(path.TrimEnd('/'), token);
        }

        public Task Rename(string from, string to, CancellationToken token)
        {
            return _ftp.Rename(from.TrimEnd('/'), to.TrimEnd('/'), token);
        }

        public async Task<Stream> OpenRead(string path, long offset, CancellationToken token)
        {
            return await _ftp.OpenRead(path, FtpDataType.Binary, offset, false, token);
        }

        public async Task Upload(Stream source, string path, long offset, CancellationToken token)
        {
            // APPE writes at the server file's end and does not send offset, so offset must equal
            // the target's current length.
            using (var target = offset > 0 ? await _ftp.OpenAppend(path, FtpDataType.Binary, false, token) : await _ftp.OpenWrite(path, FtpDataType.Binary, false, token))
            {
                await source.CopyToAsync(target, 81920, token);
            }
            // The stream must be closed first; only then does the server send the transfer's final
            // reply, and a failure there throws.
            var reply = await _ftp.GetReply(token);
            if (!reply.Success)
                throw new FtpCommandException(reply);
        }

        public Task SetModified(string path, DateTime time, CancellationToken token)
        {
            return _ftp.SetModifiedTime(path, time, token);
        }

        /// <summary>
        /// Sends a raw command; the command and the reply go to the log.
        /// </summary>
        public async void Command(string command)
        {
            try
            {
                await _ftp.Execute(command, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Protocol, LogLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// Server-to-server copy (FXP) of sourcePath on this server to targetPath on target,
        /// appending from offset when above 0. The target listens (PASV) and gets its STOR before
        /// this server is told to RETR, so a target that takes the connection at once still
        /// receives the data. Between TLS sites the data channel is protected when
        /// Options.Setting.SSLOnFXP, with this server as the TLS client (SSCN), else in clear.
        /// </summary>
        public async Task FXP(string sourcePath, FTPService target, string targetPath, long offset, CancellationToken token)
        {
            var source = _ftp;
            var dest = target._ftp;
            // Protection commands are sent only when both control connections are encrypted;
            // otherwise no PBSZ or PROT is sent and data goes in clear.
            bool tls = source.IsEncrypted && dest.IsEncrypted;
            bool ssl = tls && Options.Setting.SSLOnFXP;
            try
            {
                if (tls)
                {
                    await Protect(source, ssl, token);
                    await Protect(dest, ssl, token);
                    if (ssl)
                        await Execute(source, "SSCN ON", 200, token);
                }
                await Execute(source, "TYPE I", 200, token);
                await Execute(dest, "TYPE I", 200, token);
                var pasv = await Execute(dest, "PASV", 200, token);
                await Execute(source, "PORT " + Regex.Match(pasv.Message, @"\d+,\d+,\d+,\d+,\d+,\d+").Value, 200, token);
                if (offset > 0)
                    await Execute(source, "REST " + offset, 300, token);
                // Only the preliminary 1xx reply is awaited for each transfer command; the final
                // replies of both sides are collected together below.
                await Execute(dest, (offset > 0 ? "APPE " : "STOR ") + targetPath, 100, token);
                await Execute(source, "RETR " + sourcePath, 100, token);
                var sent = source.GetReply(token);
                var received = dest.GetReply(token);
                // Both final replies are read concurrently and checked in order, source first; any
                // non-success throws.
                foreach (var reply in await Task.WhenAll(sent, received))
                {
                    if (!reply.Success)
                        throw new FtpCommandException(reply);
                }
            }
            finally
            {
                // The cleanup runs after a failure too, turning SSCN off and resetting each side's
                // PROT to its own configured data encryption so FluentFTP's later transfers match
                // its settings.
                if (ssl)
                    await Execute(source, "SSCN OFF", 200, token);
                if (tls)
                {
                    await Protect(source, source.Config.DataConnectionEncryption, token);
                    await Protect(dest, dest.Config.DataConnectionEncryption, token);
                }
            }
        }

        private static async Task Protect(AsyncFtpClient ftp, bool on, CancellationToken token)
        {
            // PBSZ 0 must precede PROT; P protects data connections, C leaves them clear.
            await Execute(ftp, "PBSZ 0", 200, token);
            await Execute(ftp, on ? "PROT P" : "PROT C", 200, token);
        }

        /// <summary>
        /// Sends a command and throws unless the reply is of the expected kind (100, 200 or 300).
        /// </summary>
        private static async Task<FtpReply> Execute(AsyncFtpClient ftp, string command, int kind, CancellationToken token)
        {
            var reply = await ftp.Execute(command, token);
            // kind 200 becomes '2', so "226" passes and "550" throws; a reply with no code throws
            // too.
            if (reply.Code.Length == 0 || reply.Code[0] != (char)('0' + kind / 100))
                throw new FtpCommandException(reply);
            return reply;
        }

        /// <summary>
        /// With ProxyOnData off, data connections go straight to the server.
        /// </summary>
        private sealed class Socks5Proxy : AsyncFtpClientSocks5Proxy
        {
            public Socks5Proxy(FtpProxyProfile profile) : base(profile)
            {
            }

            protected override Task ConnectAsync(FtpSocketStream stream, string host, int port, FtpIpVersion ipVersions, CancellationToken token)
            {
                // ProxyOnData is read at each data connection, so changing it applies without
                // reconnecting; off means a direct socket to host and port.
                return Options.Setting.ProxyOnData ? base.ConnectAsync(stream, host, port, ipVersions, token) : stream.ConnectAsync(host, port, ipVersions, token);
            }
        }

        private sealed class HttpProxy : AsyncFtpClientHttp11Proxy
        {
            public HttpProxy(FtpProxyProfile profile) : base(profile)
            {
            }

            protected override Task ConnectAsync(FtpSocketStream stream, string host, int port, FtpIpVersion ipVersions, CancellationToken token)
            {
                return Options.Setting.ProxyOnData ? base.ConnectAsync(stream, host, port, ipVersions, token) : stream.ConnectAsync(host, port, ipVersions, token);
            }
        }
    }
}

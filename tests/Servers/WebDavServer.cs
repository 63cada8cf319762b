using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using FTPRushCore.Models;

namespace FTPRush.Tests
{
    /// <summary>
    /// Real WebDAV server (Debian apache2, mod_dav_fs, basic authentication) on a free loopback
    /// port, serving a temp root folder at "/", or for OwnCloud at /remote.php/webdav only.
    /// </summary>
    public sealed class WebDavServer : ServerProcess
    {
        public const string User = "rush";
        public const string Password = "secret";

        private readonly ServerProtocol _protocol;

        public WebDavServer(ServerProtocol protocol = ServerProtocol.WebDAV)
        {
            _protocol = protocol;
            Root = Path.Combine(Folder, "root");
            Directory.CreateDirectory(Root);
            var documentRoot = protocol == ServerProtocol.OwnCloud ? Directory.CreateDirectory(Path.Combine(Folder, "www")).FullName : Root;
            Port = FreePort();
            Run("htpasswd", $"-cb \"{Folder}/htpasswd\" {User} {Password}");
            // Apache refuses to serve as root: it then serves as www-data, which owns the folder.
            bool asRoot = Environment.UserName == "root";
            if (asRoot)
                Run("chown", $"-R www-data:www-data \"{Folder}\"");
            var modules = "";
            foreach (var module in new[] { "mpm_prefork", "authz_core", "authn_core", "authn_file", "auth_basic", "authz_user", "alias", "dav", "dav_fs" })
                modules += $"LoadModule {module}_module /usr/lib/apache2/modules/mod_{module}.so\n";
            File.WriteAllText(Path.Combine(Folder, "httpd.conf"), modules + $@"
{(asRoot ? "User www-data\nGroup www-data" : "")}
ServerName 127.0.0.1
Listen 127.0.0.1:{Port}
PidFile ""{Folder}/httpd.pid""
ErrorLog ""{Folder}/error.log""
DefaultRuntimeDir ""{Folder}""
DAVLockDB ""{Folder}/davlock""
DocumentRoot ""{documentRoot}""
Alias /remote.php/webdav ""{Root}""
<Directory ""{Root}"">
    DAV On
    AuthType Basic
    AuthName WebDAV
    AuthUserFile ""{Folder}/htpasswd""
    Require valid-user
</Directory>
");
            // Its own session: apache stops by signalling its whole process group.
            Process = Process.Start(new ProcessStartInfo("setsid", $"/usr/sbin/apache2 -DFOREGROUND -f \"{Folder}/httpd.conf\"") { UseShellExecute = false });
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        break;
                }
                catch (SocketException) when (i < 100 && !Process.HasExited)
                {
                    Thread.Sleep(100);
                }
                catch (SocketException)
                {
                    Dispose();
                    throw new InvalidOperationException("apache2 did not start (apache2, apache2-utils)");
                }
            }
        }

        public int Port { get; }

        /// <summary>
        /// The local folder the site's "/" shows.
        /// </summary>
        public string Root { get; }

        public Server ToServer()
        {
            return new Server { Protocol = _protocol, Host = "127.0.0.1", Port = Port, Username = User, Password = Password };
        }

        protected override void Stop()
        {
            // SIGTERM: the parent stops its children too.
            if (!Process.HasExited)
                Run("kill", Process.Id.ToString());
        }
    }
}

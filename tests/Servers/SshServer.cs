using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FTPRushCore.Models;

namespace FTPRush.Tests
{
    /// <summary>
    /// Real sshd (Debian openssh-server) on a free loopback port, with its own config, host key and
    /// account in a temp folder. The account exists for this sshd alone: libnss-wrapper gives it
    /// the current uid, Root as home and Password; its authorized key (KeyFile, protected with
    /// KeyPassphrase) is made by ssh-keygen.
    /// </summary>
    public sealed class SshServer : IDisposable
    {
        public const string User = "rushtest";
        public const string Password = "secret";
        public const string KeyPassphrase = "key phrase";
        // crypt(3) SHA-512 of Password.
        private const string PasswordHash = "$6$rushtest$l1XQvjdWsYbmSdbs5ET6M.pQWkalqs4KuiN63HXCiWkMutEZcsQjeB8bQlJKBUKPRJNAA1YeDCk5qmH/P2Ld0/";

        private readonly string _folder;
        private readonly Process _process;

        public SshServer()
        {
            _folder = TestEnvironment.NewFolder();
            Root = Path.Combine(_folder, "home");
            Directory.CreateDirectory(Root);
            KeyFile = Path.Combine(_folder, "user_key");
            var hostKey = Path.Combine(_folder, "host_key");
            Run("/usr/bin/ssh-keygen", $"-q -t ed25519 -N \"\" -f \"{hostKey}\"");
            Run("/usr/bin/ssh-keygen", $"-q -t ed25519 -N \"{KeyPassphrase}\" -f \"{KeyFile}\"");

            var status = File.ReadAllLines("/proc/self/status");
            string Id(string key) => status.First(l => l.StartsWith(key)).Split('\t')[1];
            File.WriteAllText(Path.Combine(_folder, "passwd"),
                File.ReadAllText("/etc/passwd") + $"{User}:x:{Id("Uid:")}:{Id("Gid:")}::{Root}:/bin/sh\n");
            File.WriteAllText(Path.Combine(_folder, "shadow"), $"{User}:{PasswordHash}:19000:0:99999:7:::\n");
            File.Copy("/etc/group", Path.Combine(_folder, "group"));
            var config = Path.Combine(_folder, "sshd_config");
            File.WriteAllText(config, string.Join("\n",
                "ListenAddress 127.0.0.1",
                "HostKey " + hostKey,
                "PidFile none",
                "UsePAM no",
                "PasswordAuthentication yes",
                "KbdInteractiveAuthentication no",
                "PubkeyAuthentication yes",
                "AuthorizedKeysFile " + KeyFile + ".pub",
                "StrictModes no",
                "PermitRootLogin yes",
                // Not internal-sftp: under libnss-wrapper it lists the session's first folder twice.
                "Subsystem sftp /usr/lib/openssh/sftp-server", ""));

            // sshd run by root wants its privilege separation folder; a system that never started
            // the ssh service lacks it.
            if (Id("Uid:") == "0")
                Directory.CreateDirectory("/run/sshd");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The log goes to a file: a pipe would be held open by the sessions sshd forks.
            var log = Path.Combine(_folder, "sshd.log");
            var info = new ProcessStartInfo("/usr/sbin/sshd", $"-D -E \"{log}\" -f \"{config}\" -p {Port}") { UseShellExecute = false };
            info.EnvironmentVariables["LD_PRELOAD"] = Directory.GetDirectories("/usr/lib")
                .Select(d => Path.Combine(d, "libnss_wrapper.so")).FirstOrDefault(File.Exists) ?? "libnss_wrapper.so";
            info.EnvironmentVariables["NSS_WRAPPER_PASSWD"] = Path.Combine(_folder, "passwd");
            info.EnvironmentVariables["NSS_WRAPPER_GROUP"] = Path.Combine(_folder, "group");
            info.EnvironmentVariables["NSS_WRAPPER_SHADOW"] = Path.Combine(_folder, "shadow");
            _process = Process.Start(info);
            string Log() => File.Exists(log) ? File.ReadAllText(log) : string.Empty;
            for (int i = 0; i < 200 && !_process.HasExited && !Log().Contains("Server listening"); i++)
                Thread.Sleep(100);
            if (!Log().Contains("Server listening"))
            {
                Dispose();
                throw new InvalidOperationException("sshd did not start (openssh-server, libnss-wrapper): " + Log());
            }
        }

        public int Port { get; }

        /// <summary>
        /// The account's home, where the login lands.
        /// </summary>
        public string Root { get; }

        /// <summary>
        /// The private key the account accepts, protected with KeyPassphrase.
        /// </summary>
        public string KeyFile { get; }

        public Server ToServer()
        {
            return new Server
            {
                Protocol = ServerProtocol.SFTP,
                Host = "127.0.0.1",
                Port = Port,
                Username = User,
                Password = Password
            };
        }

        private static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(file + " failed");
            }
        }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                    _process.Kill();
                _process.WaitForExit();
            }
            catch (InvalidOperationException)
            {
            }
            _process.Dispose();
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

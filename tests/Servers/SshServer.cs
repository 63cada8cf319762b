using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    public sealed class SshServer : ServerProcess
    {
        public const string User = "rushtest";
        public const string Password = "secret";
        public const string KeyPassphrase = "key phrase";
        // crypt(3) SHA-512 of Password.
        private const string PasswordHash = "$6$rushtest$l1XQvjdWsYbmSdbs5ET6M.pQWkalqs4KuiN63HXCiWkMutEZcsQjeB8bQlJKBUKPRJNAA1YeDCk5qmH/P2Ld0/";

        public SshServer()
        {
            Root = Path.Combine(Folder, "home");
            Directory.CreateDirectory(Root);
            KeyFile = Path.Combine(Folder, "user_key");
            var hostKey = Path.Combine(Folder, "host_key");
            Run("/usr/bin/ssh-keygen", $"-q -t ed25519 -N \"\" -f \"{hostKey}\"");
            Run("/usr/bin/ssh-keygen", $"-q -t ed25519 -N \"{KeyPassphrase}\" -f \"{KeyFile}\"");

            var status = File.ReadAllLines("/proc/self/status");
            string Id(string key) => status.First(l => l.StartsWith(key)).Split('\t')[1];
            File.WriteAllText(Path.Combine(Folder, "passwd"),
                File.ReadAllText("/etc/passwd") + $"{User}:x:{Id("Uid:")}:{Id("Gid:")}::{Root}:/bin/sh\n");
            File.WriteAllText(Path.Combine(Folder, "shadow"), $"{User}:{PasswordHash}:19000:0:99999:7:::\n");
            File.Copy("/etc/group", Path.Combine(Folder, "group"));
            var config = Path.Combine(Folder, "sshd_config");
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
            Port = FreePort();

            // The log goes to a file: a pipe would be held open by the sessions sshd forks.
            var log = Path.Combine(Folder, "sshd.log");
            var info = new ProcessStartInfo("/usr/sbin/sshd", $"-D -E \"{log}\" -f \"{config}\" -p {Port}") { UseShellExecute = false };
            info.EnvironmentVariables["LD_PRELOAD"] = Directory.GetDirectories("/usr/lib")
                .Select(d => Path.Combine(d, "libnss_wrapper.so")).FirstOrDefault(File.Exists) ?? "libnss_wrapper.so";
            info.EnvironmentVariables["NSS_WRAPPER_PASSWD"] = Path.Combine(Folder, "passwd");
            info.EnvironmentVariables["NSS_WRAPPER_GROUP"] = Path.Combine(Folder, "group");
            info.EnvironmentVariables["NSS_WRAPPER_SHADOW"] = Path.Combine(Folder, "shadow");
            Process = Process.Start(info);
            string Log() => File.Exists(log) ? File.ReadAllText(log) : string.Empty;
            for (int i = 0; i < 200 && !Process.HasExited && !Log().Contains("Server listening"); i++)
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
    }
}

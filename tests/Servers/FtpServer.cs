using System;
using System.Diagnostics;
using System.IO;
using FTPRushCore.Models;
using FTPRushCore.Protocol;

namespace FTPRush.Tests
{
    /// <summary>
    /// Real FTP server (Debian python3-pyftpdlib) on a free loopback port with a temp root folder.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        public const string User = "rush";
        public const string Password = "secret";

        private readonly Process _process;
        private readonly string _folder;
        private readonly FTPEnryptMode _mode;

        /// <summary>
        /// None, Explicit (AUTH TLS) or Implicit, with a self-signed certificate; FXP allowed.
        /// </summary>
        public FtpServer(FTPEnryptMode mode = FTPEnryptMode.None)
        {
            _mode = mode;
            _folder = TestEnvironment.NewFolder();
            Root = Path.Combine(_folder, "root");
            Directory.CreateDirectory(Root);
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Servers", "ftpserver.py");
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"\"{script}\" \"{Root}\" {User} {Password} {mode.ToString().ToLowerInvariant()}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginErrorReadLine();
            var line = _process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("PORT "))
            {
                Dispose();
                throw new InvalidOperationException("FTP server did not start (python3-pyftpdlib, python3-openssl)");
            }
            Port = int.Parse(line.Substring(5));
        }

        public int Port { get; }

        /// <summary>
        /// The local folder served as "/" (the user's home).
        /// </summary>
        public string Root { get; }

        public Server ToServer()
        {
            return new Server
            {
                Protocol = ServerProtocol.FTP,
                Host = "127.0.0.1",
                Port = Port,
                Username = User,
                Password = Password,
                FTPEnryptMode = _mode
            };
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

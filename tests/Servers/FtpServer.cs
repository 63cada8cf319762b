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
    public sealed class FtpServer : ServerProcess
    {
        public const string User = "rush";
        public const string Password = "secret";

        private readonly FTPEnryptMode _mode;

        /// <summary>
        /// None, Explicit (AUTH TLS) or Implicit, with a self-signed certificate; FXP allowed.
        /// </summary>
        public FtpServer(FTPEnryptMode mode = FTPEnryptMode.None)
        {
            _mode = mode;
            Root = Path.Combine(Folder, "root");
            Directory.CreateDirectory(Root);
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Servers", "ftpserver.py");
            Process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"\"{script}\" \"{Root}\" {User} {Password} {mode.ToString().ToLowerInvariant()}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            Process.ErrorDataReceived += (s, e) => { };
            Process.BeginErrorReadLine();
            var line = Process.StandardOutput.ReadLine();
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
    }
}

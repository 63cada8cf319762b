using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FTPRushCore.Models;

namespace FTPRush.Tests
{
    /// <summary>
    /// A real proxy on a free loopback port: Debian's microsocks (SOCKS5) or tinyproxy (HTTP
    /// CONNECT). Output holds what it logged, one line each connection it carried.
    /// </summary>
    public sealed class ProxyServer : IDisposable
    {
        private readonly Process _process;
        private readonly ConcurrentQueue<string> _output = new ConcurrentQueue<string>();
        private readonly string _config;
        private readonly ProxyType _type;

        public ProxyServer(ProxyType type)
        {
            _type = type;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string file, args;
            if (type == ProxyType.SOCKS5)
            {
                file = "microsocks";
                args = $"-i 127.0.0.1 -p {Port}";
            }
            else
            {
                _config = Path.GetTempFileName();
                File.WriteAllText(_config, $"Port {Port}\nListen 127.0.0.1\nTimeout 60\nLogLevel Connect\n");
                file = "tinyproxy";
                args = $"-d -c \"{_config}\"";
            }
            _process = Process.Start(new ProcessStartInfo(file, args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            _process.OutputDataReceived += (s, e) => _output.Enqueue(e.Data);
            _process.ErrorDataReceived += (s, e) => _output.Enqueue(e.Data);
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        break;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; }

        public string Output => string.Join("\n", _output);

        public Proxy ToProxy()
        {
            return new Proxy { Name = "test", Host = "127.0.0.1", Port = Port, Type = _type };
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
            if (_config != null)
                File.Delete(_config);
        }
    }
}

/*
 * Starts microsocks or tinyproxy on a port taken from FreePort, gathers both of the process's
 * output streams into one queue, and blocks in the constructor until the port accepts TCP
 * connections. Output joins whatever has been logged so far.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using FTPRushCore.Models;

namespace FTPRush.Tests
{
    /// <summary>
    /// A real proxy on a free loopback port: Debian's microsocks (SOCKS5) or tinyproxy (HTTP
    /// CONNECT). Output holds what it logged, one line each connection it carried.
    /// </summary>
    public sealed class ProxyServer : ServerProcess
    {
        /// <summary>
        /// Output and error handlers run on other threads, so the queue must be concurrent.
        /// </summary>
        private readonly ConcurrentQueue<string> _output = new ConcurrentQueue<string>();
        private readonly ProxyType _type;

        public ProxyServer(ProxyType type)
        {
            _type = type;
            Port = FreePort();
            string file, args;
            if (type == ProxyType.SOCKS5)
            {
                file = "microsocks";
                args = $"-i 127.0.0.1 -p {Port}";
            }
            else
            {
                var config = Path.Combine(Folder, "tinyproxy.conf");
                // "LogLevel Connect" makes tinyproxy log each CONNECT along with its target
                // address.
                File.WriteAllText(config, $"Port {Port}\nListen 127.0.0.1\nTimeout 60\nLogLevel Connect\n");
                file = "tinyproxy";
                // tinyproxy's -d keeps it in the foreground, so its log goes to the redirected
                // streams.
                args = $"-d -c \"{config}\"";
            }
            Process = Process.Start(new ProcessStartInfo(file, args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // At the end of a stream e.Data is null; it is still enqueued, and string.Join renders
            // it as an empty entry.
            Process.OutputDataReceived += (s, e) => _output.Enqueue(e.Data);
            Process.ErrorDataReceived += (s, e) => _output.Enqueue(e.Data);
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
            // Tries up to 51 times, 100 ms apart. Once i reaches 50 the exception filter no longer
            // matches, and the SocketException propagates out of the constructor.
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

        /// <summary>
        /// Joins a snapshot of the queue; lines logged later appear on the next read.
        /// </summary>
        public string Output => string.Join("\n", _output);

        public Proxy ToProxy()
        {
            return new Proxy { Name = "test", Host = "127.0.0.1", Port = Port, Type = _type };
        }
    }
}

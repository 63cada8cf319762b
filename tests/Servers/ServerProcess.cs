/*
 * Base for the server fixtures. Each subclass starts its server in its constructor and assigns
 * Process. Dispose then calls Stop, waits for the process to exit, releases it and deletes the
 * temp folder. A subclass overrides Stop to change how its server is told to end. FreePort and Run
 * serve the subclasses' setup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace FTPRush.Tests
{
    /// <summary>
    /// What the server fixtures share: a temp folder, the server's process, both gone on Dispose.
    /// </summary>
    public abstract class ServerProcess : IDisposable
    {
        protected readonly string Folder = TestEnvironment.NewFolder();

        protected Process Process { get; set; }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port. The listener is stopped before
            // returning so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs a helper program to its end; throws if it fails.
        /// </summary>
        protected static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is read to its end before WaitForExit, so a helper that fills the
                // pipe is never left blocked waiting for a reader.
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(file + " failed: " + error);
            }
        }

        protected virtual void Stop()
        {
            if (!Process.HasExited)
                Process.Kill();
        }

        public virtual void Dispose()
        {
            // An InvalidOperationException from Stop or WaitForExit is swallowed, so the handle
            // and the folder are still released.
            try
            {
                Stop();
                Process.WaitForExit();
            }
            catch (InvalidOperationException)
            {
            }
            Process.Dispose();
            try
            {
                // The folder is deleted recursively. An IOException leaves it behind instead of
                // failing the test.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

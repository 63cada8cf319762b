/*
 * Maps server protocols to the text shown for them, builds the client object for a site, and
 * repeats a connect step when it fails. The drop-down is filled from GetDescriptions, and the
 * chosen text goes back through GetProtocolFromDescription. CreateClient then picks the IClient
 * from the site's protocol. Each protocol client passes Retry its own connect step and its own
 * rule for which errors deserve another try, while the count and the pause come from
 * Options.Setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FTPRushCore.Models;
using FTPRushCore.Protocol.FTP;
using FTPRushCore.Protocol.S3;
using FTPRushCore.Protocol.SFTP;
using FTPRushCore.Protocol.WebDAV;
using FTPRushCore.Settings;

namespace FTPRushCore.Protocol
{
    /// <summary>
    /// Drop-down values: FTPEnryptMode is cast from the encryption drop-down's index.
    /// </summary>
    public enum FTPEnryptMode
    {
        None = 0,
        Implicit = 1,
        Explicit = 2
    }

    public static class ProtocolHelper
    {
        /// <summary>
        /// The protocols the core serves, in drop-down order, with their descriptions.
        /// </summary>
        private static readonly Dictionary<ServerProtocol, string> Descriptions = new Dictionary<ServerProtocol, string>
        {
            { ServerProtocol.FTP, "FTP" },
            { ServerProtocol.SFTP, "SFTP" },
            { ServerProtocol.WebDAV, "WebDAV" },
            { ServerProtocol.OwnCloud, "OwnCloud" },
            { ServerProtocol.AmazonS3, "Amazon S3" },
        };

        public static IEnumerable<string> GetDescriptions()
        {
            // Local has no entry here, so it is never offered as a choice.
            return Descriptions.Values;
        }

        public static ServerProtocol GetProtocolFromDescription(string description)
        {
            // Text with no match gives the default pair, so the result is the zero value of
            // ServerProtocol and no exception is thrown.
            return Descriptions.FirstOrDefault(d => d.Value == description).Key;
        }

        public static string GetProtocolDescription(ServerProtocol protocol)
        {
            // Protocols without an entry, such as Local, fall back to the enum name.
            return Descriptions.TryGetValue(protocol, out var description) ? description : protocol.ToString();
        }

        /// <summary>
        /// A new, unconnected client for the server; Server.Local gives the local disk.
        /// </summary>
        public static IClient CreateClient(Server server)
        {
            // WebDAV and OwnCloud get the same service, which reads server.Protocol itself to add
            // the OwnCloud path prefix.
            switch (server.Protocol)
            {
                case ServerProtocol.Local:
                    return new LocalClient();
                case ServerProtocol.FTP:
                    return new FTPService(server);
                case ServerProtocol.SFTP:
                    return new SFTPService(server);
                case ServerProtocol.AmazonS3:
                    return new S3Client(server);
                case ServerProtocol.WebDAV:
                case ServerProtocol.OwnCloud:
                    return new WebDAVService(server);
                default:
                    throw new NotSupportedException(GetProtocolDescription(server.Protocol));
            }
        }

        /// <summary>
        /// Runs connect, and while it fails with an error that retry allows, again after
        /// Options.Setting.ConnectionDelay seconds, up to Options.Setting.ConnectionRetryNum more
        /// times.
        /// </summary>
        internal static async Task Retry(Func<Task> connect, Func<Exception, bool> retry, CancellationToken token)
        {
            // The exception filter is checked before anything unwinds. With ConnectionRetryNum set
            // to 2, attempts 0 and 1 may be retried, so connect runs at most three times and the
            // third failure leaves unchanged. A cancelled token, or retry returning false, lets
            // the first failure through.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    await connect();
                    return;
                }
                catch (Exception ex) when (attempt < Options.Setting.ConnectionRetryNum && !token.IsCancellationRequested && retry(ex))
                {
                    Rush.Log(LogFrom.Protocol, LogLevel.Warning, ex.Message);
                    // Passing the token makes a cancel during the pause throw, which ends the loop
                    // instead of starting another attempt.
                    await Task.Delay(Options.Setting.ConnectionDelay * 1000, token);
                }
            }
        }
    }
}

/*
 * Holds a site's connection settings and per-site rules, and derives from them and the global
 * options its tab text, an equality test between sites and the proxy to use. GetProxy maps the
 * site's proxy choice onto the global proxy list, then drops it for local hosts when the bypass
 * option is on.
 */
using System;
using System.Collections.Generic;
using FTPRushCore.Protocol;
using FTPRushCore.Settings;

namespace FTPRushCore.Models
{
    public class TargetExistRule
    {
        public TargetExist TargetIsSmaller { get; set; }
        public TargetExist TargetIsSame { get; set; }
        public TargetExist TargetIsLarger { get; set; }
    }

    /// <summary>
    /// A site: where to connect and the site's own rules, filters and bookmarks.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// One shared instance stands for the local disk; LocalClient hands it out as its Server,
        /// so changes to it are seen everywhere.
        /// </summary>
        public static Server Local { get; } = new Server { Protocol = ServerProtocol.Local };

        public ServerProtocol Protocol { get; set; }
        public string Host { get; set; } = string.Empty;
        public int Port { get; set; }
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
        public string DefaultLocalPath { get; set; } = string.Empty;
        public string DefaultRemotePath { get; set; } = string.Empty;
        /// <summary>
        /// 0 no proxy, 1 the default proxy (Options.Setting.ProxyServerIndex), n + 2 the n-th of
        /// Options.Setting.ProxyServers.
        /// </summary>
        public int ProxyServerIndex { get; set; }
        public bool SaveToken { get; set; }
        public FTPEnryptMode FTPEnryptMode { get; set; }
        public bool UseHTTPS { get; set; }
        public List<BookMark> BookMarks { get; } = new List<BookMark>();
        public bool IncludeGlobalFileFilter { get; set; } = true;
        public List<RushFileFilter> FileFilters { get; set; } = new List<RushFileFilter>();
        public bool OverwriteGlobalFileExistRules { get; set; }
        /// <summary>
        /// Three rules, indexed by TargetPosition: ServerToLocal, LocalToServer, ServerToServer.
        /// </summary>
        public TargetExistRule[] TargetExistRules { get; set; } =
        {
            new TargetExistRule(), new TargetExistRule(), new TargetExistRule()
        };

        /// <summary>
        /// Tab title, and the name of a quick-connect entry: user@host:port.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (Protocol == ServerProtocol.Local)
                    return Options.Lang[L.Local];
                var user = string.IsNullOrEmpty(Username) ? string.Empty : Username + "@";
                // Without a host the protocol's description follows the user part, e.g. "bob@"
                // plus it; otherwise user "bob", host "files" and port 21 give "bob@files:21".
                return string.IsNullOrEmpty(Host) ? user + ProtocolHelper.GetProtocolDescription(Protocol) : user + Host + ":" + Port;
            }
        }

        public bool IsSameServer(Server other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Host compares without case, user name with case; password, paths and proxy are not
            // compared.
            return Protocol == other.Protocol && Port == other.Port && Username == other.Username
                && string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The proxy this site connects through, or null for a direct connection.
        /// </summary>
        public Proxy GetProxy()
        {
            var proxies = Options.Setting.ProxyServers;
            // Choice 1 follows the global default, which counts from 1 (default 3 gives list index
            // 2); choice n gives n - 2, so 4 gives 2 and 0 gives -2, which returns null.
            int index = ProxyServerIndex == 1 ? Options.Setting.ProxyServerIndex - 1 : ProxyServerIndex - 2;
            if (index < 0 || index >= proxies.Count)
                return null;
            var proxy = proxies[index];
            if (Options.Setting.ByPassLocalAddress && IsLocalAddress(Host))
                return null;
            return proxy;
        }

        private static bool IsLocalAddress(string host)
        {
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
                return true;
            if (!System.Net.IPAddress.TryParse(host, out var ip))
                return false;
            if (System.Net.IPAddress.IsLoopback(ip))
                return true;
            var b = ip.GetAddressBytes();
            // Host names other than localhost are not resolved; IPv4 10.x, 172.16-31.x and
            // 192.168.x count as local, and IPv6 only when loopback.
            return b.Length == 4 && (b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] < 32) || (b[0] == 192 && b[1] == 168));
        }
    }
}

/*
 * Works with a WebDAV or OwnCloud server through HttpWebRequest. Connect stores the server root,
 * the OwnCloud path prefix, a Basic authorization header and the proxy, then proves access with a
 * PROPFIND of the start folder; later calls read that state, so Connect must run first. Each
 * operation goes through Send, which builds the address with Url, sets headers and timeouts and
 * runs the blocking request on the pool. Run drops the reply, and PropFind turns a multistatus
 * reply into entries keyed by path, which ListDir and GetInfo filter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using FTPRushCore.Models;
using FTPRushCore.Settings;

namespace FTPRushCore.Protocol.WebDAV
{
    /// <summary>
    /// WebDAV with basic authentication over HttpWebRequest; OwnCloud is WebDAV below
    /// /remote.php/webdav, which its paths leave out. Requests run synchronously on the pool so
    /// that ConnectionTimeOut (until the reply) and DataConnectionTimeOut (each read or write)
    /// hold on every framework.
    /// </summary>
    public class WebDAVService : IClient
    {
        /// <summary>
        /// Asks only for the three properties PropFind reads: whether the entry is a collection,
        /// its length and its modification time.
        /// </summary>
        private static readonly byte[] PropFindBody = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><propfind xmlns=\"DAV:\"><prop><resourcetype/><getcontentlength/><getlastmodified/></prop></propfind>");
        private static readonly XNamespace Dav = "DAV:";

        /// <summary>
        /// Each client has its own connections, so a relay between two clients of one server
        /// never waits for the other's.
        /// </summary>
        private readonly string _connectionGroup = Guid.NewGuid().ToString("N");
        private Uri _root;
        private string _prefix;
        /// <summary>
        /// Null when the site has no user name; in that case no Authorization header is sent.
        /// </summary>
        private string _authorization;
        /// <summary>
        /// Null means no proxy. Disconnect also needs this value to find the same service point.
        /// </summary>
        private IWebProxy _proxy;

        public WebDAVService(Server server)
        {
            Server = server;
        }

        public Server Server { get; }

        /// <summary>
        /// Set only after the start folder's PROPFIND succeeds, since HTTP keeps no session to
        /// check.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// A PUT replaces the whole file: partial PUT is not standard WebDAV.
        /// </summary>
        public bool CanAppend => false;

        public async Task<string> Connect(CancellationToken token)
        {
            var proxy = Server.GetProxy();
            if (proxy != null && proxy.Type != ProxyType.HTTP)
                throw new NotSupportedException("WebDAV: " + proxy.Type + " proxy");
            _proxy = proxy == null ? null : new WebProxy(proxy.Host, proxy.Port)
            {
                Credentials = string.IsNullOrEmpty(proxy.Username) ? null : new NetworkCredential(proxy.Username, proxy.Password)
            };
            _root = new UriBuilder(Server.UseHTTPS ? "https" : "http", Server.Host, Server.Port).Uri;
            _prefix = Server.Protocol == ServerProtocol.OwnCloud ? "/remote.php/webdav" : string.Empty;
            // Credentials go with every request as UTF-8 "user:password" in Base64, so no 401
            // round trip is needed to log in.
            _authorization = string.IsNullOrEmpty(Server.Username) ? null
                : "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Server.Username + ":" + Server.Password));
            var dir = string.IsNullOrEmpty(Server.DefaultRemotePath) ? "/" : Rush.FormatDir(Server.DefaultRemotePath);
            // HTTP has no login of its own: the start folder's PROPFIND is it. A reply (401, 404)
            // is final; a failed connection is tried again.
            await ProtocolHelper.Retry(async () =>
            {
                var info = await GetInfo(dir, token);
                // A missing folder or a file gives DirectoryNotFoundException, which the filter
                // below does not retry. Neither does an error reply such as 401 (ProtocolError),
                // while timeouts and failed connections are tried again.
                if (info == null || !info.Dir)
                    throw new DirectoryNotFoundException(dir);
            }, ex => ex is WebException web && web.Status != WebExceptionStatus.ProtocolError, token);
            IsConnected = true;
            return dir;
        }

        public Task Disconnect()
        {
            IsConnected = false;
            if (_root != null)
                ServicePointManager.FindServicePoint(_root, _proxy).CloseConnectionGroup(_connectionGroup);
            return Task.CompletedTask;
        }

        public async Task<List<RushFileInfo>> ListDir(string dir, CancellationToken token)
        {
            dir = Rush.FormatDir(dir);
            var entries = await PropFind(dir, "1", token);
            // Depth 1 returns the folder itself along with its children. Its own entry is dropped
            // by comparing paths without trailing slashes, so "/a" matches "/a/".
            return entries.Where(e => e.Key.TrimEnd('/') != dir.TrimEnd('/')).Select(e => e.Value).ToList();
        }

        public async Task<RushFileInfo> GetInfo(string path, CancellationToken token)
        {
            try
            {
                // Depth 0 describes only the path itself; an empty reply gives null.
                return (await PropFind(path, "0", token)).Select(e => e.Value).FirstOrDefault();
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                // The 404 reply is closed so its connection goes back to the group.
                ex.Response.Close();
                return null;
            }
        }

        public Task CreateDir(string path, CancellationToken token)
        {
            return Run("MKCOL", Rush.FormatDir(path), token);
        }

        public Task DeleteFile(string path, CancellationToken token)
        {
            return Run("DELETE", path, token);
        }

        public Task DeleteDir(string path, CancellationToken token)
        {
            return Run("DELETE", Rush.FormatDir(path), token);
        }

        public Task Rename(string from, string to, CancellationToken token)
        {
            // Destination must be a full URL, built by Url so it carries the prefix and the
            // escaping.
            return Run("MOVE", from, token, r => r.Headers["Destination"] = Url(to).AbsoluteUri);
        }

        public async Task<Stream> OpenRead(string path, long offset, CancellationToken token)
        {
            var response = await Send("GET", path, token, r =>
            {
                if (offset > 0)
                    r.AddRange(offset);
            });
            // The reply is not disposed here; closing the returned stream releases it, so the
            // caller must close that stream.
            return response.GetResponseStream();
        }

        public async Task Upload(Stream source, string path, long offset, CancellationToken token)
        {
            if (offset > 0)
                throw new NotSupportedException("WebDAV: append");
            await Run("PUT", path, token, r =>
            {
                // Without buffering, the body streams straight to the server, and HttpWebRequest
                // then needs either a length or chunked encoding. A seekable source at position
                // 200 of 1000 bytes sends ContentLength 800; anything else is sent chunked.
                r.AllowWriteStreamBuffering = false;
                if (source.CanSeek)
                    r.ContentLength = source.Length - source.Position;
                else
                    r.SendChunked = true;
            }, s => source.CopyTo(s, 81920));
        }

        /// <summary>
        /// WebDAV servers keep a file's modification time themselves.
        /// </summary>
        public Task SetModified(string path, DateTime time, CancellationToken token)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The entries of a PROPFIND reply by path (without the OwnCloud prefix).
        /// </summary>
        private async Task<List<KeyValuePair<string, RushFileInfo>>> PropFind(string path, string depth, CancellationToken token)
        {
            XDocument reply;
            using (var response = await Send("PROPFIND", path, token, r =>
            {
                r.Headers["Depth"] = depth;
                r.ContentType = "application/xml; charset=utf-8";
                // Mono sends no length of its own for a method it does not know.
                r.ContentLength = PropFindBody.Length;
            }, s => s.Write(PropFindBody, 0, PropFindBody.Length)))
            using (var stream = response.GetResponseStream())
            {
                reply = XDocument.Load(stream);
            }
            var entries = new List<KeyValuePair<string, RushFileInfo>>();
            foreach (var entry in reply.Root.Elements(Dav + "response"))
            {
                // href may be absolute or relative. Resolving it against _root and unescaping the
                // path turns "/remote.php/webdav/My%20Dir/" into "/remote.php/webdav/My Dir/".
                var href = Uri.UnescapeDataString(new Uri(_root, entry.Element(Dav + "href").Value).AbsolutePath);
                // Entries outside the prefix are skipped and the prefix is cut off, giving "/My
                // Dir/". Plain WebDAV has an empty prefix, so nothing is skipped.
                if (!href.StartsWith(_prefix))
                    continue;
                href = href.Substring(_prefix.Length);
                // Only propstat blocks whose status line contains " 200 " count, so properties the
                // server reports as missing are ignored.
                var prop = entry.Elements(Dav + "propstat").Where(p => ((string)p.Element(Dav + "status"))?.Contains(" 200 ") == true)
                    .Elements(Dav + "prop").ToList();
                bool dir = prop.Elements(Dav + "resourcetype").Elements(Dav + "collection").Any();
                // A missing or unreadable length gives 0, and a date that fails to parse gives
                // DateTime.MinValue; folders always report size 0.
                long.TryParse((string)prop.Elements(Dav + "getcontentlength").FirstOrDefault(), out long size);
                DateTime.TryParse((string)prop.Elements(Dav + "getlastmodified").FirstOrDefault(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime modified);
                entries.Add(new KeyValuePair<string, RushFileInfo>(href, new RushFileInfo(Rush.GetPathLastPart(href), dir, dir ? 0 : size, modified)));
            }
            return entries;
        }

        private Uri Url(string path)
        {
            // Each segment is escaped on its own so '/' stays a separator: on OwnCloud, "/My
            // Dir/a#b" becomes "/remote.php/webdav/My%20Dir/a%23b".
            return new Uri(_root, _prefix + string.Join("/", path.Split('/').Select(Uri.EscapeDataString)));
        }

        private async Task Run(string method, string path, CancellationToken token, Action<HttpWebRequest> prepare = null, Action<Stream> write = null)
        {
            // The reply is disposed at once to free its connection; a failed request still throws
            // from Send.
            using (await Send(method, path, token, prepare, write))
            {
            }
        }

        /// <summary>
        /// Sends a request and returns the reply; a reply other than 2xx throws its WebException.
        /// </summary>
        private async Task<HttpWebResponse> Send(string method, string path, CancellationToken token, Action<HttpWebRequest> prepare = null, Action<Stream> write = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url(path));
            request.Method = method;
            request.Proxy = _proxy;
            request.ConnectionGroupName = _connectionGroup;
            request.Timeout = Options.Setting.ConnectionTimeOut * 1000;
            request.ReadWriteTimeout = Options.Setting.DataConnectionTimeOut * 1000;
            if (_authorization != null)
                request.Headers[HttpRequestHeader.Authorization] = _authorization;
            // prepare runs after the defaults, so it can add or replace headers.
            prepare?.Invoke(request);
            Rush.Log(LogFrom.Protocol, LogLevel.Command, method + " " + path);
            // Cancelling aborts the request, which makes the blocking calls throw a WebException;
            // that exception is turned into OperationCanceledException. Task.Run gets no token, so
            // the abort is the only way to stop it.
            using (token.Register(request.Abort))
            {
                try
                {
                    return await Task.Run(() =>
                    {
                        if (write != null)
                        {
                            // The request stream is closed before GetResponse, which ends the
                            // body.
                            using (var stream = request.GetRequestStream())
                                write(stream);
                        }
                        return (HttpWebResponse)request.GetResponse();
                    });
                }
                catch (WebException) when (token.IsCancellationRequested)
                {
                    throw new OperationCanceledException(token);
                }
            }
        }
    }
}

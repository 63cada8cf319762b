using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using FTPRushCore.Models;
using FTPRushCore.Settings;

namespace FTPRushCore.Protocol.S3
{
    /// <summary>
    /// Amazon S3: "/" lists the account's buckets as folders; inside a bucket the keys split at
    /// '/' into folders, and a folder of its own is an empty "name/" object. The site's user is the
    /// access key ID and its password the secret key. The SDK's own endpoint setting
    /// (AWS_ENDPOINT_URL_S3 / AWS_ENDPOINT_URL) points it at another server.
    /// </summary>
    public class S3Client : IClient
    {
        private AmazonS3Client _client;

        public S3Client(Server server)
        {
            Server = server;
        }

        public Server Server { get; }

        public bool IsConnected => _client != null;

        public bool CanAppend => false;

        /// <summary>
        /// S3 keeps no session, so listing the start folder is what proves the key pair.
        /// </summary>
        public async Task<string> Connect(CancellationToken token)
        {
            var config = new AmazonS3Config
            {
                Timeout = TimeSpan.FromSeconds(Options.Setting.ConnectionTimeOut),
                ReadWriteTimeout = TimeSpan.FromSeconds(Options.Setting.DataConnectionTimeOut),
                MaxErrorRetry = Options.Setting.ConnectionRetryNum
            };
            // The region from the environment or the profile (no instance-metadata call).
            var region = FallbackRegionFactory.GetRegionEndpoint(false) ?? RegionEndpoint.USEast1;
            // ServiceURL holds the SDK's endpoint setting when one is in effect.
            if (config.ServiceURL == null)
            {
                config.RegionEndpoint = region;
            }
            else
            {
                // Another server's buckets are no sub-domains of its host.
                config.AuthenticationRegion = region.SystemName;
                config.ForcePathStyle = true;
            }
            var proxy = Server.GetProxy();
            if (proxy != null)
            {
                if (proxy.Type != ProxyType.HTTP)
                    throw new NotSupportedException(proxy.Type + " proxy");
                config.ProxyHost = proxy.Host;
                config.ProxyPort = proxy.Port;
                if (!string.IsNullOrEmpty(proxy.Username))
                    config.ProxyCredentials = new NetworkCredential(proxy.Username, proxy.Password);
            }
            _client = new AmazonS3Client(new BasicAWSCredentials(Server.Username, Server.Password), config);
            var start = Rush.FormatDir("/" + Server.DefaultRemotePath.TrimStart('/'));
            try
            {
                await ListDir(start, token);
            }
            catch (Exception)
            {
                await Disconnect();
                throw;
            }
            return start;
        }

        public Task Disconnect()
        {
            _client?.Dispose();
            _client = null;
            return Task.CompletedTask;
        }

        public async Task<List<RushFileInfo>> ListDir(string dir, CancellationToken token)
        {
            var (bucket, key) = Split(dir);
            if (bucket == null)
            {
                var buckets = await _client.ListBucketsAsync(token);
                return buckets.Buckets.Select(b => new RushFileInfo(b.BucketName, true, 0, b.CreationDate)).ToList();
            }
            var prefix = Folder(key);
            var request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix, Delimiter = "/" };
            var items = new List<RushFileInfo>();
            ListObjectsV2Response list;
            do
            {
                list = await _client.ListObjectsV2Async(request, token);
                items.AddRange(list.CommonPrefixes.Select(p => new RushFileInfo(p.Substring(prefix.Length).TrimEnd('/'), true, 0, DateTime.MinValue)));
                items.AddRange(list.S3Objects.Where(o => o.Key != prefix)
                    .Select(o => new RushFileInfo(o.Key.Substring(prefix.Length), false, o.Size, o.LastModified)));
                request.ContinuationToken = list.NextContinuationToken;
            } while (list.IsTruncated);
            return items;
        }

        public async Task<RushFileInfo> GetInfo(string path, CancellationToken token)
        {
            var (bucket, key) = Split(path);
            var name = Rush.GetPathLastPart(path);
            if (bucket == null)
                return new RushFileInfo(name, true, 0, DateTime.MinValue);
            try
            {
                var list = await _client.ListObjectsV2Async(new ListObjectsV2Request { BucketName = bucket, Prefix = Folder(key), MaxKeys = 1 }, token);
                if (key.Length == 0 || list.KeyCount > 0)
                    return new RushFileInfo(name, true, 0, DateTime.MinValue);
                if (key.EndsWith("/"))
                    return null;
                var meta = await _client.GetObjectMetadataAsync(bucket, key, token);
                return new RushFileInfo(name, false, meta.ContentLength, meta.LastModified);
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        /// <summary>
        /// At the root this makes a bucket.
        /// </summary>
        public async Task CreateDir(string path, CancellationToken token)
        {
            var (bucket, key) = Split(path);
            if (key.Length == 0)
                await _client.PutBucketAsync(bucket, token);
            else
                await _client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = Folder(key), ContentBody = string.Empty }, token);
        }

        public async Task DeleteFile(string path, CancellationToken token)
        {
            var (bucket, key) = Split(path);
            await _client.DeleteObjectAsync(bucket, key, token);
        }

        /// <summary>
        /// Deletes every key under the folder's prefix; at the root the bucket goes too.
        /// </summary>
        public async Task DeleteDir(string path, CancellationToken token)
        {
            var (bucket, key) = Split(path);
            var objects = await ListAll(bucket, Folder(key), token);
            // DeleteObjects takes up to 1000 keys a call.
            for (int i = 0; i < objects.Count; i += 1000)
            {
                var keys = objects.Skip(i).Take(1000).Select(o => new KeyVersion { Key = o.Key }).ToList();
                await _client.DeleteObjectsAsync(new DeleteObjectsRequest { BucketName = bucket, Objects = keys }, token);
            }
            if (key.Length == 0)
                await _client.DeleteBucketAsync(bucket, token);
        }

        /// <summary>
        /// S3 has no rename: each key is copied to its new name, then deleted. Buckets keep their
        /// names.
        /// </summary>
        public async Task Rename(string from, string to, CancellationToken token)
        {
            var (bucket, key) = Split(from);
            var (toBucket, toKey) = Split(to);
            if (key.Length == 0 || toKey.Length == 0)
                throw new NotSupportedException("Bucket rename");
            var info = await GetInfo(from, token);
            if (info == null)
                throw new FileNotFoundException(from);
            var moves = info.Dir
                ? (await ListAll(bucket, Folder(key), token)).Select(o => (o.Key, Folder(toKey) + o.Key.Substring(Folder(key).Length))).ToList()
                : new List<(string, string)> { (key, toKey) };
            foreach (var (source, target) in moves)
            {
                await _client.CopyObjectAsync(bucket, source, toBucket, target, token);
                await _client.DeleteObjectAsync(bucket, source, token);
            }
        }

        public async Task<Stream> OpenRead(string path, long offset, CancellationToken token)
        {
            var (bucket, key) = Split(path);
            var request = new GetObjectRequest { BucketName = bucket, Key = key };
            if (offset > 0)
                request.ByteRange = new ByteRange("bytes=" + offset + "-");
            var response = await _client.GetObjectAsync(request, token);
            return response.ResponseStream;
        }

        /// <summary>
        /// Objects cannot be appended to (CanAppend), so offset must be 0. The body goes whole, not
        /// in the SDK's signed chunks, which servers such as s3rver store as they come; it is
        /// hashed before it is sent, so a source that cannot seek is copied to a temp file first.
        /// </summary>
        public async Task Upload(Stream source, string path, long offset, CancellationToken token)
        {
            if (offset > 0)
                throw new NotSupportedException("Append");
            var (bucket, key) = Split(path);
            using (var copy = source.CanSeek ? null : new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose))
            {
                if (copy != null)
                {
                    await source.CopyToAsync(copy, 81920, token);
                    copy.Position = 0;
                }
                await _client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, InputStream = copy ?? source, AutoCloseStream = false, UseChunkEncoding = false }, token);
            }
        }

        /// <summary>
        /// An object keeps the time it was written; S3 cannot change it.
        /// </summary>
        public Task SetModified(string path, DateTime time, CancellationToken token)
        {
            return Task.CompletedTask;
        }

        private async Task<List<S3Object>> ListAll(string bucket, string prefix, CancellationToken token)
        {
            var request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix };
            var objects = new List<S3Object>();
            ListObjectsV2Response list;
            do
            {
                list = await _client.ListObjectsV2Async(request, token);
                objects.AddRange(list.S3Objects);
                request.ContinuationToken = list.NextContinuationToken;
            } while (list.IsTruncated);
            return objects;
        }

        /// <summary>
        /// "/bucket/a/b" gives ("bucket", "a/b"); "/" gives (null, "").
        /// </summary>
        private static (string bucket, string key) Split(string path)
        {
            var parts = path.TrimStart('/').Split(new[] { '/' }, 2);
            return (parts[0].Length == 0 ? null : parts[0], parts.Length > 1 ? parts[1] : string.Empty);
        }

        /// <summary>
        /// The key prefix of a folder: "" for a bucket's top, else ending with '/'.
        /// </summary>
        private static string Folder(string key)
        {
            return key.Length == 0 ? string.Empty : key.TrimEnd('/') + "/";
        }
    }
}

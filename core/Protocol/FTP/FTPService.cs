using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FTPRushCore.Models;

namespace FTPRushCore.Protocol.FTP
{
    // SKELETON: written by the panes issue (FluentFTP).
    public class FTPService : IClient
    {
        public FTPService(Server server)
        {
            Server = server;
        }

        public Server Server { get; }
        public bool IsConnected => throw new NotImplementedException();
        public bool CanAppend => throw new NotImplementedException();
        public Task<string> Connect(CancellationToken token) => throw new NotImplementedException();
        public Task Disconnect() => throw new NotImplementedException();
        public Task<List<RushFileInfo>> ListDir(string dir, CancellationToken token) => throw new NotImplementedException();
        public Task<RushFileInfo> GetInfo(string path, CancellationToken token) => throw new NotImplementedException();
        public Task CreateDir(string path, CancellationToken token) => throw new NotImplementedException();
        public Task DeleteFile(string path, CancellationToken token) => throw new NotImplementedException();
        public Task DeleteDir(string path, CancellationToken token) => throw new NotImplementedException();
        public Task Rename(string from, string to, CancellationToken token) => throw new NotImplementedException();
        public Task<Stream> OpenRead(string path, long offset, CancellationToken token) => throw new NotImplementedException();
        public Task Upload(Stream source, string path, long offset, CancellationToken token) => throw new NotImplementedException();
        public Task SetModified(string path, DateTime time, CancellationToken token) => throw new NotImplementedException();

        /// <summary>
        /// Sends a raw command and logs the reply.
        /// </summary>
        public void Command(string command) => throw new NotImplementedException();

        /// <summary>
        /// Server-to-server copy (FXP) of sourcePath on this server to targetPath on target,
        /// appending from offset when above 0; protected with TLS when Options.Setting.SSLOnFXP.
        /// </summary>
        public Task FXP(string sourcePath, FTPService target, string targetPath, long offset, CancellationToken token) => throw new NotImplementedException();
    }
}

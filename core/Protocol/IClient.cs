using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FTPRushCore.Models;

namespace FTPRushCore.Protocol
{
    /// <summary>
    /// One connection to a server, or to the local disk, that the panes and the transfers run
    /// through. Paths are absolute and use '/'; a folder path may end with '/'.
    /// </summary>
    public interface IClient
    {
        Server Server { get; }

        bool IsConnected { get; }

        /// <summary>
        /// True when Upload can append to an existing file (offset above 0).
        /// </summary>
        bool CanAppend { get; }

        /// <summary>
        /// Connects and logs in through the site's proxy with the connection options; throws when
        /// it fails. Returns the folder to start in, ending with '/': the site's
        /// DefaultRemotePath when set, else the folder the login lands in.
        /// </summary>
        Task<string> Connect(CancellationToken token);

        Task Disconnect();

        /// <summary>
        /// The folder's entries without "." and ".."; throws when it cannot be listed.
        /// </summary>
        Task<List<RushFileInfo>> ListDir(string dir, CancellationToken token);

        /// <summary>
        /// The file or folder at path, or null when there is none.
        /// </summary>
        Task<RushFileInfo> GetInfo(string path, CancellationToken token);

        Task CreateDir(string path, CancellationToken token);

        Task DeleteFile(string path, CancellationToken token);

        /// <summary>
        /// Deletes the folder and everything in it.
        /// </summary>
        Task DeleteDir(string path, CancellationToken token);

        Task Rename(string from, string to, CancellationToken token);

        /// <summary>
        /// The file's bytes from offset on; disposing the stream ends the read.
        /// </summary>
        Task<Stream> OpenRead(string path, long offset, CancellationToken token);

        /// <summary>
        /// Writes the source's bytes to path, appended from offset when offset is above 0, else
        /// replacing the file.
        /// </summary>
        Task Upload(Stream source, string path, long offset, CancellationToken token);

        /// <summary>
        /// Sets a file's modification time (Options.Setting.PreserveTimeStamps).
        /// </summary>
        Task SetModified(string path, DateTime time, CancellationToken token);
    }
}

/*
 * Serves the local file system through the client interface, mostly by direct synchronous
 * System.IO calls wrapped in completed tasks, with listing and folder deletion moved to the thread
 * pool. Connect does no I/O and only flags the client connected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FTPRushCore.Models;

namespace FTPRushCore.Protocol
{
    /// <summary>
    /// The local disk as a client. On Windows "/" lists the drives.
    /// </summary>
    public class LocalClient : IClient
    {
        public Server Server => Server.Local;

        public bool IsConnected { get; private set; }

        public bool CanAppend => true;

        public Task<string> Connect(CancellationToken token)
        {
            IsConnected = true;
            // No site path applies; the start folder is the user profile.
            return Task.FromResult(Rush.FormatDir(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)));
        }

        public Task Disconnect()
        {
            IsConnected = false;
            return Task.CompletedTask;
        }

        public Task<List<RushFileInfo>> ListDir(string dir, CancellationToken token)
        {
            // The token only stops the work if it has not started yet.
            return Task.Run(() =>
            {
                if (dir == "/" && Rush.DeviceOS == DeviceOS.Windows)
                    return DriveInfo.GetDrives().Select(d => new RushFileInfo(d.Name.TrimEnd('\\'), true, DriveSize(d.DriveType), DateTime.MinValue)).ToList();
                var info = new DirectoryInfo(dir);
                // Folders come first, then files, each in the order the file system returns them.
                return info.GetDirectories().Select(d => new RushFileInfo(d.Name, true, 0, d.LastWriteTime))
                    .Concat(info.GetFiles().Select(f => new RushFileInfo(f.Name, false, f.Length, f.LastWriteTime))).ToList();
            }, token);
        }

        private static long DriveSize(DriveType type)
        {
            // Any other drive type, such as removable or fixed, is marked -2.
            return type == DriveType.CDRom ? -3 : type == DriveType.Network ? -5 : -2;
        }

        public Task<RushFileInfo> GetInfo(string path, CancellationToken token)
        {
            // A trailing slash is trimmed so the folder test sees the bare path.
            path = path.TrimEnd('/');
            return Task.FromResult(Rush.DirectoryExist(path) ? Rush.DirectoryInfo(path) : Rush.FileInfo(path));
        }

        public Task CreateDir(string path, CancellationToken token)
        {
            // Creates missing parents and does nothing if the folder exists.
            Directory.CreateDirectory(path);
            return Task.CompletedTask;
        }

        public Task DeleteFile(string path, CancellationToken token)
        {
            File.Delete(path);
            return Task.CompletedTask;
        }

        public Task DeleteDir(string path, CancellationToken token)
        {
            return Task.Run(() => Directory.Delete(path, true), token);
        }

        public Task Rename(string from, string to, CancellationToken token)
        {
            from = from.TrimEnd('/');
            to = to.TrimEnd('/');
            // A path naming neither goes to File.Move, which throws when the source is missing.
            if (Directory.Exists(from))
                Directory.Move(from, to);
            else
                File.Move(from, to);
            return Task.CompletedTask;
        }

        public Task<Stream> OpenRead(string path, long offset, CancellationToken token)
        {
            // Shared read-write so a file still being written elsewhere can be read; the caller
            // owns and disposes the stream.
            Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            stream.Seek(offset, SeekOrigin.Begin);
            return Task.FromResult(stream);
        }

        public async Task Upload(Stream source, string path, long offset, CancellationToken token)
        {
            using (var target = new FileStream(path, offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write))
            {
                // Seek then SetLength cut the file to offset: a 1000-byte file resumed at 600
                // loses bytes 600-999 before the copy appends.
                target.Seek(offset, SeekOrigin.Begin);
                target.SetLength(offset);
                await source.CopyToAsync(target, 81920, token);
            }
        }

        public Task SetModified(string path, DateTime time, CancellationToken token)
        {
            // The time is taken as local time, matching FTPService's local-time conversion.
            File.SetLastWriteTime(path, time);
            return Task.CompletedTask;
        }
    }
}

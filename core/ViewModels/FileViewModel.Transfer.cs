using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FTPRushCore.Models;
using FTPRushCore.Transfer;

namespace FTPRushCore.ViewModels
{
    public partial class FileViewModel
    {
        /// <summary>
        /// Transfers a file of this pane's folder into targetDirName, or into the target pane's
        /// folder when it is null; queue only queues it, else the queue starts.
        /// </summary>
        public void TransferFile(string name, FileViewModel target, string targetDirName, bool queue)
        {
            AddTransfer(name, false, target, targetDirName, queue);
        }

        /// <summary>
        /// As TransferFile for folders (names ending with '/'): each is walked as its transfer
        /// runs, so a queued folder takes in what it holds at that time.
        /// </summary>
        public Task TraverseDir(List<string> dirs, FileViewModel target, string targetDirName, bool queue)
        {
            foreach (var dir in dirs)
                AddTransfer(dir.TrimEnd('/'), true, target, targetDirName, queue);
            return Task.CompletedTask;
        }

        private void AddTransfer(string name, bool dir, FileViewModel target, string targetDirName, bool queue)
        {
            bool upload = Server.Protocol == ServerProtocol.Local;
            var item = new TransferItem
            {
                SourceServer = Server,
                TargetServer = target.Server,
                SourceName = CurrentDir + name,
                TargetName = (targetDirName ?? target.CurrentDir) + name,
                TransferType = dir ? (upload ? TransferType.UPLOAD_DIR : TransferType.DOWNLOAD_DIR)
                    : (upload ? TransferType.UPLOAD_FILE : TransferType.DOWNLOAD_FILE),
                TransferState = TransferState.Wait,
                Size = dir ? 0 : Items.FirstOrDefault(i => i.Name == name)?.Size ?? 0
            };
            TransferManager.Instance().AddItem(item, !queue);
        }

        /// <summary>
        /// True when the file filter a pane on the server shows for the name skips the direction.
        /// </summary>
        internal static bool SkipsTransfer(Server server, string name, bool dir, TransferDirection direction)
        {
            var filter = GetFileFilter(server, name, dir);
            return filter != null && (direction == TransferDirection.LocalToServer ? filter.SkipLocalToServer
                : direction == TransferDirection.ServerToLocal ? filter.SkipServerToLocal : filter.SkipServerToServer);
        }
    }
}

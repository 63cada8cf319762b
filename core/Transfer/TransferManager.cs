using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using FTPRushCore.Models;

namespace FTPRushCore.Transfer
{
    // SKELETON: written by the transfers issue.
    public class TransferManager : INotifyPropertyChanged
    {
        private static readonly TransferManager _instance = new TransferManager();

        public static TransferManager Instance() => _instance;

        public event PropertyChangedEventHandler PropertyChanged;

        public TargetExist ServerToLocalAction { get; set; }
        public TargetExist LocalToServerAction { get; set; }
        public TargetExist ServerToServerAction { get; set; }
        public bool IsActive { get; }
        public bool HasQueueItem { get; }
        public long Server_Local_Size { get; }
        public long Server_Local_File { get; }
        public double Server_Local_Speed { get; }
        public long Local_Server_Size { get; }
        public long Local_Server_File { get; }
        public double Local_Server_Speed { get; }
        public long Server_Server_Size { get; }
        public long Server_Server_File { get; }
        public double Server_Server_Speed { get; }

        public void RefreshSpeed() => throw new NotImplementedException();
        public int GetActiveTransfer() => throw new NotImplementedException();
        public void StartProcess() => throw new NotImplementedException();
        public void StopProcess() => throw new NotImplementedException();
        public ObservableCollection<TransferItem> GetQueueItems() => throw new NotImplementedException();
        public ObservableCollection<TransferItem> GetSuccessfulItems() => throw new NotImplementedException();
        public ObservableCollection<TransferItem> GetFailedItems() => throw new NotImplementedException();
        public ObservableCollection<TransferItem> GetSkippedItems() => throw new NotImplementedException();
        public void AddItem(TransferItem item) => throw new NotImplementedException();
        public void StopAndRemoveItemRange(List<TransferItem> items) => throw new NotImplementedException();
        public void StopAndRemoveAll() => throw new NotImplementedException();
        public void SaveQueue(string fileName) => throw new NotImplementedException();
        public void LoadQueue(string fileName) => throw new NotImplementedException();
        public void RemoveFailedItemRange(List<TransferItem> items) => throw new NotImplementedException();
        public void ResetFailedItemRange(List<TransferItem> items) => throw new NotImplementedException();
        public void ResetAllFaildItem() => throw new NotImplementedException();
        public void RemoveAllFailedItem() => throw new NotImplementedException();
        public void ExportFailedQueue(string fileName) => throw new NotImplementedException();
    }
}

using System.ComponentModel;

namespace FTPRushCore.Models
{
    // SKELETON: written by the transfers issue.
    public class TransferItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Server SourceServer { get; set; }
        public Server TargetServer { get; set; }
        public string SourceName { get; set; }
        public string TargetName { get; set; }
        public TransferType TransferType { get; set; }
        public TransferState TransferState { get; set; }
        public long Size { get; set; }
        public string DisplayText { get; }
        public string DisplaySize { get; }
        public float? Percent { get; }
        public string DisplaySpeed { get; }
        public string Error { get; }

        public TransferDirection GetTransferType() => throw new System.NotImplementedException();
    }
}

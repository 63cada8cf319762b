using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace FTPRushCore.Models
{
    /// <summary>
    /// A file or folder to transfer: a row of the queue and of the successful, failed and skipped
    /// lists. PropertyChanged may be raised from transfer threads.
    /// </summary>
    public class TransferItem : INotifyPropertyChanged
    {
        private TransferState _transferState;
        private string _targetName;
        private long _size;
        private long _transferred;
        private double _speed;
        private string _error;

        public event PropertyChangedEventHandler PropertyChanged;

        public Server SourceServer { get; set; }
        public Server TargetServer { get; set; }
        public string SourceName { get; set; }

        public string TargetName
        {
            get { return _targetName; }
            set { _targetName = value; OnPropertyChanged(nameof(TargetName)); }
        }

        public TransferType TransferType { get; set; }

        public TransferState TransferState
        {
            get { return _transferState; }
            set { _transferState = value; OnPropertyChanged(nameof(TransferState)); }
        }

        public long Size
        {
            get { return _size; }
            set { _size = value; OnPropertyChanged(nameof(Size), nameof(DisplaySize)); }
        }

        internal bool IsDir => TransferType == TransferType.UPLOAD_DIR || TransferType == TransferType.DOWNLOAD_DIR;

        [JsonIgnore]
        public string DisplayText => Rush.GetPathLastPart(SourceName);

        [JsonIgnore]
        public string DisplaySize => IsDir ? string.Empty : Size.FormatBytes();

        /// <summary>
        /// The share done, 0 to 1, as the grid's progress cell takes it; null before the start.
        /// </summary>
        [JsonIgnore]
        public float? Percent => _transferred > 0 && Size > 0 ? Math.Min(1f, (float)_transferred / Size) : (float?)null;

        [JsonIgnore]
        public string DisplaySpeed => _speed > 0 ? _speed.FormatSpeed() + "/s" : string.Empty;

        public string Error => _error;

        /// <summary>
        /// The bytes the target holds so far and the speed of this run in bytes per second.
        /// </summary>
        internal void SetProgress(long transferred, double speed)
        {
            _transferred = transferred;
            _speed = speed;
            OnPropertyChanged(nameof(Percent), nameof(DisplaySpeed));
        }

        internal void SetError(string error)
        {
            _error = error;
            OnPropertyChanged(nameof(Error));
        }

        public TransferDirection GetTransferType()
        {
            if (SourceServer.Protocol == ServerProtocol.Local)
                return TransferDirection.LocalToServer;
            return TargetServer.Protocol == ServerProtocol.Local ? TransferDirection.ServerToLocal : TransferDirection.ServerToServer;
        }

        private void OnPropertyChanged(params string[] names)
        {
            foreach (var name in names)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

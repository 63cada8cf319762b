using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using FTPRushCore.Models;
using FTPRushCore.Protocol;

namespace FTPRushCore.ViewModels
{
    public enum SortBy
    {
        Name,
        Size,
        Modified
    }

    public enum SortOrder
    {
        Asc,
        Desc
    }

    public class SortType
    {
        public SortBy sortBy { get; set; }
        public SortOrder sortOder { get; set; }
    }

    // SKELETON: written by the panes issue; TransferFile/TraverseDir by the transfers issue
    // (FileViewModel.Transfer.cs).
    public partial class FileViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<bool> ConnectEvent;
        public event EventHandler<bool> ActionEvent;
        public event EventHandler<string> DirChangeEvent;
        public event EventHandler<string> SetLocalPathEvent;

        public FileViewModel(bool isLocal, bool isFirst)
        {
        }

        public Server Server { get; }
        public IClient Client { get; }
        public string CurrentDir { get; }
        public bool IsConnected { get; }
        public bool IsActioning { get; }
        public string Title { get; }
        public string ActionMsg { get; }
        public string StatusText { get; }
        public bool Select { get; set; }
        public ObservableCollection<RushFileInfo> Items { get; } = new ObservableCollection<RushFileInfo>();
        public ObservableCollection<string> RecentDirs { get; } = new ObservableCollection<string>();
        public SortType SortType { get; } = new SortType();

        public Task Login(Server server) => throw new NotImplementedException();
        public Task Close() => throw new NotImplementedException();
        public void CancelCurrentAction() => throw new NotImplementedException();
        public Task ChangeDir(string dir) => throw new NotImplementedException();
        public Task<bool> ChangeDir_CheckFirst(string dir) => throw new NotImplementedException();
        public Task Refresh() => throw new NotImplementedException();
        public Task ListDir() => throw new NotImplementedException();
        public Task CreateDirectory(string dir) => throw new NotImplementedException();
        public Task DeleteDir(string name) => throw new NotImplementedException();
        public Task DeleteFile(string name) => throw new NotImplementedException();
        public Task RenameDir(string from, string to) => throw new NotImplementedException();
        public Task RenameFile(string from, string to) => throw new NotImplementedException();
        public bool AllowDownload() => throw new NotImplementedException();
        public bool AllowUpload(bool fromLocal) => throw new NotImplementedException();
        public bool CanEdit(RushFileInfo info) => throw new NotImplementedException();
        public string FormatFilePath(string name) => throw new NotImplementedException();
        public RushFileFilter GetFileFilter(string name, bool dir) => throw new NotImplementedException();
        public void ReSortFileList(SortBy sortBy) => throw new NotImplementedException();
        public void SetStatusText(bool selected) => throw new NotImplementedException();
        public void SetTitle() => throw new NotImplementedException();
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FTPRushCore.Models;
using FTPRushCore.Protocol;
using FTPRushCore.Settings;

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

    /// <summary>
    /// One pane's side: the local disk or a server, its folder and file list. Failed actions are
    /// logged and leave the pane as it was. Events and property changes are raised on the
    /// SynchronizationContext the model was made on.
    /// </summary>
    public partial class FileViewModel : INotifyPropertyChanged
    {
        private readonly bool _isLocal;
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private CancellationTokenSource _cancel = new CancellationTokenSource();
        private string _currentDir = string.Empty;
        private bool _isConnected;
        private bool _isActioning;
        private string _title;
        private string _actionMsg = string.Empty;
        private string _statusText = string.Empty;
        private bool _select;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<bool> ConnectEvent;
        public event EventHandler<bool> ActionEvent;
        public event EventHandler<string> DirChangeEvent;
        public event EventHandler<string> SetLocalPathEvent;

        public FileViewModel(bool isLocal, bool isFirst)
        {
            _isLocal = isLocal;
            SetTitle();
        }

        /// <summary>
        /// The site the pane is logged in to; null while it is not.
        /// </summary>
        public Server Server { get; private set; }
        public IClient Client { get; private set; }

        /// <summary>
        /// The listed folder, ending with '/'; empty while not connected.
        /// </summary>
        public string CurrentDir
        {
            get { return _currentDir; }
            private set { Set(ref _currentDir, value); }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            private set { Set(ref _isConnected, value); }
        }

        public bool IsActioning
        {
            get { return _isActioning; }
            private set { Set(ref _isActioning, value); }
        }

        public string Title
        {
            get { return _title; }
            private set { Set(ref _title, value); }
        }

        public string ActionMsg
        {
            get { return _actionMsg; }
            private set { Set(ref _actionMsg, value); }
        }

        public string StatusText
        {
            get { return _statusText; }
            private set { Set(ref _statusText, value); }
        }

        /// <summary>
        /// Setting it marks every item selected or not.
        /// </summary>
        public bool Select
        {
            get { return _select; }
            set
            {
                _select = value;
                foreach (var item in Items)
                    item.IsSelected = value;
            }
        }

        /// <summary>
        /// The listed entries, ".." first (except at the root), then folders, then files.
        /// </summary>
        public ObservableCollection<RushFileInfo> Items { get; } = new ObservableCollection<RushFileInfo>();
        /// <summary>
        /// Every folder listed, oldest first; the path box's items.
        /// </summary>
        public ObservableCollection<string> RecentDirs { get; } = new ObservableCollection<string>();
        public SortType SortType { get; } = new SortType();

        /// <summary>
        /// The local Windows pane's "/" lists the drives.
        /// </summary>
        private bool IsDriveList => _isLocal && Rush.DeviceOS == DeviceOS.Windows && CurrentDir == "/";

        public async Task Login(Server server)
        {
            if (server == null || IsActioning)
                return;
            if (IsConnected)
                await Close();
            Server = server;
            Client = ProtocolHelper.CreateClient(server);
            string dir = null;
            await Run(Options.Lang[L.Connect] + " " + server.DisplayText, async token => dir = await Client.Connect(token));
            if (dir == null)
            {
                Server = null;
                Client = null;
                Raise(ConnectEvent, false);
                return;
            }
            IsConnected = true;
            SetTitle();
            Raise(ConnectEvent, true);
            if (!_isLocal)
            {
                var name = SiteManager.SiteSetting.GetFullNameByServer(server);
                if (name != null)
                {
                    Options.Setting.LastConnectServerNameList.Remove(name);
                    Options.Setting.LastConnectServerNameList.Add(name);
                }
                if (!string.IsNullOrEmpty(server.DefaultLocalPath))
                    Raise(SetLocalPathEvent, server.DefaultLocalPath);
            }
            await ChangeDir(dir);
        }

        public async Task Close()
        {
            if (Client == null)
                return;
            CancelCurrentAction();
            try
            {
                await Client.Disconnect();
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Protocol, LogLevel.Warning, ex.Message);
            }
            Server = null;
            Client = null;
            IsConnected = false;
            Items.Clear();
            CurrentDir = string.Empty;
            SetTitle();
            SetStatusText(false);
            Raise(ConnectEvent, false);
        }

        public void CancelCurrentAction()
        {
            _cancel.Cancel();
        }

        /// <summary>
        /// Moves to a child name, "..", an absolute path or a drive ("C:"). The folder is listed
        /// before the pane moves, so a folder that cannot be listed changes nothing.
        /// </summary>
        public Task ChangeDir(string dir)
        {
            return ChangeDir_CheckFirst(dir);
        }

        /// <summary>
        /// ChangeDir that tells whether the pane moved.
        /// </summary>
        public async Task<bool> ChangeDir_CheckFirst(string dir)
        {
            if (!IsConnected || string.IsNullOrEmpty(dir))
                return false;
            var path = ResolveDir(dir);
            List<RushFileInfo> list = null;
            await Run(Options.Lang[L.RefreshDir] + " " + path, async token => list = await Client.ListDir(path, token));
            if (list == null)
                return false;
            bool moved = path != CurrentDir;
            // The path box selects CurrentDir by key, so the key is there first.
            if (!RecentDirs.Contains(path))
                RecentDirs.Add(path);
            CurrentDir = path;
            Items.Clear();
            foreach (var item in Sort(list, path))
                Items.Add(item);
            SetStatusText(false);
            if (moved)
                Raise(DirChangeEvent, path);
            return true;
        }

        private string ResolveDir(string dir)
        {
            dir = dir.Replace('\\', '/');
            if (dir == "..")
            {
                var parent = CurrentDir.TrimEnd('/');
                int slash = parent.LastIndexOf('/');
                return slash < 0 ? "/" : parent.Substring(0, slash + 1);
            }
            if (dir.StartsWith("/") || (_isLocal && Rush.DeviceOS == DeviceOS.Windows && Regex.IsMatch(dir, "^[A-Za-z]:")))
                return Rush.FormatDir(dir);
            return Rush.FormatDir(CurrentDir + dir);
        }

        public Task Refresh()
        {
            return ListDir();
        }

        /// <summary>
        /// Lists the current folder again.
        /// </summary>
        public Task ListDir()
        {
            return ChangeDir_CheckFirst(CurrentDir);
        }

        /// <summary>
        /// Creates a folder; a name is taken from the current folder.
        /// </summary>
        public Task CreateDirectory(string dir)
        {
            var path = dir.StartsWith("/") ? dir : CurrentDir + dir;
            return Change(L.CreateDirectory, path, token => Client.CreateDir(path, token));
        }

        /// <summary>
        /// Deletes the folder with everything in it.
        /// </summary>
        public Task DeleteDir(string name)
        {
            var path = FormatFilePath(name);
            return Change(L.Delete, path, token => Client.DeleteDir(path, token));
        }

        public Task DeleteFile(string name)
        {
            var path = FormatFilePath(name);
            return Change(L.Delete, path, token => Client.DeleteFile(path, token));
        }

        /// <summary>
        /// Renames from (a name in the current folder) to; to may be a path relative to the current
        /// folder ("sub/name" or "../name", a move) or absolute. A "dir/.." in the joined path is
        /// taken out, as servers refuse it.
        /// </summary>
        public Task RenameDir(string from, string to)
        {
            return RenameFile(from, to);
        }

        public Task RenameFile(string from, string to)
        {
            var source = FormatFilePath(from);
            var target = Regex.Replace(to.StartsWith("/") ? to : FormatFilePath(to), @"[^/]+/\.\./", string.Empty);
            return Change(L.Rename, source, token => Client.Rename(source, target, token));
        }

        /// <summary>
        /// Runs a change of the current folder's contents, then lists it again.
        /// </summary>
        private async Task Change(L action, string path, Func<CancellationToken, Task> change)
        {
            if (!IsConnected)
                return;
            await Run(Options.Lang[action] + " " + path, change);
            await ListDir();
        }

        public bool AllowDownload()
        {
            return IsConnected && !IsDriveList;
        }

        /// <summary>
        /// Whether this pane takes files; fromLocal tells whether the source pane is local.
        /// </summary>
        public bool AllowUpload(bool fromLocal)
        {
            return IsConnected && !IsDriveList;
        }

        public bool CanEdit(RushFileInfo info)
        {
            return info != null && info.Name != ".." && IsConnected && !IsDriveList;
        }

        public string FormatFilePath(string name)
        {
            return CurrentDir + name;
        }

        /// <summary>
        /// The first filter that matches the name: the site's own filters, then the global ones
        /// unless the site leaves them out. A mask is a regular expression or a wildcard pattern
        /// (* and ?, any case); a broken regular expression matches nothing.
        /// </summary>
        public RushFileFilter GetFileFilter(string name, bool dir)
        {
            return GetFileFilter(Server, name, dir);
        }

        internal static RushFileFilter GetFileFilter(Server server, string name, bool dir)
        {
            var filters = server?.FileFilters ?? Enumerable.Empty<RushFileFilter>();
            if (server == null || server.IncludeGlobalFileFilter)
                filters = filters.Concat(Options.Setting.FileFilters);
            return filters.FirstOrDefault(f =>
                (f.FileFilterScope == FileFilterScope.FolderAndFile || (f.FileFilterScope == FileFilterScope.Folder) == dir)
                && Matches(f, name));
        }

        private static bool Matches(RushFileFilter filter, string name)
        {
            if (string.IsNullOrEmpty(filter.Mask))
                return false;
            try
            {
                return filter.IsRegex
                    ? Regex.IsMatch(name, filter.Mask)
                    : Regex.IsMatch(name, "^" + Regex.Escape(filter.Mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sorts by the column; the column already sorted by turns its order round.
        /// </summary>
        public void ReSortFileList(SortBy sortBy)
        {
            if (SortType.sortBy == sortBy)
                SortType.sortOder = SortType.sortOder == SortOrder.Asc ? SortOrder.Desc : SortOrder.Asc;
            SortType.sortBy = sortBy;
            var sorted = Sort(Items.Where(i => i.Name != ".."), CurrentDir);
            Items.Clear();
            foreach (var item in sorted)
                Items.Add(item);
        }

        private List<RushFileInfo> Sort(IEnumerable<RushFileInfo> list, string dir)
        {
            Func<RushFileInfo, object> key;
            if (SortType.sortBy == SortBy.Size)
                key = i => i.Size;
            else if (SortType.sortBy == SortBy.Modified)
                key = i => i.Modified;
            else
                key = i => i.Name.ToLowerInvariant();
            var folders = list.OrderBy(i => !i.Dir);
            var sorted = (SortType.sortOder == SortOrder.Asc ? folders.ThenBy(key) : folders.ThenByDescending(key)).ToList();
            if (dir != "/")
                sorted.Insert(0, new RushFileInfo("..", true, 0, DateTime.MinValue));
            return sorted;
        }

        /// <summary>
        /// Counts folders, files and the files' size: of the items marked IsSelected when selected,
        /// else of all items.
        /// </summary>
        public void SetStatusText(bool selected)
        {
            var items = Items.Where(i => i.Name != ".." && (!selected || i.IsSelected)).ToList();
            var text = string.Format("{0}: {1}  {2}: {3}  {4}: {5}",
                Options.Lang[L.Folder], items.Count(i => i.Dir), Options.Lang[L.File], items.Count(i => !i.Dir),
                Options.Lang[L.Size], items.Where(i => !i.Dir).Sum(i => i.Size).FormatBytes());
            StatusText = selected ? Options.Lang[L.Lang_22] + " " + text : text;
        }

        /// <summary>
        /// The site's display text, "Local" for a local pane, or "Not Connected".
        /// </summary>
        public void SetTitle()
        {
            Title = IsConnected ? Server.DisplayText : Options.Lang[_isLocal ? L.Local : L.Lang_270];
        }

        /// <summary>
        /// Runs one action with IsActioning and ActionMsg set and a fresh cancellation token; an
        /// error is logged.
        /// </summary>
        private async Task Run(string msg, Func<CancellationToken, Task> action)
        {
            _cancel = new CancellationTokenSource();
            ActionMsg = msg;
            IsActioning = true;
            Raise(ActionEvent, true);
            try
            {
                await action(_cancel.Token);
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Protocol, ex is OperationCanceledException ? LogLevel.Warning : LogLevel.Error, ex.Message);
            }
            finally
            {
                IsActioning = false;
                Raise(ActionEvent, false);
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            Post(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)));
        }

        private void Raise<T>(EventHandler<T> handler, T arg)
        {
            Post(() => handler?.Invoke(this, arg));
        }

        private void Post(Action action)
        {
            if (_context == null || _context == SynchronizationContext.Current)
                action();
            else
                _context.Post(_ => action(), null);
        }
    }
}

/*
 * A file-browser pane: each FileView owns a local and a remote FileViewModel and shows the one
 * picked by _isLocal in a three-column grid, with a path combo box, a toolbar, a host label and a
 * status caption. The MiddleView parent holds two panes, and each finds its sibling through
 * GetOtherView, which transfers, drag and drop and active-pane switching all depend on. Toolbar
 * buttons, context-menu items, keys and mouse gestures all go through GetViewModel to change
 * directory, rename, delete, create folders or queue transfers. The models' ConnectEvent and
 * ActionEvent call back into SetCommandState, which redraws button images and enabled state.
 * ResetModel rebinds the grid, combo box and caption to the current model, so it must run after
 * every mode switch and when the pane is first shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Eto.Drawing;
using System.Timers;
using System.ComponentModel;
using FTPRushCore;
using FTPRushCore.ViewModels;
using FTPRushCore.Settings;
using FTPRushDesktop;
using FTPRushDesktop.Controls;
using FTPRushDesktop.Settings;
using FTPRushDesktop.Settings.SiteManagerDialog;
using FTPRushDesktop.Settings.OptionDialog;
using System.Runtime.CompilerServices;
using System.IO;
using FTPRushCore.Models;
using FTPRushCore.Protocol.FTP;

namespace FTPRushDesktop
{
	public class FileView: Panel
	{
		/// <summary>
		/// Both models live as long as the pane, and _isLocal only chooses which one GetViewModel
		/// returns. Switching to local and back therefore keeps the remote session and its listing.
		/// </summary>
		private FileViewModel _localFileViewModel;
		private FileViewModel _remoteFileViewModel;
		/// <summary>
		/// Holds the entry's name as captured when editing starts; Gridview_CellEdited compares it
		/// with the edited name to decide whether a rename is needed.
		/// </summary>
		private string _cellEditText = string.Empty;
		private bool _isLocal = true;
		/// <summary>
		/// Set by StartEdit and cleared in Gridview_CellEdited; while it is true, Gridview_KeyDown
		/// ignores every key so Enter, Delete or Backspace cannot act on the grid during an
		/// in-place rename.
		/// </summary>
		private bool _startEdit;
		/// <summary>
		/// Tells the two panes apart. It chooses the settings keys (FirstIsLocal or SecondIsLocal,
		/// the column widths), the number image and which sibling GetOtherView returns. Only the
		/// first pane persists FirstActive.
		/// </summary>
		private bool _isFirst = true;
		private bool _isActive;
		/// <summary>
		/// Anchor row of a range selection started by pressing in blank space; -1 means no row was
		/// under the pointer, and Gridview_MouseMove then uses the last row instead.
		/// </summary>
		private int _outSelectRow = -1;
		/// <summary>
		/// Time of the last automatic scroll; drag-over scrolling waits 100 ms between steps and
		/// range-selection scrolling waits 10 ms.
		/// </summary>
		private DateTime beforScrollDT = DateTime.Now;

		private MiddleView _middleView;

		#region 控件
		protected GridView gridview;
        protected ComboBox comboBox;//当前目录显示
        protected Caption statusLabel;//状态栏提示
		/// <summary>
		/// One-shot 500 ms timer that turns a second click on a selected name into an in-place
		/// rename. A double-click, a drag start or a new mouse-down stops it before it fires.
		/// </summary>
		private System.Timers.Timer _renameTimer;

		private Label hostLabel;
		private ImageView _imageNumber;
		private Button _switchButton;
		private Button _connectButton;
		private Button _cancelButton;
		private Button _bookMarkButton;
		private Button _upButton;
		private Button _refreshButton;
		/// <summary>
		/// Size of the toolbar images (24 on Android, 32 elsewhere); the buttons themselves are
		/// created at a fixed 32 by 32.
		/// </summary>
		private int _buttonSize;

		private ContextMenu _connectMenu;
		private ContextMenu _bookmarkMenu;
		/// <summary>
		/// Rebuilt by ResetModel for the current mode. It is attached to the grid only on Windows;
		/// on other systems Gridview_MouseUp shows it on a right click.
		/// </summary>
		private ContextMenu _contextMenu;
		#endregion

		/// <summary>
		/// Raised by Switch after the mode has changed, carrying the new _isLocal value.
		/// </summary>
		public event EventHandler<bool> SwitchModeEvent;

		/// <summary>
		/// Clicking anywhere on the panel, not only on the grid, makes this the active pane.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			SetCurrentActive();
		}

		public bool Active {
			get { return _isActive; }
		}
			
		/// <summary>
		/// Activates first so the main form's command state refers to this pane. SetLocalMode then
		/// flips the mode and rebinds everything before listeners learn of the change.
		/// </summary>
		public void Switch() {
			SetCurrentActive();
			SetLocalMode(!_isLocal);
			SwitchModeEvent?.Invoke(this, _isLocal);
		}

		/// <summary>
		/// Builds the site tree recursively: entries without a Server are folders and get the
		/// folder icon. Their children are attached by looking up a submenu by name, so they land
		/// under the first entry in this menu whose text matches.
		/// </summary>
		public void GenerateSiteMenu(ISubmenu menu, SiteItem siteItem){
			foreach(SiteItem item in siteItem.Children) {
				ButtonMenuItem menuItem = new ButtonMenuItem();
				menuItem.Text = item.Name;
				if (item.Server == null) {
					menuItem.Image = Bitmap.FromResource("FTPRushDesktop.Images.folder.png").WithSize(16, 16);
				} else {
					menuItem.Image = ImageManager.GetImage_Small(item.Server);
				}
				menuItem.Click += async (s,e) => {
					GetRemoteViewModel().Login(item.Server);
				};
				menu.Items.Add(menuItem);

				if (item.Children.Count > 0) {
					GenerateSiteMenu(menu.Items.GetSubmenu(item.Name), item);
				}
			}
		}

		/// <summary>
		/// Flat connect menu used on Android: a site-manager entry followed by recent sites in the
		/// reverse of their stored order. Names that no longer resolve to a site with a server are
		/// skipped. When already connected, the same button disconnects instead.
		/// </summary>
		public void ConnectAndDisconnectLinux() {
			SetCurrentActive();
			if (GetRemoteViewModel().IsConnected) {
				GetRemoteViewModel().Close();
			} else {
				_connectMenu = new ContextMenu();
				ButtonMenuItem menuitem_connect = new ButtonMenuItem();
				menuitem_connect.Text = Options.Lang[L.SetConnection];
				menuitem_connect.Click += (object s, EventArgs e) => {
					SiteManagerDialog dlg = new SiteManagerDialog();
					dlg.ShowModal(this);
					// Login runs once the modal dialog returns, with whatever server the dialog
					// left in ServerItemConnect.
					GetRemoteViewModel().Login(dlg.ServerItemConnect);
				};
				_connectMenu.Items.Add(menuitem_connect);

				// Reverse<string> reads the stored list back to front without changing the saved
				// setting.
				var reverseList = Options.Setting.LastConnectServerNameList.Reverse<string>();
				foreach (string fullName in reverseList) {
					SiteItem item = SiteManager.SiteSetting.GetSiteByFullName(fullName);
					if (item != null && item.Server!=null) {
						ButtonMenuItem menuItem = new ButtonMenuItem();
						menuItem.Text = item.Name;
						menuItem.Image = ImageManager.GetImage_Small(item.Server);
						menuItem.Click += async (s,e) => {
							GetRemoteViewModel().Login(item.Server);
						};
						_connectMenu.Items.Add(menuItem);
					}
				}
				_connectMenu.Show(this);
			}
		}

		/// <summary>
		/// Desktop connect menu: a site-manager entry, a recent-connections submenu, a
		/// quick-connect submenu, and then the full site tree at the top level. It acts as a
		/// disconnect when the remote model is already connected.
		/// </summary>
		public void ConnectAndDisconnect () {
			SetCurrentActive();
			if (GetRemoteViewModel().IsConnected) {
				GetRemoteViewModel().Close();
			} else {
				_connectMenu = new ContextMenu();
				ButtonMenuItem menuitem_connect = new ButtonMenuItem();
				menuitem_connect.Text = Options.Lang[L.SetConnection];
				menuitem_connect.Click += (object s, EventArgs e) => {
					SiteManagerDialog dlg = new SiteManagerDialog();
					dlg.ShowModal(this);
					GetRemoteViewModel().Login(dlg.ServerItemConnect);
				};
				_connectMenu.Items.Add(menuitem_connect);

				// fill last connected sites
				ButtonMenuItem lastConnectMenuItem = _connectMenu.Items.GetSubmenu(Options.Lang[L.LastConnection]);
				lastConnectMenuItem.Items.Clear();
				var reverseList = Options.Setting.LastConnectServerNameList.Reverse<string>();
				foreach (string fullName in reverseList) {
					SiteItem item = SiteManager.SiteSetting.GetSiteByFullName(fullName);
					if (item != null && item.Server!=null) {
						ButtonMenuItem menuItem = new ButtonMenuItem();
						menuItem.Text = item.Name;
						menuItem.Image = ImageManager.GetImage_Small(item.Server);
						menuItem.Click += async (s,e) => {
							GetRemoteViewModel().Login(item.Server);
						};
						lastConnectMenuItem.Items.Add(menuItem);
					}
				}

				// fill quick connect
				ButtonMenuItem quickMenuItem = _connectMenu.Items.GetSubmenu(Options.Lang[L.QuickConnect]);
				// Quick-connect entries and the site tree are both filled by the same recursive
				// builder, only rooted at different SiteItems.
				GenerateSiteMenu(quickMenuItem, SiteManager.SiteSetting.QuickConnectItem);

				// fill sites
				GenerateSiteMenu(_connectMenu, SiteManager.SiteSetting.SitesItem);

				_connectMenu.Show(this);
			}
		}

		/// <summary>
		/// Always cancels the remote model's current action, even when the pane is showing local
		/// files.
		/// </summary>
		public void Cancel() {
			SetCurrentActive();
			GetRemoteViewModel().CancelCurrentAction();
		}

		/// <summary>
		/// Goes up one level by passing the relative "..", which the current model resolves against
		/// its own directory.
		/// </summary>
		public void UpDir() {
			SetCurrentActive();
			GetViewModel().ChangeDir("..");
		}

		public void Refresh () {
			SetCurrentActive();
			GetViewModel().Refresh();
		}
			
		/// <summary>
		/// In local mode the menu lists add and edit entries, the global bookmarks, and then the
		/// drives on Windows or "/" elsewhere. In remote mode it lists the server's own bookmarks,
		/// and nothing appears while no server is set.
		/// </summary>
		public void BookMark () {
			SetCurrentActive();
			if (_isLocal) {
				_bookmarkMenu = new ContextMenu();
				var addItem = new ButtonMenuItem { Text = Options.Lang[L.AddLocalBookmark] };
				addItem.Click += async (s, e) => {
					var dlg = new AddBookmarkDialog(true);
					dlg.Title = Options.Lang[L.AddCurrentDirToBookmark] + " " + Options.Lang[L.Local];
					dlg.Icon = Eto.Drawing.Icon.FromResource("FTPRushDesktop.Images.add.ico");
					dlg.Name = Rush.GetPathLastPart(GetLocalViewModel().CurrentDir);
					dlg.Path = GetLocalViewModel().CurrentDir;
					dlg.ShowModal(this);
					if(dlg.ResultOK){
						// Local bookmarks go into the global settings list, while remote ones are
						// stored on the server object.
						Options.Setting.BookMarks.Add(new BookMark{Name = dlg.Name, Path = dlg.Path});
					}
				};
					
				var edittItem = new ButtonMenuItem { Text = Options.Lang[L.EditLocalBookmarks] };
				edittItem.Click += async (s, e) => {
					OptionsDialog optionsDialog = new OptionsDialog();
					optionsDialog.SelectShortPage();
					optionsDialog.ShowModal(this);
				};

				_bookmarkMenu.Items.Add(addItem);
				_bookmarkMenu.Items.Add(edittItem);
				_bookmarkMenu.Items.AddSeparator();

				foreach (BookMark item in Options.Setting.BookMarks) {
					var menuItem = new ButtonMenuItem { Text = item.Name };
					menuItem.Click += async (s, e) => {
						// Bookmarks with an empty path are listed but do nothing when clicked.
						if(!string.IsNullOrEmpty(item.Path))
						GetLocalViewModel().ChangeDir(item.Path);
					};
					menuItem.Image = ImageManager.ShortCut;
					_bookmarkMenu.Items.Add(menuItem);
				}
				if (Rush.DeviceOS == DeviceOS.Window) {
					foreach (var drive in Environment.GetLogicalDrives()) {
						// Drive strings such as "C:\" are shown as "C:", and that trimmed text is
						// also the path passed to ChangeDir.
						var menuItem = new ButtonMenuItem { Text = drive.TrimEnd(new[] { '\\' }) };
						DriveInfo info = new DriveInfo(drive);
						switch (info.DriveType) {
						case DriveType.Network:
							menuItem.Image = Bitmap.FromResource("FTPRushDesktop.Images.netdisk.png").WithSize(16, 16);
							break;
						case DriveType.CDRom:
							menuItem.Image = Bitmap.FromResource("FTPRushDesktop.Images.cdrom.png").WithSize(16, 16);
							break;
						default:
							menuItem.Image = Bitmap.FromResource("FTPRushDesktop.Images.harddisk.png").WithSize(16, 16);
							break;
						}
						menuItem.Click += async (s, e) => {
							GetLocalViewModel().ChangeDir(menuItem.Text);
						};
						_bookmarkMenu.Items.Add(menuItem);
					}
				} else {
					var menuItem = new ButtonMenuItem { Text = "/" };
					menuItem.Image = ImageManager.ShortCut;
					menuItem.Click += async (s, e) => {
						GetLocalViewModel().ChangeDir(menuItem.Text);
					};
					_bookmarkMenu.Items.Add(menuItem);
				}

				if (_bookmarkMenu.Items.Count > 0)
					_bookmarkMenu.Show();
			} else {
				// In remote mode with no server ever selected, the button does nothing, because
				// there is nowhere to store bookmarks.
				if (GetRemoteViewModel().Server != null) {
					_bookmarkMenu = new ContextMenu();
					var addItem = new ButtonMenuItem { Text = Options.Lang[L.AddRemoteBookmark] };
					addItem.Click += async (s, e) => {
						var dlg = new AddBookmarkDialog(false) { 
							Name = Rush.GetPathLastPart(GetRemoteViewModel().CurrentDir),
							Path = GetRemoteViewModel().CurrentDir};

						dlg.Title = Options.Lang[L.AddCurrentDirToBookmark] + " " + Options.Lang[L.Remote];
						dlg.Icon = Eto.Drawing.Icon.FromResource("FTPRushDesktop.Images.add.ico");
						dlg.ShowModal(this);
						if (dlg.ResultOK) {
							GetRemoteViewModel().Server.BookMarks.Add (new BookMark{Name = dlg.Name,Path = dlg.Path});
						}
					};

					var edittItem = new ButtonMenuItem { Text = Options.Lang[L.EditRemoteBookmarks] };
					edittItem.Click += async (s, e) => {
						SiteManagerDialog dlg = new SiteManagerDialog();
						dlg.SelectServerBookMark(GetRemoteViewModel().Server);
						dlg.ShowModal(this);
					};

					_bookmarkMenu.Items.Add(addItem);
					_bookmarkMenu.Items.Add(edittItem);
					_bookmarkMenu.Items.AddSeparator();

					foreach (BookMark item in GetRemoteViewModel().Server.BookMarks) {
						var menuItem = new ButtonMenuItem { Text = item.Name };
						menuItem.Click += async (s, e) => {
							if(!string.IsNullOrEmpty(item.Path)){
								GetRemoteViewModel().ChangeDir(item.Path);
							}
						};
						menuItem.Image = ImageManager.ShortCut;
						_bookmarkMenu.Items.Add(menuItem);
					}
					_bookmarkMenu.Show(this);
				}
			}
		}

		/// <summary>
		/// Both panes' flags are updated before the main form is asked to refresh, so that refresh
		/// sees exactly one active pane. GetOtherView may return null here, which is tolerated.
		/// </summary>
		public void SetCurrentActive() {
			SetActive(true);
			GetOtherView()?.SetActive(false);
			(Eto.Forms.Application.Instance.MainForm as MainForm)?.SetCommandState();
		}

		/// <summary>
		/// Only the first pane writes FirstActive. The constructor derives the second pane's state
		/// as its negation, so one saved flag restores both panes.
		/// </summary>
		private void SetActive(bool active)
		{
			if (_isFirst) {
				Options.Setting.FirstActive = active;
			}
			_isActive = active;
			SetStatusLabelColor();
		}

		/// <summary>
		/// Active panes get a gradient caption with white text (grey-based in the dark theme,
		/// highlight-based otherwise); inactive panes use plain control colours.
		/// </summary>
		private void SetStatusLabelColor() {
			if (_isActive) {
				if (DesktopOptions.DesktopSettings.DarkTheme) {
					statusLabel.Color1 = Eto.Drawing.Color.FromGrayscale(0.4f);
					statusLabel.Color2 = Eto.Drawing.Color.FromGrayscale(0.8f);
					statusLabel.TextColor = Eto.Drawing.Colors.White;
				} else {
					statusLabel.Color1 = Eto.Drawing.SystemColors.Highlight;
					statusLabel.Color2 = Eto.Drawing.Color.FromGrayscale(0.8f);
					statusLabel.TextColor = Eto.Drawing.Colors.White;
				}
			} else {
				statusLabel.Color1 = Eto.Drawing.SystemColors.Control;
				statusLabel.Color2 = Eto.Drawing.SystemColors.ControlBackground;
				statusLabel.TextColor = Eto.Drawing.SystemColors.ControlText;
			}
		}

		/// <summary>
		/// SetCurrentActive tolerates a null sibling, but DirAllowTransfer, MarkUnMark and the
		/// transfer methods dereference the result directly.
		/// </summary>
		public FileView GetOtherView () {
			if (_isFirst) {
				return _middleView.GetSecondView();
			} else {
				return _middleView.GetFirstView();
			}
		}

		/// <summary>
		/// The local model logs into Server.Local on the first switch to local mode, while the
		/// remote model is never connected automatically. The mode is saved per pane, and
		/// ResetModel runs before SetCommandState so the buttons reflect the new bindings.
		/// </summary>
		public void SetLocalMode(bool local) {
			_isLocal = local;
			if (_isLocal && !_localFileViewModel.IsConnected) {
				_localFileViewModel.Login(Server.Local);
			}
			if (_isFirst) {
				Options.Setting.FirstIsLocal = _isLocal;
			} else {
				Options.Setting.SecondIsLocal = _isLocal;
			}
			ResetModel();
			SetCommandState();
		}

		public bool IsLocalMode() {
			return _isLocal;
		}

		public void StartEdit() {
			// Column 0 is made editable again first because Gridview_MouseUp switches it off while
			// a right-click menu is shown.
			gridview.Columns[0].Editable = true;
			RushFileInfo fileInfo = gridview.SelectedItem as RushFileInfo;
			// The ".." parent entry can never be renamed. The row is selected again after
			// BeginEdit so the edited row stays highlighted.
			if (fileInfo != null && fileInfo.Name != "..") {
				_startEdit = true;
				var row = gridview.SelectedRow;
				gridview.BeginEdit(row, 0);
				gridview.SelectRow(row);
			}
		}

		/// <summary>
		/// The typed command is sent only when the current client is an FTPService; for any other
		/// client the dialog's result is dropped.
		/// </summary>
		public void EnterCommand() {
			CommandDialog dlg = new CommandDialog();
			dlg.ShowModal(this);
            if (dlg.ResultOK) {
				FTPService fs = GetViewModel().Client as FTPService;
                if (fs != null) {
                    fs.Command(dlg.Command);
                }
            }
		}

		public virtual FileViewModel GetViewModel() {
			if (_isLocal) {
				return _localFileViewModel;
			} else {
				return _remoteFileViewModel;
			}
		}

		public FileViewModel GetRemoteViewModel() {
			return _remoteFileViewModel;
		}

		public FileViewModel GetLocalViewModel() {
			return _localFileViewModel;
		}

		/// <summary>
		/// Returns false with no selection or when the sole selected row is "..". A multi-row
		/// selection that includes ".." passes, because TransferSelectedItem skips that entry.
		/// </summary>
		public bool SelectedAllowTransfer () {
			if (gridview.SelectedRow == -1) {
				return false;
			} else if (gridview.SelectedRows.Count() == 1) {
				if ((gridview.SelectedItem as RushFileInfo).Name == "..") {
					return false;
				}
			}
			return DirAllowTransfer();
		}

		/// <summary>
		/// The source side must allow download and the other pane must accept an upload from a
		/// source of this pane's mode. Two local panes in the same directory are refused: both at
		/// "C:\data\" gives false, since the copy would target its own source.
		/// </summary>
		public bool DirAllowTransfer () {
			FileView otherView = GetOtherView();
			if (GetViewModel().AllowDownload() && otherView.GetViewModel().AllowUpload(IsLocalMode())) {
				if (IsLocalMode () && otherView.IsLocalMode () && GetViewModel().CurrentDir == otherView.GetViewModel().CurrentDir) {
					return false;
				} else {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same selection rules as SelectedAllowTransfer. On Windows, the local "/" directory
		/// additionally forbids rename and delete.
		/// </summary>
		public bool AllowEdit () {
			if (gridview.SelectedRow == -1) {
				return false;
			} else if (gridview.SelectedRows.Count () == 1) {
				if ((gridview.SelectedItem as RushFileInfo).Name == "..") {
					return false;
				}
			}
			if (Rush.DeviceOS == DeviceOS.Window) {
				if (GetViewModel().CurrentDir == "/" && IsLocalMode()) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Creating a folder counts as an upload to the current model, so it follows
		/// AllowUpload(true).
		/// </summary>
		public bool AllowCreateDir () {
			if (GetViewModel().AllowUpload(true)) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Opening with the system handler is offered only for local files, and only with at least
		/// one row selected.
		/// </summary>
		public bool AllowOpen () {
			if (IsLocalMode ()) {
				if (gridview.SelectedRows.Count() != 0) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Raw commands are only enabled for FTP connections, the ones EnterCommand sends through
		/// an FTPService.
		/// </summary>
		public bool AllowCommand () {
			// With no connection there is no Client.Server to inspect, so the connection check
			// must come first.
			if (!GetViewModel().IsConnected) {
				return false;
			}
			if (GetViewModel().Client.Server.Protocol == ServerProtocol.FTP){
				return true;
			}
			return false;
		}
		/// <summary>
		/// Local listings can always be refreshed; remote ones only while connected.
		/// </summary>
		public bool AllowRefresh()
		{
			if (IsLocalMode())
				return true;
			return GetViewModel().IsConnected;
		}

		/// <summary>
		/// Redraws every row so the bold font for marked names, applied in CellFormatting, is
		/// recomputed.
		/// </summary>
		public void ReloadData() {
			gridview.ReloadData(new Range<int>(0, gridview.DataStore.Count() - 1));
		}

		/// <summary>
		/// Toggles each selected name in the static mark list, skipping "..". The list is shared by
		/// both panes and matched by name only, so the other pane is redrawn too: a marked "a.txt"
		/// shows bold in both panes if both list that name.
		/// </summary>
		public void MarkUnMark() {
			foreach (object item in gridview.SelectedItems) {
				RushFileInfo fileInfo = item as RushFileInfo;
				if (fileInfo.Name == "..")
					continue;
				if (_MarkNameList.Contains(fileInfo.Name)) {
					_MarkNameList.Remove(fileInfo.Name);
				} else {
					_MarkNameList.Add(fileInfo.Name);
				}
			}
			ReloadData();
			GetOtherView().ReloadData();
			SetCommandState();
			gridview.Focus();
		}

		public bool AllowMarkUnmark() {
			if (gridview.SelectedRow != -1) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears marks in both panes at once, since the list is shared.
		/// </summary>
		public void UnMarkAll() {
			_MarkNameList.Clear();
			ReloadData();
			GetOtherView().ReloadData();
			SetCommandState();
			gridview.Focus();
		}

		public bool AllowUnmarkAll() {
			if (_MarkNameList.Count() != 0) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Replaces the current selection with every row whose name is marked. IndexOf returns the
		/// first row that equals the item.
		/// </summary>
		public void SelectMarked() {
			List<int> rows = new List<int>();
			var items = gridview.DataStore.ToList();
			foreach (object item in items) {
				RushFileInfo fileInfo = item as RushFileInfo;
				if (_MarkNameList.Contains(fileInfo.Name)) {
					rows.Add(items.IndexOf(fileInfo));
				}
			}
			gridview.SelectedRows = rows;
		}

		public bool AllowSelectMarked() {
			if (_MarkNameList.Count() != 0) {
				return true;
			}
			return false;
		}

		public void SelectAll() {
			gridview.SelectAll();
		}

		public void OpenSelected() {
			foreach (object item in gridview.SelectedItems) {
				RushFileInfo fileInfo = item as RushFileInfo;
				if (fileInfo != null) {
					// FormatFilePath turns the bare grid name into the path that Rush.OpenFile
					// receives.
					Rush.OpenFile(GetViewModel().FormatFilePath(fileInfo.Name));
				}
			}
		}

		/// <summary>
		/// A "/" is appended to the name given to CreateDirectory, and an empty name does nothing.
		/// </summary>
		public async Task CreateDir () {
			CreateDirDialog dlg = new CreateDirDialog();
			dlg.ShowModal(this);
			if (dlg.ResultOK && dlg.DirName != string.Empty) {
				await GetViewModel().CreateDirectory(dlg.DirName + "/");
			}
		}

		/// <summary>
		/// Handles files dropped from outside the program. Each URI becomes a waiting upload from
		/// Server.Local to the current model's server, a MultiUpload for folders and a plain Upload
		/// for files. Paths for which Rush returns no info are skipped.
		/// </summary>
		public void TransferLocalFile(Uri[] uris) {
			foreach(Uri u in uris) {
				var fileInfo = Rush.DirectoryExist(u.LocalPath) ? Rush.DirectoryInfo(u.LocalPath) : Rush.FileInfo(u.LocalPath);
				if (fileInfo != null) {
                    // TargetName is a plain concatenation, so it is only a proper path when
                    // CurrentDir ends with a separator: "/pub/" plus "a.txt" gives "/pub/a.txt".
                    var transferItem = new TransferItem() {
						SourceServer = Server.Local, 
						TargetServer = GetViewModel().Server,
                        SourceName = u.LocalPath,
                        TargetName = GetViewModel().CurrentDir + Rush.GetPathLastPart(u.LocalPath),
						TransferType = fileInfo.Dir? TransferType.MultiUpload: TransferType.Upload,
                        TransferState = TransferState.Wait,
						Size = fileInfo.Size
					};
					FTPRushCore.Transfer.TransferManager.Instance().AddItem(transferItem);
				}
			}
		}

		/// <summary>
		/// Files are handed to TransferFile one by one without waiting. Directories are collected
		/// with a trailing "/" and passed to a single awaited TraverseDir call. targetDirName and
		/// bqueue pass through unchanged; the Queue menu item sets bqueue to true.
		/// </summary>
		public async Task TransferSelectedItem(string targetDirName = null, bool bqueue = false) {
			List<string> DirList = new List<string>();
			foreach (RushFileInfo info in gridview.SelectedItems) {
                if (info.Name == "..")
                    continue;
				if (info.Dir) {
					DirList.Add(info.Name + "/");
				} else {
					GetViewModel().TransferFile(info.Name, GetOtherView().GetViewModel(), targetDirName, bqueue);
	            }
			}
			await GetViewModel().TraverseDir(DirList, GetOtherView().GetViewModel(), targetDirName, bqueue);
		}

		/// <summary>
		/// Items are created without text; the Opening handler fills in localised text and enabled
		/// state each time, so language and selection changes show without a rebuild. The Open item
		/// is added only when the menu is built in local mode, which is one reason ResetModel
		/// rebuilds the menu after a switch.
		/// </summary>
		private ContextMenu CreateContextMenu () {
			var contextMenu = new ContextMenu();
			var creatforlderItem = new ButtonMenuItem { };

			creatforlderItem.Click += async (object s, EventArgs e) => {
				CreateDir();
			};

            var refreshItem = new ButtonMenuItem {
                Image = ImageManager.RefreshSamll
            };

            refreshItem.Click += async (s, e) => {
				await GetViewModel().Refresh();
			};

			var deleteItem = new ButtonMenuItem {};
			deleteItem.Click += async (s, e) => {
				DeleteSelected();
			};

			var openItem = new ButtonMenuItem { };
			openItem.Click += async (s, e) => {
				OpenSelected();
			};

			var renameItem = new ButtonMenuItem {};
			renameItem.Click += async (s, e) => {
				StartEdit();
			};

			var transferItem = new ButtonMenuItem {};
			transferItem.Click += (s, e) => {
				TransferSelectedItem();
			};
		
			var queueItem = new ButtonMenuItem {};
			queueItem.Click += (s, e) => {
				TransferSelectedItem(null, true);

			};

			var commandItem = new ButtonMenuItem {};
			commandItem.Click += (s, e) => {
				EnterCommand();
			};
			contextMenu.Items.Add(transferItem);
			contextMenu.Items.Add(queueItem);
			contextMenu.Items.AddSeparator();

			contextMenu.Items.Add(refreshItem);
			if (_isLocal) {
				contextMenu.Items.Add(openItem);
			}
			contextMenu.Items.Add(creatforlderItem);
			contextMenu.Items.AddSeparator();
			contextMenu.Items.Add(renameItem);
			contextMenu.Items.Add(deleteItem);
			contextMenu.Items.Add(commandItem);

			contextMenu.Opening += (object sender, EventArgs e) => {
				transferItem.Text = Options.Lang[L.Transfer];
				deleteItem.Text = Options.Lang[L.Delete];
				queueItem.Text = Options.Lang[L.Queue];
				creatforlderItem.Text = Options.Lang[L.CreateDirectory];
				renameItem.Text = Options.Lang[L.Rename];
				refreshItem.Text = Options.Lang[L.Refresh];
				openItem.Text = Options.Lang[L.Open];
				commandItem.Text = Options.Lang[L.SendCommand];

				if (SelectedAllowTransfer()) {
					transferItem.Enabled = true;
					transferItem.Image = ImageManager.Transfer;
					queueItem.Enabled = true;
					queueItem.Image = ImageManager.Queue;
				} else {
					transferItem.Enabled = false;
					transferItem.Image = ImageManager.Transfer_Disable;
					queueItem.Enabled = false;
					queueItem.Image = ImageManager.Queue_Disable;
				}

				if (AllowEdit()) {
					renameItem.Enabled = true;
					deleteItem.Enabled = true;
				} else {
					renameItem.Enabled = false;
					deleteItem.Enabled = false;
				}

				if (AllowCreateDir()) {
					creatforlderItem.Enabled = true;
				} else {
					creatforlderItem.Enabled = false;
				}

				if (AllowOpen()) {
					openItem.Enabled = true;
				} else {
					openItem.Enabled = false;
				}

				if (AllowCommand()) {
					commandItem.Enabled = true;
				} else {
					commandItem.Enabled = false;
				}	
				if (AllowRefresh()) {
					refreshItem.Enabled = true;
				} else {
					refreshItem.Enabled = false;
				}
			};

			return contextMenu;
		}

		/// <summary>
		/// Both models are created before any control because the grid's CellFormatting and the
		/// final SetCommandState call read GetViewModel. SetCommandState and SetActive run last
		/// because they touch the buttons and the status caption.
		/// </summary>
		public FileView (MiddleView parent,bool first = true) {
			if (Rush.DeviceOS == DeviceOS.Android) {
				_buttonSize = 24;
			} else {
				_buttonSize = 32;
			}
			_middleView = parent;
			_isFirst = first;
			_localFileViewModel = new FileViewModel(true,first);
			_remoteFileViewModel = new FileViewModel(false,first);

			#region Grid，ComboBox和控制条状态栏初始化

            gridview = new GridView();
			// The header texts with arrows set here are overwritten by the language block further
			// down, so no sort arrow shows until a header is clicked.
			gridview.Columns.Add(new GridColumn {
				HeaderText = Options.Lang[L.Name]+"▼",
				DataCell = new ImageTextCell {
					ImageBinding = Binding.Property<RushFileInfo, Image>(r => ImageManager.GetImage(r)),
					TextBinding = Binding.Property<RushFileInfo, string>(r => r.Name)
				},
				Editable = true,
				Sortable = true,
			});

			gridview.Columns.Add(new GridColumn {
				HeaderText = Options.Lang[L.Size]+"▲",
				DataCell = new TextBoxCell { Binding = Binding.Property<RushFileInfo, string>(r => r.Dir ? string.Empty : r.Size.FormatBytes()) },
				Sortable = true,
			});

			// This cell binds to the item's "Date" property by name rather than through a typed
			// binding.
			gridview.Columns.Add(new GridColumn {
				HeaderText = Options.Lang[L.Modified]+"▼",
				DataCell = new TextBoxCell("Date"),
				Sortable = true,
			});

			gridview.MouseDoubleClick += OnCellDoubleClick;
			gridview.CellEdited += Gridview_CellEdited;
			gridview.CellEditing += Gridview_CellEditing;
			gridview.MouseDown += Gridview_MouseDown;
			gridview.MouseMove += Gridview_MouseMove;
			gridview.MouseUp += Gridview_MouseUp;
			gridview.AllowColumnReordering = false;
			gridview.ColumnHeaderClick += Gridview_ColumnHeaderClick;
			gridview.SelectedItemsChanged += Gridview_SelectedItemsChanged;
			gridview.KeyDown += Gridview_KeyDown;
			gridview.DragOver += OnGridDragOver;
			gridview.DragDrop += OnGridDragDrop;
			gridview.AllowDrop = true;

			// A saved name width of zero means no widths were stored. The columns then keep their
			// defaults, and OnSizeChanged sizes them from the pane width.
			if (_isFirst) {
				if (DesktopOptions.DesktopSettings.FirstViewNameWidth != 0) {
					gridview.Columns[0].Width = DesktopOptions.DesktopSettings.FirstViewNameWidth;
					gridview.Columns[1].Width = DesktopOptions.DesktopSettings.FirstViewSizeWidth;
					gridview.Columns[2].Width = DesktopOptions.DesktopSettings.FirstViewModifyWidth;
				}
			} else {
				if (DesktopOptions.DesktopSettings.SecondViewNameWidth != 0) {
					gridview.Columns[0].Width = DesktopOptions.DesktopSettings.SecondViewNameWidth;
					gridview.Columns[1].Width = DesktopOptions.DesktopSettings.SecondViewSizeWidth;
					gridview.Columns[2].Width = DesktopOptions.DesktopSettings.SecondViewModifyWidth;
				}
			}

			gridview.AllowMultipleSelection = true;
			// Text colour comes from the model's file filter that matches the entry's name and
			// kind, and falls back to the system text colour. Names in the shared mark list are
			// drawn bold.
			gridview.CellFormatting += (sender, e) => {
				RushFileInfo fileInfo = e.Item as RushFileInfo;
				RushFileFilter filter = GetViewModel().GetFileFilter(fileInfo.Name, fileInfo.Dir);
				if (filter == null) {
					e.ForegroundColor = Eto.Drawing.SystemColors.ControlText;
				} else {
					e.ForegroundColor = Eto.Drawing.Color.FromArgb(filter.Color);
				}

				if (_MarkNameList.Contains(fileInfo.Name)) {
					e.Font = SystemFonts.Bold();
				} else {
					e.Font = SystemFonts.Default();
				}
			};

			comboBox = new ComboBox ();
			comboBox.AutoComplete = true;
			// binding comboBox change and enter key pressed
			comboBox.KeyUp += ComboBox_KeyUp;
			// A typed path is handled on Enter in ComboBox_KeyUp, while picking a recent entry
			// goes through ComboBox_SelectedIndexChanged.
			comboBox.SelectedIndexChanged += ComboBox_SelectedIndexChanged;
			// handle active event
			comboBox.DropDownOpening += (sender, e) => {
				SetCurrentActive();
			};
			comboBox.GotFocus += (sender, e) => {
				SetCurrentActive();
			};

			// The status caption starts with inactive colours; SetActive at the end of the
			// constructor replaces them.
			statusLabel = new Caption ("", 20);
			statusLabel.TextColor = Eto.Drawing.SystemColors.ControlText;
			statusLabel.Color1 = Eto.Drawing.SystemColors.Control;
			statusLabel.Color2 = Eto.Drawing.SystemColors.ControlBackground;

            _connectButton = new Button
            {
                ToolTip = Options.Lang[L.Connect],
                Width = 32,
                Height = 32,
                BackgroundColor = Eto.Drawing.Colors.Transparent,
                Flat = false
            };

            _cancelButton = new Button
            {
                ToolTip = Options.Lang[L.Cancel],
                Width = 32,
                Height = 32,
                BackgroundColor = Eto.Drawing.Colors.Transparent,
                Flat = false
            };
            _bookMarkButton = new Button
            {
                ToolTip = Options.Lang[L.Bookmarks],
                Width = 32,
                Height = 32,
                BackgroundColor = Eto.Drawing.Colors.Transparent,
                Flat = false
            };
            _upButton = new Button
            {
                ToolTip = Options.Lang[L.UpDirectory],
                Width = 32,
                Height = 32,
                BackgroundColor = Eto.Drawing.Colors.Transparent,
                Flat = false
            };
            _refreshButton = new Button
            {
                ToolTip = Options.Lang[L.RefreshDir],
                Width = 32,
                Height = 32,
                BackgroundColor = Eto.Drawing.Colors.Transparent,
                Flat = false
            };
            _switchButton = new Button
            {
                ToolTip = Options.Lang[L.SwitchLocal],
                Width = 32,
                Height = 32,
                BackgroundColor = Eto.Drawing.Colors.Transparent,
                Flat = false
            };
			_switchButton.Click += (object sender, EventArgs e) => {
				Switch();
			};
			_connectButton.Click += (object sender, EventArgs e) => {
				if (Rush.DeviceOS == DeviceOS.Android) {
					ConnectAndDisconnectLinux();
				} else {
					ConnectAndDisconnect();
				}
			};
			_cancelButton.Click += (object sender, EventArgs e) => {
				Cancel();
			};
			_upButton.Click += (object sender, EventArgs e) => {
				UpDir();
			};
			_bookMarkButton.Click += (object sender, EventArgs e) => {
				BookMark();
			};
			_refreshButton.Click += (object sender, EventArgs e) => {
				Refresh();
			};
			_imageNumber = new ImageView();

			var numberSpacer = new Label {Width = 5};
			var hostSpacer = new Label {Width = 20};
			var navigationSpacer = new Label {Width = 10};
			hostLabel = new Label
			{
				Font = new Font(SystemFonts.Default().Family, 15, FontStyle.Bold), 
				TextColor = SystemColors.ControlText
			};
			var stackLayout = new StackLayout
			{
				Orientation = Orientation.Horizontal,
				VerticalContentAlignment = VerticalAlignment.Center,
				Spacing = 1,
				Padding = new Padding(5, 1, 0, 1),
				Items = {
					_imageNumber,
					numberSpacer,
					_switchButton,
					_bookMarkButton,
					_upButton,
					_refreshButton,
					navigationSpacer,
					_connectButton,
					_cancelButton,
					hostSpacer,
					hostLabel
				}
			};

			Drawable drawable = new Drawable {
				Content = new Drawable{
					BackgroundColor = SystemColors.ControlBackground,
					Content = stackLayout
				},
				Padding = 1,
				BackgroundColor = Eto.Drawing.Colors.DarkGray
			};

			var tableLayout = new TableLayout{
				Rows = {
					new TableRow{Cells = {new TableCell(drawable)}},
					new TableRow(new TableCell(comboBox)),
                    new TableRow{Cells = {new TableCell(gridview)}, ScaleHeight = true},
					new TableRow(new TableCell(statusLabel)),
				}
			};
			Content = tableLayout;
			#endregion

			#region 标题栏语言设置
			gridview.Columns[0].HeaderText = Options.Lang[L.Name];
			gridview.Columns[1].HeaderText = Options.Lang[L.Size];
			gridview.Columns[2].HeaderText = Options.Lang[L.Modified];
			#endregion

			#region 定时器编辑模式检测
			// Fires on a thread-pool thread, which is why its handler marshals StartEdit onto the
			// UI thread. AutoReset false makes each Start yield at most one rename.
			_renameTimer = new System.Timers.Timer (500);			
			_renameTimer.Elapsed += OnRenameTimerElapsed;
			_renameTimer.AutoReset = false;
			#endregion

			#region local&remote model绑定事件处理
			// Both models' events are wired even though only one is shown. The handlers read
			// GetViewModel, so the host label always shows the visible model's title or action.
			GetLocalViewModel().ConnectEvent += OnConnectEvent;
			GetLocalViewModel().ActionEvent += OnActionEvent;
			GetRemoteViewModel().ConnectEvent += OnConnectEvent;
			GetRemoteViewModel().ActionEvent += OnActionEvent;
			SetCommandState();
			#endregion

			// With FirstActive true the first pane starts active and the second inactive, and with
			// false it is the reverse. SetActive on the first pane writes the flag back.
			if (_isFirst && Options.Setting.FirstActive || !_isFirst && !Options.Setting.FirstActive) {
				SetActive(true);
			} else {
				SetActive(false);
			}
		}

		/// <summary>
		/// Reapplies theme-dependent colours and reloads every toolbar image from the folder of the
		/// current theme.
		/// </summary>
		public void SetStyle() {
			if(!DesktopOptions.DesktopSettings.DarkTheme)
			    hostLabel.TextColor = SystemColors.Highlight;
            else
			    hostLabel.TextColor = SystemColors.ControlText;
			SetCommandState();
			SetStatusLabelColor();
		}

		/// <summary>
		/// Stores this pane's widths under its own keys, which the constructor reads back on the
		/// next start.
		/// </summary>
		public void SaveFileViewColumnWidth() {
			if (_isFirst) {
				DesktopOptions.DesktopSettings.FirstViewNameWidth = gridview.Columns[0].Width;
				DesktopOptions.DesktopSettings.FirstViewSizeWidth = gridview.Columns[1].Width;
				DesktopOptions.DesktopSettings.FirstViewModifyWidth = gridview.Columns[2].Width;
			} else {
				DesktopOptions.DesktopSettings.SecondViewNameWidth = gridview.Columns[0].Width;
				DesktopOptions.DesktopSettings.SecondViewSizeWidth = gridview.Columns[1].Width;
				DesktopOptions.DesktopSettings.SecondViewModifyWidth = gridview.Columns[2].Width;
			}
		}


		#region controls event handle

		/// <summary>
		/// Changes directory only when the chosen key differs from CurrentDir. The one-way binding
		/// in ResetModel sets SelectedKey to CurrentDir, and that update must not trigger a reload.
		/// </summary>
		private void ComboBox_SelectedIndexChanged (object sender, EventArgs e) {
		    if (comboBox.SelectedKey != null) {
		        if (GetViewModel().CurrentDir != comboBox.SelectedKey) {
		            GetViewModel().ChangeDir(comboBox.SelectedKey);
		        }
		    }
		}

		/// <summary>
		/// Refreshes the main form's commands and then this pane's toolbar. The number image
		/// reflects the remote connection even in local mode. Local mode hides the connect and
		/// cancel buttons. Remote mode shows them and enables navigation only while connected.
		/// While the remote model is busy, every button except Cancel is disabled and shown with
		/// its disabled image.
		/// </summary>
		private void SetCommandState () {
			(Eto.Forms.Application.Instance.MainForm as MainForm)?.SetCommandState();
			// The path box accepts input only while the current model is connected and idle.
			comboBox.Enabled = !GetViewModel().IsActioning && GetViewModel().IsConnected;
		    var dir = DesktopOptions.DesktopSettings.DarkTheme ? "FTPRushDesktop.Images.Dark." : "FTPRushDesktop.Images.Blue.";
            if (GetRemoteViewModel().IsConnected) {
				if (_isFirst){
					_imageNumber.Image = Bitmap.FromResource(dir + "number1_enable.png");
				} else {
					_imageNumber.Image = Bitmap.FromResource(dir + "number2_enable.png");
				}
			} else {
				if (_isFirst){
					_imageNumber.Image = Bitmap.FromResource(dir + "number1.png");
				} else {
					_imageNumber.Image = Bitmap.FromResource(dir + "number2.png");
				}
			}
			if (_isLocal) {
				_bookMarkButton.Enabled = true;
				_upButton.Enabled = true;
				_refreshButton.Enabled = true;
				_connectButton.Visible = false;
				_cancelButton.Visible = false;
				_switchButton.Image = Bitmap.FromResource(dir + "toserver.png").WithSize(_buttonSize, _buttonSize);
			    _switchButton.ToolTip = Options.Lang[L.SwitchRemote];
			    _bookMarkButton.Image = Bitmap.FromResource(dir + "home.png").WithSize(_buttonSize, _buttonSize);
				_upButton.Image = Bitmap.FromResource(dir + "up.png").WithSize(_buttonSize, _buttonSize);
				_refreshButton.Image = Bitmap.FromResource(dir + "refresh.png").WithSize(_buttonSize, _buttonSize);
			} else {
				_connectButton.Visible = true;
				_connectButton.Enabled = true;
				_cancelButton.Visible = true;
				_switchButton.ToolTip = Options.Lang[L.SwitchLocal];
				if (GetRemoteViewModel().IsConnected) {
					_bookMarkButton.Enabled = true;
					_upButton.Enabled = true;
					_refreshButton.Enabled = true;
					_bookMarkButton.Image = Bitmap.FromResource(dir + "home.png").WithSize(_buttonSize, _buttonSize);
					_upButton.Image = Bitmap.FromResource(dir + "up.png").WithSize(_buttonSize, _buttonSize);
					_refreshButton.Image = Bitmap.FromResource(dir + "refresh.png").WithSize(_buttonSize, _buttonSize);
					_connectButton.Image = Bitmap.FromResource(dir + "disconnect.png").WithSize(_buttonSize, _buttonSize);
					_connectButton.ToolTip = Options.Lang[L.Disconnect];
				} else {
					_bookMarkButton.Enabled = false;
					_upButton.Enabled = false;
					_refreshButton.Enabled = false;
					_bookMarkButton.Image = Bitmap.FromResource(dir + "home_disable.png").WithSize(_buttonSize, _buttonSize);
					_upButton.Image = Bitmap.FromResource(dir + "up_disable.png").WithSize(_buttonSize, _buttonSize);
					_refreshButton.Image = Bitmap.FromResource(dir + "refresh_disable.png").WithSize(_buttonSize, _buttonSize);
					_connectButton.Image = Bitmap.FromResource(dir + "reconnect.png").WithSize(_buttonSize, _buttonSize);
					_connectButton.ToolTip = Options.Lang[L.Connect];
			    }
			    // These two lines settle the idle state; the block below overrides them while an
			    // action is running.
			    _cancelButton.Enabled = GetRemoteViewModel().IsActioning;
			    _switchButton.Enabled = !GetRemoteViewModel().IsActioning;
			    if (GetRemoteViewModel().IsActioning) {
					_connectButton.Enabled = false;
					_bookMarkButton.Enabled = false;
					_upButton.Enabled = false;
					_refreshButton.Enabled = false;
					_switchButton.Enabled = false;

					_switchButton.Image = Bitmap.FromResource(dir + "tolocal_disable.png").WithSize(_buttonSize, _buttonSize);
					_bookMarkButton.Image = Bitmap.FromResource(dir + "home_disable.png").WithSize(_buttonSize, _buttonSize);
					_upButton.Image = Bitmap.FromResource(dir + "up_disable.png").WithSize(_buttonSize, _buttonSize);
					_refreshButton.Image = Bitmap.FromResource(dir + "refresh_disable.png").WithSize(_buttonSize, _buttonSize);
					_connectButton.Image = Bitmap.FromResource(dir + "reconnect_disable.png").WithSize(_buttonSize, _buttonSize);
					_cancelButton.Image = Bitmap.FromResource(dir + "cancel.png").WithSize(_buttonSize, _buttonSize);
					
				} else {
					_cancelButton.Image = Bitmap.FromResource(dir + "cancel_disable.png").WithSize(_buttonSize, _buttonSize);
					_switchButton.Image = Bitmap.FromResource(dir + "tolocal.png").WithSize(_buttonSize, _buttonSize);
				}

			}
		}


		/// <summary>
		/// Connection changes from either model land here, but the label always shows the current
		/// model's title.
		/// </summary>
		private void OnConnectEvent(object sender, bool connected) {
			SetCommandState();
			hostLabel.Text = GetViewModel().Title;
		}

		/// <summary>
		/// While an action runs, the host label shows the action message instead of the title.
		/// </summary>
		void OnActionEvent(object sender, bool action)
		{
			SetCommandState();
			if (GetViewModel().IsActioning) {
				hostLabel.Text = GetViewModel().ActionMsg;
			}else{
				hostLabel.Text = GetViewModel().Title;
			}
		}

		/// <summary>
		/// StartEdit touches the grid and must run on the UI thread. On Mac the timer has no
		/// effect.
		/// </summary>
		private void OnRenameTimerElapsed(object source, ElapsedEventArgs e) {
			if (Rush.DeviceOS != DeviceOS.Mac){
				Eto.Forms.Application.Instance.AsyncInvoke(() => {
					StartEdit();
				});
			}
	        }

		/// <summary>
		/// Records the entry's name before the edit and cancels the edit when the model refuses it,
		/// except on Mac.
		/// </summary>
		private void Gridview_CellEditing (object sender, GridViewCellEventArgs e) {
			RushFileInfo fileInfo = e.Item as RushFileInfo;
			if (!GetViewModel().CanEdit(fileInfo)) {
				if (Rush.DeviceOS != DeviceOS.Mac) {
					gridview.CancelEdit();
				}
			}
			_cellEditText = fileInfo.Name;
		}

		/// <summary>
		/// When the name changed, the item's Name is set back to the old name and the model is
		/// asked to rename from the old name to the new one. Any later listing update is up to the
		/// model.
		/// </summary>
		private void Gridview_CellEdited (object sender, GridViewCellEventArgs e) {
			_startEdit = false;
			RushFileInfo fileInfo = e.Item as RushFileInfo;
			if (fileInfo != null) {
				if (_cellEditText != fileInfo.Name) {
					var name = fileInfo.Name;
					fileInfo.Name = _cellEditText;
					if (name != ".." ) {
						if (fileInfo.Dir) {
							GetViewModel().RenameDir(_cellEditText, name);
						} else {
							GetViewModel().RenameFile(_cellEditText, name);
						}
					}
				}
			}
			gridview.UnselectAll();
		}

		/// <summary>
		/// Moves each selected entry into the folder newdir by renaming it to a relative path,
		/// awaiting one rename at a time. Dragging "a.txt" onto "docs" calls RenameFile("a.txt",
		/// "docs/a.txt").
		/// </summary>
		protected async Task RenameSelectedItem(string newdir) {
			var list = gridview.SelectedItems.ToList();
			foreach (RushFileInfo fileInfo in list) {
				if (fileInfo.Name != "..") {
					if (fileInfo.Dir) {
						await GetViewModel().RenameDir(fileInfo.Name, newdir + "/" + fileInfo.Name);
					} else {
						await GetViewModel().RenameFile(fileInfo.Name, newdir + "/" + fileInfo.Name);
					}
				}
			}
		}

		/// <summary>
		/// Static, so marks are shared by both panes and kept across mode switches and directory
		/// changes.
		/// </summary>
		private static List<string> _MarkNameList = new List<string>();

		/// <summary>
		/// The pointer position of a mouse-down on an already selected row. (-1, -1) means no drag
		/// may start from the next move.
		/// </summary>
		private PointF previousLocation;

		/// <summary>
		/// Range-selection state: 0 idle, 1 pressed on blank space or on an unselected row
		/// (Android), 2 actively selecting while the pointer moves.
		/// </summary>
		private int _outSelectState =  0;

		/// <summary>
		/// The drag carries only empty text. The pane receiving the drop reads the real selection
		/// from DragDropSource, which is recorded before the drag starts.
		/// </summary>
		protected void StartDragDrop () {
			DragDropSource = this;
			gridview.DoDragDrop(new DataObject {Text = string.Empty}, DragEffects.Move | DragEffects.Copy | DragEffects.Link);
		}

		/// <summary>
		/// Static so the pane receiving a drop can tell whether the drag started in itself (a move
		/// into a subfolder) or in the other pane (a transfer). Set when a drag starts from a grid,
		/// cleared when data from outside the program is dragged over one.
		/// </summary>
		protected static FileView DragDropSource { get; set; }

		/// <summary>
		/// External URIs are uploaded into the current directory. A drop from this same pane onto a
		/// folder outside the selection moves the selection into that folder. A drop from the other
		/// pane transfers its selection either to this pane's current directory or into the folder
		/// under the pointer.
		/// </summary>
		protected virtual void OnGridDragDrop (object sender, DragEventArgs e) {
			// On Android a drop with no recorded source pane is ignored.
			if (FileView.DragDropSource == null && Rush.DeviceOS == DeviceOS.Android) {
				return;
			}
			RushFileInfo target = GetDragOverFileInfo(e);
			if (e.Data.Uris != null) {
				if (Rush.DeviceOS == DeviceOS.Window) {
					if (GetViewModel().CurrentDir == "/" && IsLocalMode()) {
						return;
					}
				}
				TransferLocalFile(e.Data.Uris);
				return;
			}

			if (FileView.DragDropSource == this) {
				if (target == null) {
					e.Effects = DragEffects.None;
					e.SetDropDescription("", null);
					return;
				}
				if (target.Dir && !gridview.SelectedItems.Contains(target)) {
					e.Effects = DragEffects.Move;
					RenameSelectedItem(target.Name);
				} else {
					e.Effects = DragEffects.None;
				}
			} else {
				if (FileView.DragDropSource != null && FileView.DragDropSource.SelectedAllowTransfer()) {
					if (target == null || !target.Dir) {
						e.Effects = DragEffects.Copy;
						gridview.GetDragInfo(e)?.RestrictToInsert();
						FileView.DragDropSource.TransferSelectedItem();
					} else if (target.Dir) {
						e.Effects = DragEffects.Copy;
						// The target is built by concatenation, so a CurrentDir of "/pub/" and the
						// folder "docs" give "/pub/docs/".
						FileView.DragDropSource.TransferSelectedItem(GetViewModel().CurrentDir + target.Name + "/");
					}
				}
			}
		}

		/// <summary>
		/// Sets the effect and drop description the user sees, matching the cases OnGridDragDrop
		/// acts on. It also scrolls the grid when the pointer is near an edge.
		/// </summary>
		protected void OnGridDragOver (object sender, DragEventArgs e) {
			// Data from outside the program carries no pane's selection.
			if (e.Source == null)
				DragDropSource = null;
			RushFileInfo target = GetDragOverFileInfo(e);

			int row;
			if (target == null) {
				row = -1;
			} else {
				row = gridview.DataStore.ToList().IndexOf(target);
			}

			// Within 50 pixels of the top, the grid scrolls one row up at most every 100 ms. Row 0
			// and empty space never trigger this.
			if (e.Location.Y < 50 && row >0) {
				if (DateTime.Now.Subtract (beforScrollDT).TotalMilliseconds > 100) {
					gridview.ScrollToRow (row - 1);
					beforScrollDT = DateTime.Now;
				}
			}
			// The bottom edge scrolls one row down under the same throttle, and only while a row
			// exists below the one under the pointer.
			if ((e.Location.Y > gridview.Height - 50 && (row + 1) < gridview.DataStore.Count())&& row != -1) {
				if (DateTime.Now.Subtract (beforScrollDT).TotalMilliseconds > 100) {
					gridview.ScrollToRow (row + 1);
					beforScrollDT = DateTime.Now;
				}
			}

			if (e.Data.Uris != null) {
				if (Rush.DeviceOS == DeviceOS.Window) {
					if (GetViewModel().CurrentDir == "/" && IsLocalMode()) {
						return;
					}
				}
				e.Effects = DragEffects.Copy;
				gridview.GetDragInfo(e)?.RestrictToInsert();
				e.SetDropDescription(string.Format("{0} {1}", Options.Lang[L.CopyTo], GetViewModel().CurrentDir), null);
				return;
			}

			if (FileView.DragDropSource == this) {
				if (Rush.DeviceOS == DeviceOS.Window) {
					if (GetViewModel().CurrentDir == "/" && IsLocalMode()) {
						return;
					}
				}
				if (target == null) {
					e.Effects = DragEffects.None;
					e.SetDropDescription("", null);
				} else if (target.Dir && !gridview.SelectedItems.Contains(target)) {
					e.Effects = DragEffects.Move;
					e.SetDropDescription(string.Format("{0} {1}", Options.Lang[L.MoveTo], target.Name), null);
				} else {
					e.Effects = DragEffects.None;
					e.SetDropDescription("", null);
				}
			} else if (FileView.DragDropSource != null && FileView.DragDropSource.SelectedAllowTransfer()) {
				if (target == null || !target.Dir) {
					e.Effects = DragEffects.Copy;
					gridview.GetDragInfo(e)?.RestrictToInsert();
					e.SetDropDescription(string.Format("{0} {1}", Options.Lang[L.CopyTo], GetViewModel().CurrentDir), null);
				} else if (target.Dir) {
					e.Effects = DragEffects.Copy;
					e.SetDropDescription(string.Format("{0} {1}", Options.Lang[L.CopyTo], GetViewModel().CurrentDir+target.Name), null);
				}
			}
		}

		/// <summary>
		/// Returns null when the pointer is not over a row, which both drag handlers treat as
		/// dropping into the current directory.
		/// </summary>
		protected RushFileInfo GetDragOverFileInfo(DragEventArgs e) {
			GridViewDragInfo info = gridview.GetDragInfo(e);
			if (info == null) {
				return null;
			}
			return info.Item as RushFileInfo;
		}

		/// <summary>
		/// With the primary button held, the pointer either extends a range selection (state 2) or,
		/// when pressed on a selected row, starts a drag once it moves more than one pixel.
		/// </summary>
		void Gridview_MouseMove (object sender, MouseEventArgs e) {
			if (e.Buttons == MouseButtons.Primary) {
				GridCell cell = gridview.GetCellAt (e.Location);
				RushFileInfo item = cell.Item as RushFileInfo;
				if (item == null) {
					return;
				}
				int eventRow = gridview.DataStore.ToList().IndexOf(item);
				// Windows enters range selection once the pointer reaches a real column
				// (ColumnIndex other than -1); Android enters it on the first move.
				if (_outSelectState == 1) {
					if (Rush.DeviceOS == DeviceOS.Window && gridview.GetCellAt (e.Location).ColumnIndex != -1) {
						_outSelectState = 2;
					}
					if (Rush.DeviceOS == DeviceOS.Android) {
						_outSelectState = 2;
					}
				}

				if (_outSelectState == 2) {
					if (_outSelectRow == -1) {
						// A press below the last row leaves the anchor at -1, so the range is
						// anchored at the last row.
						_outSelectRow = gridview.DataStore.Count() - 1;
					}
					Range<int> range;
					if (_outSelectRow > eventRow) {
						range = new Range<int>(eventRow , _outSelectRow);
					} else {
						range = new Range<int>(_outSelectRow , eventRow);
					}
					// The range always runs from the lower row to the higher one: anchor 7 and
					// pointer on row 3 give Range(3, 7), which selects rows 3 through 7.
					gridview.SelectedRows = range.Iterate(i => i + 1);
					// Near either edge the grid scrolls two rows ahead of the pointer, clamped to
					// the first and last rows, with at most one step every 10 ms.
					if (e.Location.Y < 50 && eventRow != -1) {
						if (DateTime.Now.Subtract (beforScrollDT).TotalMilliseconds > 10) {
							gridview.ScrollToRow (Math.Max(0,eventRow - 2));
							beforScrollDT = DateTime.Now;
						}
					}
					if (e.Location.Y > gridview.Height-20 && eventRow != -1 ) {
						if (DateTime.Now.Subtract (beforScrollDT).TotalMilliseconds > 10) {
							gridview.ScrollToRow (Math.Min(eventRow+2, gridview.DataStore.Count()-1));
							beforScrollDT = DateTime.Now;
						}
					}
				} else {
					// A lone ".." selection is never dragged.
					if (gridview.SelectedRows.Count() == 1 && item.Name == "..") {
						return;
					}
					if (previousLocation.X != -1 && previousLocation.Y != -1 && gridview.SelectedRows.Contains(eventRow)) {
						if(Math.Abs(e.Location.X - previousLocation.X) > 1 || Math.Abs(e.Location.Y - previousLocation.Y) > 1){
							if (!gridview.IsEditing) {
								// On Windows, moving over an area with no column does not start a
								// drag.
								if(Rush.DeviceOS == DeviceOS.Window && cell.ColumnIndex == -1){
									return;
								}

								// previousLocation is reset first so the next move cannot start a
								// second drag, and the timer is stopped so a rename cannot fire
								// after the drag.
								previousLocation = new PointF( -1,  -1);
								_renameTimer.Stop();

								StartDragDrop();
								e.Handled = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Activates the pane, stops any pending rename, and works out the row under the pointer
		/// (-1 for empty space). It then either arms a range selection, arms the rename timer, or
		/// records the drag origin.
		/// </summary>
		async void Gridview_MouseDown (object sender, MouseEventArgs e) {
			SetCurrentActive();
			if (Rush.DeviceOS != DeviceOS.Mac) {
				_renameTimer.Stop();
			}

			GridCell cell = gridview.GetCellAt (e.Location);
			RushFileInfo item = cell.Item as RushFileInfo;
			int eventRow;
			if (item == null) {
				eventRow = -1;
			} else {
				eventRow = gridview.DataStore.ToList().IndexOf(item);
			}

			// On Windows, a press with no column under it and more than 23 pixels down starts a
			// range selection from an empty selection.
			if (Rush.DeviceOS == DeviceOS.Window && cell.ColumnIndex == -1) {
				if (e.Location.Y > 23) {
					_outSelectState = 1;
					_outSelectRow = eventRow;
					gridview.UnselectAll();
					gridview.Focus();	
				}
			}

			// On Android, pressing a row that is not selected arms a range selection anchored at
			// that row.
			if (Rush.DeviceOS == DeviceOS.Android && (!gridview.SelectedRows.Contains(eventRow))) {
				_outSelectState = 1;
				_outSelectRow = eventRow;
			}

			// 2.未按下shift或ctrl, gridview触发选择.但窗口还是可以拖拽
			if (gridview.SelectedRows.Contains(eventRow) && !gridview.IsEditing) {
				 // for Android :All blank area of the window can be dragged
				if (Rush.DeviceOS == DeviceOS.Android) {
					e.Handled = true;
				}

				// single select:pop info edit
				if (gridview.SelectedRows.Count () == 1 && cell.ColumnIndex == 0) {
					if (Rush.DeviceOS == DeviceOS.Window && gridview.HasFocus && e.Buttons == MouseButtons.Primary) {
						e.Handled = true;//in win:first selection will not trigger more action 
						_renameTimer.Start();
					}

					if (Rush.DeviceOS == DeviceOS.Android && e.Buttons == MouseButtons.Primary) {
						_renameTimer.Start();
					}
				}
				// Only presses on a selected row record a position, so Gridview_MouseMove starts
				// drags only from the existing selection.
				previousLocation = e.Location;
			} else {
				previousLocation = new PointF(-1, -1);
			}
		}

		/// <summary>
		/// On a right click, the row under the pointer is selected unless it already belongs to the
		/// selection, and the name column is made read-only while the menu is shown. Every release
		/// ends range selection and makes the name column editable again.
		/// </summary>
		void Gridview_MouseUp(object sender, MouseEventArgs e)
		{
			// A release reported at (0, 0) returns before any state is reset.
			if (e.Location.IsZero) {
				return;
			}
            GridCell cell = gridview.GetCellAt (e.Location);
			RushFileInfo item = cell.Item as RushFileInfo;
			int eventRow;
			if (item == null) {
				eventRow = -1;
			} else {
				eventRow = gridview.DataStore.ToList().IndexOf(item);
			}
			if (e.Buttons == MouseButtons.Alternate) {
				if (!gridview.SelectedRows.Contains (eventRow)) {
					gridview.UnselectAll ();
					if (eventRow != -1 && cell.ColumnIndex != -1) {
						gridview.SelectRow (eventRow);
					}
				}
				gridview.Columns [0].Editable = false;
				_contextMenu.Show (this);
			} else {
				if (Rush.DeviceOS == DeviceOS.Window && gridview.GetCellAt (e.Location).ColumnIndex == -1) {
					if (e.Location.Y > 23) {
						e.Handled = true;
					}
				}

				// On Android, a tap that did not turn into a range selection selects just the
				// tapped row.
				if (Rush.DeviceOS == DeviceOS.Android && _outSelectState == 0) {					
					gridview.UnselectAll();
					gridview.SelectRow(eventRow);
				}
			}

			_outSelectState = 0;
			gridview.Columns [0].Editable = true;
		}

		/// <summary>
		/// Returns early with no selection or a lone "..". After confirmation it deletes each entry
		/// in turn, folders through DeleteDir and files through DeleteFile, skipping "..".
		/// </summary>
		public async Task DeleteSelected () {
			if (gridview.SelectedRow == -1) {
				return;
			} else if (gridview.SelectedRows.Count () == 1) {
				if ((gridview.SelectedItem as RushFileInfo).Name == "..") {
					return;
				}
			}
			// The selection is copied before the confirmation box and before any await, so later
			// changes to the grid cannot alter the list being deleted.
			var list = gridview.SelectedItems.ToList();//缓存
			if (MessageBox.Show (Options.Lang[L.DeleteConfirm],Options.Lang[L.Confirm], MessageBoxButtons.YesNo, MessageBoxType.Question) == DialogResult.Yes) {
				foreach (RushFileInfo fileInfo in list) {
					if (fileInfo.Name != "..") {
						if (fileInfo.Dir) {
							await GetViewModel().DeleteDir(fileInfo.Name);
						} else {
							await GetViewModel().DeleteFile(fileInfo.Name);
						}
					}
				}
			}
		}

		public void SetSelectedRow (int row) {
			// Row indices at or beyond the model's item count, or any row when the list is empty,
			// leave the selection unchanged.
			if (GetViewModel().Items.Count > 0 && row < GetViewModel().Items.Count) {
				gridview.SelectedRow = row;
                gridview.Focus();
			}
		}

		/// <summary>
		/// Enter opens a folder or calls the KeyEnterDown hook for other entries. Delete, Backspace
		/// and F2 map to delete, up-directory and rename. Shift+End and Shift+Home extend the
		/// selection from the current row. Typed characters jump to the next matching name.
		/// </summary>
		private async void Gridview_KeyDown (object sender, KeyEventArgs e) {
			if (gridview.IsEditing || _startEdit) {
				return;
			}
			if (e.Key == Keys.Enter) {
				e.Handled = true;
				RushFileInfo fileInfo = gridview.SelectedItem as RushFileInfo;
				if (fileInfo != null && fileInfo.Dir) {
					await GetViewModel().ChangeDir(fileInfo.Name);
				} else {
					KeyEnterDown();
				}
			} else if (e.Key == Keys.Delete) {
				DeleteSelected();
			} else if (e.Key == Keys.Backspace) {
				e.Handled = true;
				await GetViewModel().ChangeDir("..");
			} else if (e.Key == Keys.F2) {
				StartEdit();
			} else if (e.Key == Keys.End && e.Shift) {
				e.Handled = true;
				int row = gridview.SelectedRow;
				if (row != -1) {
					// Shift+End selects from the current row through the last row; Shift+Home
					// below selects from row 0 through the current row.
					Range<int> range = new Range<int>(row,gridview.DataStore.Count()-1);
					gridview.SelectedRows = range.Iterate(i => i + 1);
				}
			} else if (e.Key == Keys.Home && e.Shift) {
				e.Handled = true;
				int row = gridview.SelectedRow;
				if (row != -1) {
					Range<int> range = new Range<int>(0, row);
					gridview.SelectedRows = range.Iterate(i => i + 1);
				}
			} else if (e.Key == Keys.Up && (Rush.DeviceOS == DeviceOS.Mac)) {
				int row = gridview.SelectedRow;
				if (row > 0) {
					gridview.SelectRow(row);
				}
			} else if (e.Key == Keys.Down && (Rush.DeviceOS == DeviceOS.Mac)) {
				int row = gridview.SelectedRow;
				if (row + 2 < gridview.DataStore.Count()) {
					gridview.SelectRow(row + 2);
				}
			} else if (e.Key == Keys.Space && (Rush.DeviceOS == DeviceOS.Mac)) {
				e.Handled = true;
				MarkUnMark();
			} else if (e.IsChar) {
				e.Handled = true;
				string typedChar = e.KeyChar.ToString();
				RushFileInfo currentSelectedItem = gridview.SelectedItem as RushFileInfo;
				var currentSelctedIndex = -1;
				if (currentSelectedItem != null && currentSelectedItem.Name.StartsWith(typedChar,StringComparison.OrdinalIgnoreCase)) {
					currentSelctedIndex = GetViewModel().Items.IndexOf(currentSelectedItem);
				}
				gridview.UnselectAll();
				foreach (var item in GetViewModel().Items) {
					if (item.Name.StartsWith (typedChar,StringComparison.OrdinalIgnoreCase) && GetViewModel ().Items.IndexOf (item) > currentSelctedIndex) {
						gridview.SelectRow(GetViewModel().Items.IndexOf(item));
						gridview.ScrollToRow(GetViewModel().Items.IndexOf(item));
						return;	
					}
				}
			}
		}

		/// <summary>
		/// On Enter the model checks the typed path first. If ChangeDir_CheckFirst returns false,
		/// the text is reset to the current directory.
		/// </summary>
		private async void ComboBox_KeyUp (object sender, KeyEventArgs e) {
			SetCurrentActive();
			if (e.Key == Keys.Enter) {
				if (!await GetViewModel().ChangeDir_CheckFirst(comboBox.Text)) {
					comboBox.Text = GetViewModel().CurrentDir;
				}
			}
		}

		/// <summary>
		/// Refreshes command state and the status text. The model's Select flag is cleared before
		/// each selected item is flagged, and then the status text is computed with the selection
		/// included.
		/// </summary>
		private void Gridview_SelectedItemsChanged (object sender, EventArgs e) {
			SetCommandState();
			if (gridview.SelectedRow == -1) {
				GetViewModel().SetStatusText(false);
				return;
			}

			GetViewModel().Select = false;
			foreach (RushFileInfo fileInfo in gridview.SelectedItems.ToList()) {
				if (fileInfo != null) {
					fileInfo.IsSelected = true;
				}
			}

			GetViewModel().SetStatusText(true);
		}

		/// <summary>
		/// Maps the clicked column to a sort key and draws an arrow computed from the model's
		/// current SortType: the same column flips the order, a new column keeps it. ReSortFileList
		/// then sorts. An empty list is ignored.
		/// </summary>
		private void Gridview_ColumnHeaderClick (object sender, GridColumnEventArgs e) {
			SortBy sortBy;

			SetCurrentActive();
			if (GetViewModel().Items.Count == 0) {
				return;
			}

			int index = gridview.Columns.IndexOf(e.Column);

			if (index == 0) {
				sortBy = SortBy.Name;
			}else if(index == 1){
				sortBy = SortBy.Size;
			} else {
				sortBy = SortBy.Modified;
			}

			gridview.Columns[0].HeaderText = Options.Lang[L.Name];
			gridview.Columns[1].HeaderText = Options.Lang[L.Size];
			gridview.Columns[2].HeaderText = Options.Lang[L.Modified];

			SortOrder sortOrder;
			if (GetViewModel().SortType.sortBy == sortBy) {
				sortOrder =GetViewModel().SortType.sortOder == SortOrder.Asc? SortOrder.Desc : SortOrder.Asc;
			} else {
				sortOrder = GetViewModel().SortType.sortOder;
			}
			if (sortOrder == SortOrder.Asc) {
				gridview.Columns [index].HeaderText += " ▲";
			} else {
				gridview.Columns [index].HeaderText += " ▼";
			}

			GetViewModel().ReSortFileList(sortBy);
		}

		protected override void OnShown(EventArgs e) {
			// Binding happens here, once the pane is shown, rather than in the constructor.
			ResetModel();
		}

		/// <summary>
		/// Runs only while no first-pane widths are saved, and the same check applies to both
		/// panes. A pane 600 wide gets columns of 200, 200 and 150.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			if (DesktopOptions.DesktopSettings.FirstViewNameWidth == 0) {
				gridview.Columns[0].Width = (Size.Width)/3;
				gridview.Columns[1].Width = (Size.Width)/3;
				gridview.Columns[2].Width = (Size.Width)/4;
			}
		}

		/// <summary>
		/// Points the grid, combo box and status caption at the current model. The combo handler is
		/// detached while its DataStore is swapped so that swap cannot trigger a directory change.
		/// The context menu is then rebuilt for the current mode and the model's status text and
		/// title are refreshed.
		/// </summary>
		private void ResetModel () {
			// reset binding
			gridview.DataStore = GetViewModel().Items;
			comboBox.SelectedIndexChanged -= ComboBox_SelectedIndexChanged;
			comboBox.DataStore = GetViewModel().RecentDirs;
			comboBox.SelectedIndexChanged += ComboBox_SelectedIndexChanged;
			// One-way bindings: the model's CurrentDir and StatusText drive the combo box and
			// caption, and edits in the controls never write back.
			comboBox.Bind(c => c.SelectedKey, GetViewModel(), viewModel => viewModel.CurrentDir, DualBindingMode.OneWay);
			statusLabel.Bind(c => c.Text, GetViewModel(), viewModel => viewModel.StatusText, DualBindingMode.OneWay);
			if (GetViewModel().IsActioning) {
				hostLabel.Text = GetViewModel().ActionMsg;
			}else{
				hostLabel.Text = GetViewModel().Title;
			}
			_contextMenu = CreateContextMenu();
			if (Rush.DeviceOS == DeviceOS.Window) {
				gridview.ContextMenu = _contextMenu;
			}

			GetViewModel().SetStatusText(false);
			GetViewModel().SetTitle();
		}

		/// <summary>
		/// A right-button double-click is ignored. Otherwise the pending rename is stopped, and a
		/// folder is opened while a file is passed to the DoubleClickFile hook. Nothing happens
		/// while a cell is being edited.
		/// </summary>
		public virtual async void OnCellDoubleClick (object sender, MouseEventArgs args) {
			if (args.Buttons == MouseButtons.Alternate) {
				return;
			}

			if (Rush.DeviceOS != DeviceOS.Mac) {
				_renameTimer.Stop ();
				args.Handled = true;
			}

			GridCell cell = gridview.GetCellAt (args.Location);
			if (Rush.DeviceOS == DeviceOS.Window && cell.ColumnIndex == -1) {
				return;
			}
			RushFileInfo info = cell.Item as RushFileInfo;
			if (info != null && !gridview.IsEditing) {
				if (info.Dir) {
					GetViewModel().ChangeDir(info.Name);
				} else {
					DoubleClickFile(info.Name);
				}
			}
		}

		/// <summary>
		/// Empty hook for derived panes to act when a file is double-clicked.
		/// </summary>
		protected virtual void DoubleClickFile(string name)
		{
		}

		/// <summary>
		/// Empty hook for derived panes to act when Enter is pressed on a non-folder entry.
		/// </summary>
		protected virtual void KeyEnterDown()
		{
		}

		/// <summary>
		/// Reapplies every localised string. The status text is recomputed as
		/// Gridview_SelectedItemsChanged does, and both models' titles are rebuilt so the hidden
		/// model is also current when the user switches to it.
		/// </summary>
		public void SetLanguage() {
			gridview.Columns [0].HeaderText = Options.Lang [L.Name];
			gridview.Columns [1].HeaderText = Options.Lang [L.Size];
			gridview.Columns [2].HeaderText = Options.Lang [L.Modified];

			if (_isLocal) {
				_switchButton.ToolTip = Options.Lang [L.SwitchRemote];
			} else {
				_switchButton.ToolTip = Options.Lang [L.SwitchLocal];
			}
			// connect menu tooltip
			if (GetRemoteViewModel().IsConnected) {
				this._connectButton.ToolTip = Options.Lang [L.Disconnect];
			} else {
				this._connectButton.ToolTip = Options.Lang [L.Connect];
			}

			_bookMarkButton.ToolTip = Options.Lang [L.Bookmarks];
			_upButton.ToolTip = Options.Lang [L.UpDirectory];
			_refreshButton.ToolTip = Options.Lang [L.RefreshDir];
			_cancelButton.ToolTip = Options.Lang [L.Cancel];

			if (gridview.SelectedRow == -1) {
				GetViewModel().SetStatusText(false);
			} else {
				GetViewModel().Select = false;
				foreach (RushFileInfo fileInfo in gridview.SelectedItems.ToList()) {
					if (fileInfo != null) {
						fileInfo.IsSelected = true;
					}
				}
				GetViewModel().SetStatusText(true);
			}
			GetLocalViewModel().SetTitle();
			GetRemoteViewModel().SetTitle();
			if (GetViewModel().IsActioning) {
				hostLabel.Text = GetViewModel().ActionMsg;
			}else{
				hostLabel.Text = GetViewModel().Title;
			}
		}
	
		#endregion
	}
}

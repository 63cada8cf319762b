/*
 * Builds the main desktop window and wires it to the transfer engine. The window has a toolbar
 * with quick-connect fields, a log pane, a tab strip where each page holds a MiddleView with two
 * file views, a transfer view below the tabs, and a status bar. The constructor creates the
 * controls, then GenerateContent lays them out, GenerateMenu builds the menus, NewTab adds the
 * first tab, a 500 ms timer starts refreshing the status bar, and SetWindowSize restores the saved
 * geometry. Log text arrives through Rush.logevent and transfer state through
 * TransferManager.PropertyChanged; work from timers and background events is posted to the UI
 * thread with AsyncInvoke. Layout and pane settings are read from DesktopOptions at start and
 * written back in OnClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Eto.Drawing;
using FTPRushCore;
using FTPRushCore.Settings;
using FTPRushCore.Transfer;
using FTPRushCore.ViewModels;
using FTPRushCore.Models;
using FTPRushCore.Protocol;
using FTPRushDesktop.Settings;
using FTPRushDesktop.Settings.OptionDialog;
using FTPRushDesktop.Settings.SiteManagerDialog;
using Timer = System.Timers.Timer;

namespace FTPRushDesktop
{
	/// <summary>
	/// Holds every control as a field so that handlers, ResetLanguage and SetStyle can reach them
	/// after layout. GenerateMenu reassigns the menu item fields each time it runs, so
	/// SetCommandState and the validate handler always act on the menu that is currently shown.
	/// </summary>
	public class MainForm : Form
	{
		/// <summary>
		/// Shared height for the quick-connect fields and the connect buttons. It is 30 on Mac and
		/// 25 elsewhere, and is set in the constructor before any of those controls is created.
		/// </summary>
		private int _controlHeight;
		/// <summary>
		/// Check item in the view menu for the log pane. OnLogViewClick keeps it in step with
		/// _logButton. Each GenerateMenu run creates a new one, so this field tracks the latest
		/// menu.
		/// </summary>
		private CheckCommand _logViewCommand;
		/// <summary>
		/// Check item in the view menu for the transfer pane, kept in step with _transferButton by
		/// OnTransferViewClick. It is recreated by each GenerateMenu run, like _logViewCommand.
		/// </summary>
		private CheckCommand _transferViewCommand;
		private Button _siteButton;
		private Button _optionButton;
		private Button _refreshButton;
		private Button _processButton;
		private Button _terminalButton;
		private Button _connectButton;
		private Button _triangleButton;
		private ToggleButton _logButton;
		private ToggleButton _transferButton;
		private TextBox _hostText;
		private TextBox _userText;
		private PasswordBox _passText;
		private TextBox _portText;
		private DropDown _comboBoxProtocol;
		private DropDown _comboFTPEncrypt;
		private DropDown _comboxProxy;
		private Label _emptyLabel1;
		private Label _emptyLabel2;
		private Label _protocolLable;
		private Label _enctyptLabel;
		private Label _proxyLabel;
		private Label _hostLabel;
		private Label _userLabel;
		private Label _passLabel;
		private Label _portLabel;
		private Splitter _fileTransferSplitter;
		private Splitter _logSplitter;
		/// <summary>
		/// Read-only log pane filled by OnLog. Its Height, Visible flag and background color are
		/// written to DesktopOptions in OnClosed.
		/// </summary>
		private RichTextArea _textArea;
		/// <summary>
		/// Transfer and queue pane below the tabs. Its Visible flag follows the transfer toggle and
		/// is saved on close.
		/// </summary>
		private BottomView _bottomView;
		private TableLayout layout;
		private Label _label_status_server_local;
		private Label _label_status_local_server;
		private Label _label_status_server_server;
		private Label _label_status_info;
		/// <summary>
		/// Outer drawable of the toolbar. Its 1-pixel padding over a dark gray background shows as
		/// a border around the inner drawable, and its Visible flag follows the toolbar menu check.
		/// </summary>
		private Drawable _toolbar;
		/// <summary>
		/// Each page's Content must be a MiddleView. Many methods cast it without a check, so every
		/// page added to this control has to hold one.
		/// </summary>
		public DocumentControl tabControl;
		/// <summary>
		/// A System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread. That is
		/// why OnUpdateTimerEvent does all of its work inside AsyncInvoke.
		/// </summary>
		private Timer _updateTimer;
		/// <summary>
		/// Text of the last log entry written. OnLog checks whether it ends in a newline to decide
		/// whether the next full entry must start on a fresh line.
		/// </summary>
		private string _lastLogMsg;
		private ButtonMenuItem _closeTabCommand;
		private ButtonMenuItem _switchCommand;
		private ButtonMenuItem _reconnectCommand;
		private ButtonMenuItem _disconnectCommand;
		private ButtonMenuItem _cancelCommand;
		private ButtonMenuItem _transferCommand;
		private ButtonMenuItem _queueCommand;
		private ButtonMenuItem _menuProcess;
		private ButtonMenuItem _markUnmarkCommand;
		private ButtonMenuItem _unMarkAllCommand;
		private ButtonMenuItem _selectMarkedCommand;
		private ButtonMenuItem _selectAllCommand;
		private ButtonMenuItem _openCommand;
		private ButtonMenuItem _createDirCommand;
		private ButtonMenuItem _renameCommand;
		private ButtonMenuItem _deleteCommand;
		private ButtonMenuItem _commandCommand;
		private ButtonMenuItem _deleteSelQueueCommand;
		private ButtonMenuItem _deleteAllQueueCommand;
		private ButtonMenuItem _resetSelQueueCommand;
		private ButtonMenuItem _resetAllQueueCommand;
		private ButtonMenuItem _importQueueCommand;
		private ButtonMenuItem _exportQueueCommand;
		/// <summary>
		/// Popup of recent servers, replaced by a new menu on every ReConnect call.
		/// </summary>
		private ContextMenu _reconnectMenu;
		/// <summary>
		/// PropertyChanged handler that GenerateMenu last attached to TransferManager. It is null
		/// before the first GenerateMenu run.
		/// </summary>
		private System.ComponentModel.PropertyChangedEventHandler _transferMenuHandler;

		/// <summary>
		/// Order matters here. Labels, text boxes and the timer are created first because
		/// GenerateContent places them. GenerateMenu reads the visibility that GenerateContent sets
		/// on _textArea and _bottomView. NewTab needs tabControl to exist. SetWindowSize runs last
		/// because it positions splitters that only exist after layout, including the first tab's
		/// splitter.
		/// </summary>
		public MainForm(string args)
		{
			_emptyLabel1 = new Label { Width = 5 };
			_emptyLabel2 = new Label { Width = 5 };
			_protocolLable = new Label { Text = @"   " + Options.Lang[L.Lang_158] + @":" };
			_enctyptLabel = new Label { Text = @"   " + Options.Lang[L.Lang_160] + @":" };
			_proxyLabel = new Label { Text = @"   " + Options.Lang[L.Lang_103] + @":" };
			_hostLabel = new Label { Text = @"   " + Options.Lang[L.Lang_154] + @":" };
			_userLabel = new Label { Text = @"   " + Options.Lang[L.Lang_156] + @":" };
			_passLabel = new Label { Text = @"   " + Options.Lang[L.Lang_157] + @":" };
			_portLabel = new Label { Text = @"   " + Options.Lang[L.Lang_155] + @":" };
			layout = new TableLayout();
			_label_status_server_local = new Label();
			_label_status_local_server = new Label();
			_label_status_server_server = new Label();
			_label_status_info = new Label();
			_updateTimer = new Timer(500);

			// Mac gets taller input controls: 30 pixels against 25 on other systems.
			if (Rush.DeviceOS == DeviceOS.Mac)
			{
				_controlHeight = 30;
			}
			else
			{
				_controlHeight = 25;
			}
			

			_hostText = new TextBox { Height = _controlHeight, Width = 130 };
			_userText = new TextBox { Height = _controlHeight, Width = 100 };
			_passText = new PasswordBox { Height = _controlHeight, Width = 100 };
			_portText = new TextBox { Height = _controlHeight, Width = 70 };
			_comboBoxProtocol = new DropDown { Height = _controlHeight, Width = 200 };
			_comboFTPEncrypt = new DropDown { Height = _controlHeight };
			_comboxProxy = new DropDown { Height = _controlHeight};

			Title = "FTP Rush";
			Style = "MainWindow";
			// Starts as a newline, so the first full log entry does not get an extra leading line
			// break.
			_lastLogMsg = "\n";
			// Subscribed before _textArea exists. OnLog touches the text area only inside an
			// AsyncInvoke callback, which runs on the UI thread after this constructor returns,
			// and by then GenerateContent has created it.
			Rush.logevent += OnLog;

			GenerateContent();
			GenerateMenu();
			NewTab();

			// The timer is enabled only after the status labels have been laid out, so the first
			// tick finds them in place.
			_updateTimer.Elapsed +=  OnUpdateTimerEvent; 
			_updateTimer.Enabled = true;

			// Null means no start-up message. Any other string goes through ProcessArgs, which
			// ignores it unless it has the expected marker line.
			if (args != null)
			{
				ProcessArgs(args);
			}

			// Applied last so that the saved splitter positions land on splitters that already
			// hold their panels.
			SetWindowSize();
		}

		/// <summary>
		/// Parses a message made of CRLF-separated lines: the first line must be a fixed marker,
		/// and the following lines are arguments. Example: marker, "-hide", "job.txt" gives
		/// argsList ["job.txt"] with hide true, so the file runs without opening a terminal window.
		/// Without "-hide", the file is loaded into the shared command-line terminal, which is
		/// created on the first such message. The work is posted to the UI thread, so this static
		/// method can be called from any thread.
		/// </summary>
		public static void ProcessArgs(string args)
		{
			// Only "\r\n" splits the text, and RemoveEmptyEntries drops blank lines, so doubled
			// line breaks never produce empty arguments.
			string[] lines = args.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			// A message whose first line is not the marker, or that has nothing after it, is
			// ignored.
			if (lines[0] != "FTPRushPipeMessage" || lines.Length < 2)
			{
				return;
			}

			var argsList = new List<string>();
			for (int i = 1; i < lines.Length; i++)
			{
				argsList.Add(lines[i]);
			}

			// "-hide" is a flag rather than a file name. It is taken out of the list before the
			// list is handed to the terminal form.
			bool hide = false;
			if (argsList.Contains("-hide"))
			{
				hide = true;
				argsList.Remove("-hide");
			}

			// A message that held only "-hide" has nothing to run and stops here.
			if (argsList.Count() == 0)
			{
				return;
			}

			Eto.Forms.Application.Instance.AsyncInvoke(() =>
			{
				if (hide)
				{
					TerminalForm.RunFileWithParam(argsList);
					return;
				}

				// Command-line runs share one terminal window. The first message creates it and
				// stores it in CommandLineTerminalForm, and later messages load their files into
				// that same window.
				if (TerminalForm.CommandLineTerminalForm == null)
				{
					var terminalForm = new TerminalForm();
					terminalForm.Show();
					TerminalForm.CommandLineTerminalForm = terminalForm;
					terminalForm.LoadRunFile(argsList);
					return;
				}

				TerminalForm.CommandLineTerminalForm.LoadRunFile(argsList);
			});
		}

		/// <summary>
		/// Returns some other process with the same process name as the current one, or null if
		/// there is none. The first match whose Id differs is returned, so when several exist, the
		/// one chosen depends on the order GetProcessesByName gives.
		/// </summary>
		public static System.Diagnostics.Process RunningInstance()
		{
			System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();

			foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcessesByName(current.ProcessName))
			{
				if (process.Id != current.Id)
				{
					return process;
				}
			}

			return null;
		}

		/// <summary>
		/// A saved value of 0 means no stored layout, so that split follows the window size
		/// instead. The active tab's file views split the width in half, the log takes a fifth of
		/// the height, and the tabs take half. Example: a 1200x800 window gives 600, 160 and 400.
		/// Non-zero saved values leave the splitters wherever SetWindowSize or the user put them.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (DesktopOptions.DesktopSettings.LocalFileViewWidth == 0)
			{
				// Only the active tab's splitter is adjusted. Tabs that are not selected keep
				// their own positions.
				GetActiveMiddleView().splitter.Position = Size.Width / 2;
			}

			if (DesktopOptions.DesktopSettings.LogWindowHeight == 0)
			{
				_logSplitter.Position = Size.Height / 5;
			}

			if (DesktopOptions.DesktopSettings.FileViewHeight == 0)
			{
				_fileTransferSplitter.Position = Size.Height / 2;
			}
		}

		/// <summary>
		/// Saves the layout before the base close runs. It saves the active tab's column widths and
		/// the width of its first view, then closes every tab's MiddleView. It then writes the log
		/// height, splitter position, location, maximized flag, pane visibility, size and log
		/// background to DesktopOptions and saves them in one call.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			// Only the active tab is measured. On the next start, SetWindowSize applies this width
			// to whichever tab is active then, which is the first one.
			GetActiveMiddleView().SaveFileViewColumnWidth();
			DesktopOptions.DesktopSettings.LocalFileViewWidth = GetActiveMiddleView().GetFirstView().Width;

			foreach (DocumentPage dp in tabControl.Pages)
			{
				var middle = (MiddleView)dp.Content;
				middle.Close();
			}

			// The log is Panel1 of _logSplitter, so its height is the value SetWindowSize later
			// restores as that splitter's position.
			DesktopOptions.DesktopSettings.LogWindowHeight = _textArea.Height;
			DesktopOptions.DesktopSettings.FileViewHeight = _fileTransferSplitter.Position;
			DesktopOptions.DesktopSettings.MainFormLocaltion = Location;
			DesktopOptions.DesktopSettings.MainFormMaximized = (WindowState == WindowState.Maximized);
			DesktopOptions.DesktopSettings.ShowLogWindow = _textArea.Visible;
			DesktopOptions.DesktopSettings.ShowTransferWindow = _bottomView.Visible;
			if (Rush.DeviceOS == DeviceOS.Mac)
			{
				// On Mac the stored height is 28 pixels less than the measured one. Example: a
				// 1000x756 window is saved as 1000x728.
				DesktopOptions.DesktopSettings.MainFormSize = new Size(Size.Width, Size.Height - 28);
			}
			else
			{
				DesktopOptions.DesktopSettings.MainFormSize = Size;
			}
			DesktopOptions.DesktopSettings.BackgroundColor = _textArea.BackgroundColor;
			DesktopOptions.SaveOption();
			base.OnClosed(e);

			// On Linux, closing the main window also ends the application explicitly.
			if (Rush.DeviceOS == DeviceOS.Linux)
			{
				Eto.Forms.Application.Instance.Quit();
			}
		}

		#region Private methods

		/// <summary>
		/// Fires every 500 ms on a timer thread and posts the whole refresh to the UI thread.
		/// RefreshSpeed runs first, so the three Speed values read afterwards are current. Each
		/// direction label gets its file count, formatted byte total and speed. The last label
		/// shows the site count and the time elapsed since _startTime as hh:mm:ss.
		/// </summary>
		private void OnUpdateTimerEvent(object source, System.Timers.ElapsedEventArgs e)
		{
			Eto.Forms.Application.Instance.AsyncInvoke(() =>
			{
				TransferManager.Instance().RefreshSpeed();

				long bytes_server_local = TransferManager.Instance().Server_Local_Size;
				long file_server_local = TransferManager.Instance().Server_Local_File;
				// The speed formatting yields the number and unit, and "/s" is appended here. The
				// same pattern is used for all three directions.
				string speed_server_local = string.Format("{0}/s", TransferManager.Instance().Server_Local_Speed.FormatSpeed());

				long bytes_local_server = TransferManager.Instance().Local_Server_Size;
				long file_local_server = TransferManager.Instance().Local_Server_File;
				string speed_local_server = string.Format("{0}/s", TransferManager.Instance().Local_Server_Speed.FormatSpeed());

				long bytes_server_server = TransferManager.Instance().Server_Server_Size;
				long file_server_server = TransferManager.Instance().Server_Server_File;
				string speed_server_server = string.Format("{0}/s", TransferManager.Instance().Server_Server_Speed.FormatSpeed());

				_label_status_server_local.Text = string.Format(
					"{0} : {1}: {2}  {3}: {4}  {5}: {6}      ", Options.Lang[L.Lang_204], Options.Lang[L.Lang_242], file_server_local, Options.Lang[L.Lang_243], DoubleExtensions.FormatBytes(bytes_server_local), Options.Lang[L.Lang_244], speed_server_local);
				_label_status_local_server.Text = string.Format(
					"{0} : {1}: {2}  {3}: {4}  {5}: {6}      ", Options.Lang[L.Lang_203], Options.Lang[L.Lang_242], file_local_server, Options.Lang[L.Lang_243], DoubleExtensions.FormatBytes(bytes_local_server), Options.Lang[L.Lang_244], speed_local_server);
				_label_status_server_server.Text = string.Format(
					"{0} : {1}: {2}  {3}: {4}  {5}: {6}      ", Options.Lang[L.Lang_202], Options.Lang[L.Lang_242], file_server_server, Options.Lang[L.Lang_243], DoubleExtensions.FormatBytes(bytes_server_server), Options.Lang[L.Lang_244], speed_server_server);


				// Each label is sized to its measured text width, rounded up by Size.Ceiling.
				// Counts grow and shrink, so the cells in the status row resize to fit on every
				// tick.
				_label_status_server_local.Width = Size.Ceiling(_label_status_server_local.Font.MeasureString(_label_status_server_local.Text)).Width;
				_label_status_local_server.Width = Size.Ceiling(_label_status_local_server.Font.MeasureString(_label_status_local_server.Text)).Width;
				_label_status_server_server.Width = Size.Ceiling(_label_status_server_server.Font.MeasureString(_label_status_server_server.Text)).Width;

				
				_label_status_info.Text = string.Format(
					"{0}: {1}\t{2}: {3}", Options.Lang[L.Lang_245], SiteManager.SiteSetting.GetSiteCount(), Options.Lang[L.Lang_246], (DateTime.Now - _startTime).ToString("hh\\:mm\\:ss"));
			});
		}

		/// <summary>
		/// Finds the page that holds the given MiddleView and sets its two sides: server icon and
		/// display text when connected, a not-connected icon and text otherwise. The center icon is
		/// chosen by transfer direction only when both sides are connected. Each disconnected
		/// branch below then sets it to the unable icon, so a tab with either side disconnected
		/// always shows that icon.
		/// </summary>
		private void SetTabTextIcon(MiddleView middleview)
		{
			foreach (DocumentPage dp in tabControl.Pages)
			{
				if (dp.Content == middleview)
				{
					// With both sides connected, the icon depends on which sides allow transfer.
					// Only the first side gives the 1-2 icon, only the second gives 2-1, neither
					// gives the unable icon, and both give the two-way icon.
					if (middleview.GetFirstView().GetViewModel().IsConnected && middleview.GetSecondView().GetViewModel().IsConnected)
					{
						if (middleview.GetFirstView().DirAllowTransfer() && !middleview.GetSecondView().DirAllowTransfer())
						{
							dp.ImageCenter = Bitmap.FromResource("FTPRushDesktop.Images.transfer_1-2.png");
						}
						else if (!middleview.GetFirstView().DirAllowTransfer() && middleview.GetSecondView().DirAllowTransfer())
						{
							dp.ImageCenter = Bitmap.FromResource("FTPRushDesktop.Images.transfer_2-1.png");
						}
						else if (!middleview.GetFirstView().DirAllowTransfer() && !middleview.GetSecondView().DirAllowTransfer())
						{
							dp.ImageCenter = Bitmap.FromResource("FTPRushDesktop.Images.transfer_unable.png");
						}
						else
						{
							dp.ImageCenter = Bitmap.FromResource("FTPRushDesktop.Images.transfer_both.png");
						}
					}

					if (middleview.GetFirstView().GetViewModel().IsConnected)
					{
						dp.Image = ImageManager.GetImage(middleview.GetFirstView().GetViewModel().Server);
						dp.Text = middleview.GetFirstView().GetViewModel().Server.DisplayText;
					}
					else
					{
						dp.Image = Bitmap.FromResource("FTPRushDesktop.Images.not_connect.png");
						dp.Text = Options.Lang[L.Lang_270];
						dp.ImageCenter = Bitmap.FromResource("FTPRushDesktop.Images.transfer_unable.png");
					}

					if (middleview.GetSecondView().GetViewModel().IsConnected)
					{
						dp.Image2 = ImageManager.GetImage(middleview.GetSecondView().GetViewModel().Server);
						dp.Text2 = middleview.GetSecondView().GetViewModel().Server.DisplayText;
					}
					else
					{
						dp.Image2 = Bitmap.FromResource("FTPRushDesktop.Images.not_connect.png");
						dp.Text2 = Options.Lang[L.Lang_270];
						dp.ImageCenter = Bitmap.FromResource("FTPRushDesktop.Images.transfer_unable.png");
					}

					// The page fields were changed one by one, and Update redraws the tab once
					// with all of them.
					dp.Update();
				}
			}
		}

		/// <summary>
		/// MiddleView raises this event with itself as the sender, which the cast relies on. The
		/// connected flag is not used, because SetTabTextIcon reads the state again from both
		/// views.
		/// </summary>
		private void OnConnectEvent(object sender, bool connected)
		{
			SetTabTextIcon((MiddleView)sender);
		}

		/// <summary>
		/// Switching a view between local and remote mode changes what each side shows and whether
		/// it allows transfer, so the tab's texts and icons are recomputed.
		/// </summary>
		private void OnSwitchModeEvent(object sender, bool isLocal)
		{
			SetTabTextIcon((MiddleView)sender);
		}

		/// <summary>
		/// A directory change can change DirAllowTransfer on either side, so the center transfer
		/// icon is recomputed.
		/// </summary>
		private void OnDirChangedEvent(object sender, string dir)
		{
			SetTabTextIcon((MiddleView)sender);
		}

		/// <summary>
		/// Builds the context menu for the tab strip. The menu is built once in GenerateContent, so
		/// its Opening handler sets the texts again each time the menu opens to pick up a language
		/// change. Its close items act through CloseTab, which never removes the last page.
		/// </summary>
		private ContextMenu CreateTabMenu()
		{
			var menu = new ContextMenu();
			var newtabMenu = new ButtonMenuItem
			{
				Text = Options.Lang[L.Lang_2]
			};
			newtabMenu.Click += (s, e) =>
			{
				NewTab();
			};

			var closeMenu = new ButtonMenuItem
			{
				Text = Options.Lang[L.Lang_3]
			};
			closeMenu.Click += OnCloseTab;

			var closeOtherMenu = new ButtonMenuItem
			{
				Text = Options.Lang[L.Lang_4]
			};

			// Works on a ToList copy because closing pages changes tabControl.Pages. Each page's
			// index is looked up when it is closed, since earlier closes shift the indexes.
			closeOtherMenu.Click += (s, e) =>
			{
				DocumentPage dp = tabControl.SelectedPage;
				foreach (DocumentPage p in tabControl.Pages.ToList())
				{
					if (p != dp)
					{
						CloseTab(tabControl.Pages.IndexOf(p));
					}
				}
			};

			var closeRightMenu = new ButtonMenuItem
			{
				Text = Options.Lang[L.Lang_5]
			};

			// Closes pages from the end until the selected page is the last one. Example: with 5
			// pages and index 1 selected, it closes indexes 4, 3 and 2 and stops with 2 pages.
			closeRightMenu.Click += (s, e) =>
			{
				int index = tabControl.SelectedIndex;
				while(tabControl.Pages.Count() > index + 1)
				{
					int lastIndex = tabControl.Pages.Count() - 1;
					CloseTab(lastIndex);
				}
			};

			menu.Items.Add(newtabMenu);
			menu.Items.Add(closeMenu);
			menu.Items.Add(closeOtherMenu);
			menu.Items.Add(closeRightMenu);

			// All three close items are enabled first, then disabled as needed. A single page
			// disables all of them, and a selected last page disables only "close right".
			menu.Opening += (s, e) =>
			{
				closeMenu.Enabled = true;
				closeOtherMenu.Enabled = true;
				closeRightMenu.Enabled = true;

				newtabMenu.Text = Options.Lang[L.Lang_2];
				closeMenu.Text = Options.Lang[L.Lang_3];
				closeOtherMenu.Text = Options.Lang[L.Lang_4];
				closeRightMenu.Text = Options.Lang[L.Lang_5];

				if (tabControl.SelectedIndex == 0 && tabControl.Pages.Count() == 1)
				{
					closeMenu.Enabled = false;
					closeOtherMenu.Enabled = false;
					closeRightMenu.Enabled = false;
				}
				else if (tabControl.SelectedIndex == tabControl.Pages.Count() - 1)
				{
					closeRightMenu.Enabled = false;
				}
			};

			return menu;
		}

		/// <summary>
		/// Builds the log font from the saved family, size, style and decoration. If that throws,
		/// the default system font at size 12 is used, so a bad saved font still leaves the log
		/// with a font. The saved background color is applied in both cases.
		/// </summary>
		private void SetTextAreaFont()
		{
			try
			{
				_textArea.Font = new Font(DesktopOptions.DesktopSettings.FontFamily, DesktopOptions.DesktopSettings.FontSize, DesktopOptions.DesktopSettings.FontStyle, 
					DesktopOptions.DesktopSettings.FontDecoration);
			}
			catch (Exception)
			{
				_textArea.Font = SystemFonts.Default(12, FontDecoration.None);
			}

			_textArea.BackgroundColor = DesktopOptions.DesktopSettings.BackgroundColor;
		}

		/// <summary>
		/// Rebuilds the proxy list: two fixed entries, then one per configured proxy. Example: 3
		/// proxies give 5 items. A stored index of 6 is out of range and falls back to 0, while a
		/// stored index of 4 is kept.
		/// </summary>
		private void SetQuickProxy()
		{
			_comboxProxy.Items.Clear();
			_comboxProxy.Items.Add(new ListItem
			{
				Text = Options.Lang[L.Lang_107]
			});
			_comboxProxy.Items.Add(new ListItem
			{
				Text = Options.Lang[L.Lang_105]
			});
			foreach (Proxy proxy in Options.Setting.ProxyServers)
			{
				_comboxProxy.Items.Add(new ListItem
				{
					Text = proxy.Name
				});
			}

			if (FTPRushCore.Scripts.Option.Setting.LastQuickConnectProxyServerIndex < _comboxProxy.Items.Count)
			{
				_comboxProxy.SelectedIndex = FTPRushCore.Scripts.Option.Setting.LastQuickConnectProxyServerIndex;
			}
			else
			{
				_comboxProxy.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Builds the window body: a three-row TableLayout holding the toolbar, the nested
		/// splitters and a status row of four bordered cells. It also wires the quick-connect
		/// controls and restores pane visibility from the settings. It must run before
		/// GenerateMenu, which reads _textArea.Visible and _bottomView.Visible to set its check
		/// items.
		/// </summary>
		private void GenerateContent()
		{
			// Nesting order: _logSplitter has the log on top and _fileTransferSplitter below it, and
			// _fileTransferSplitter has the tabs on top and the transfer view below.
			_textArea = new RichTextArea();
			
			_fileTransferSplitter = new Splitter { Orientation = Orientation.Vertical };
			tabControl = new DocumentControl();
			// A page can be closed by the control itself, so the PageClosed handler is where each
			// tab's MiddleView gets closed, rather than CloseTab.
			tabControl.PageClosed += TabControl_PageClosed;
			tabControl.PageDoubleClicked += TabControl_PageDoubleClicked;
			tabControl.AddPageClicked += OnNewTabClick;
			tabControl.TabMenu = CreateTabMenu();
			tabControl.SelectedIndexChanged += TabControl_SelectedIndexChanged;
			_fileTransferSplitter.Panel1 = tabControl;
			
			_bottomView = new BottomView();
			_fileTransferSplitter.Panel2 = _bottomView;
			
			_logSplitter = new Splitter { Orientation = Orientation.Vertical };
			_logSplitter.Panel1 = _textArea;
			// The log only receives text from OnLog and the context menu's clear item, so the user
			// cannot type into it.
			_textArea.ReadOnly = true;
			SetTextAreaFont();
			_logSplitter.Panel2 = _fileTransferSplitter;

			_label_status_server_local.Height = 20;
			_label_status_local_server.Height = 20;
			_label_status_server_server.Height = 20;
			// Only Windows gets vertically centered status text. Other systems keep the label's
			// default alignment.
			if (Rush.DeviceOS == DeviceOS.Windows)
			{
				_label_status_server_local.VerticalAlignment = VerticalAlignment.Center;
				_label_status_local_server.VerticalAlignment = VerticalAlignment.Center;
				_label_status_server_server.VerticalAlignment = VerticalAlignment.Center;
			}
			_label_status_server_local.TextColor = SystemColors.ControlText;
			_label_status_local_server.TextColor = SystemColors.ControlText;
			_label_status_server_server.TextColor = SystemColors.ControlText;
			_label_status_server_local.BackgroundColor = SystemColors.ControlBackground;
			_label_status_local_server.BackgroundColor = SystemColors.ControlBackground;
			_label_status_server_server.BackgroundColor = SystemColors.ControlBackground;

			// Each status cell nests two drawables. The outer one has 1-pixel padding over dark
			// gray, and the inner one has the control background, so the gray shows as a 1-pixel
			// border. The inner left padding of 5 keeps the text off that border.
			var drawableServerLocal = new Drawable
			{
				Content = new Drawable()
				{
					Padding = new Padding(5,0,0,0),
					BackgroundColor = SystemColors.ControlBackground,
					Content = _label_status_server_local
				},
				Padding = 1,
				BackgroundColor = Colors.DarkGray,
			};

			var drawableLocalServer = new Drawable
			{
				Content = new Drawable()
				{
					Padding = new Padding(5, 0, 0, 0),
					BackgroundColor = SystemColors.ControlBackground,
					Content = _label_status_local_server
				},
				Padding = 1,
				BackgroundColor = Colors.DarkGray,
			};
			
			var drawableServerServer = new Drawable
			{
				Content = new Drawable()
				{
					Padding = new Padding(5, 0, 0, 0),
					BackgroundColor = SystemColors.ControlBackground,
					Content = _label_status_server_server
				},
				Padding = 1,
				BackgroundColor = Colors.DarkGray,
			};

			// The null first item in the StackLayout acts as a spacer and pushes the info label to
			// the right edge of its cell.
			var drawableServerInfo = new Drawable
			{
				
				Content = new Drawable()
				{
					Padding = new Padding(5, 0, 0, 0),
					BackgroundColor = SystemColors.ControlBackground,
					Content = new StackLayout
					{
						Orientation = Orientation.Horizontal,
						Spacing = 0,
						VerticalContentAlignment = VerticalAlignment.Center,
						HorizontalContentAlignment = HorizontalAlignment.Right,
						Items =
						{
							null,
							_label_status_info
						},
					}
				},
				Padding = 1,
				BackgroundColor = Colors.DarkGray,
			};

			_label_status_info.TextAlignment = TextAlignment.Right;
			
			var statusTableLayout = new DynamicLayout
			{
				Spacing = new Size(2, 2),
			};
			// All four status cells sit in one DynamicLayout row with 2 pixels of spacing between
			// them.
			statusTableLayout.AddRow(drawableServerLocal, drawableLocalServer, drawableServerServer, drawableServerInfo);

			// The toolbar buttons get no image here. SetStyle sets one later, chosen by the theme
			// and sized 24 on Mac or 32 elsewhere.
			_siteButton = new Button
			{
				ToolTip = Options.Lang[L.Lang_1],
				Width = 32,
				Height = 32,
				BackgroundColor = Colors.Transparent,
				Flat = true,
			};
			_siteButton.Click += OnSiteManagerClick;

			_optionButton = new Button
			{
				ToolTip = Options.Lang[L.Lang_11],
				Width = 32,
				Height = 32,
				BackgroundColor = Colors.Transparent,
				Flat = true,
			};
			_optionButton.Click += OnSettingClick;

			_refreshButton = new Button
			{
				ToolTip = Options.Lang[L.Lang_17],
				Width = 32,
				Height = 32,
				BackgroundColor = Colors.Transparent,
				Flat = true,
			};
			_refreshButton.Click += OnRefreshClick;

			_processButton = new Button
			{
				ToolTip = Options.Lang[L.Lang_30],
				Width = 32,
				Height = 32,
				BackgroundColor = Colors.Transparent,
				Flat = true,
			};
			// The button follows the transfer state: any active transfer makes a click stop
			// processing, otherwise a click starts it. The _menuProcess item in GenerateMenu does
			// the same.
			_processButton.Click += (s, e) =>
			{
				if (TransferManager.Instance().GetActiveTransfer() > 0)
				{
					TransferManager.Instance().StopProcess();
				}
				else
				{
					TransferManager.Instance().StartProcess();
				}
			};

			_logButton = new ToggleButton
			{
				ToolTip = Options.Lang[L.Lang_20],
				Width = 32,
				Height = 32,
				BackgroundColor = Colors.Transparent,
				Flat = true,
			};
			_logButton.Click += OnLogViewClick;
			// Set from the same settings that restore _textArea.Visible and _bottomView.Visible
			// further down, so each toggle matches its pane from the start.
			_logButton.Checked = DesktopOptions.DesktopSettings.ShowLogWindow;

			_transferButton = new ToggleButton
			{
				ToolTip = Options.Lang[L.Lang_21],
				Width = 32,
				Height = 32,
				BackgroundColor = Colors.Transparent,
				Flat = true,
			};
			_transferButton.Click += OnTransferViewClick;
			_transferButton.Checked = DesktopOptions.DesktopSettings.ShowTransferWindow;

			_terminalButton = new Button
			{
				ToolTip = Options.Lang[L.Lang_18],
				Width = 32,
				Height = 32,
				BackgroundColor = Colors.Transparent,
				Flat = true,
			};
			_terminalButton.Click += OnTerminalClick;

			// The connect and recent-server buttons use _controlHeight, so they line up with the
			// quick-connect fields.
			_connectButton = new Button
			{
				ToolTip = Options.Lang[L.Lang_193],
				Width = _controlHeight,
				Height = _controlHeight,
				BackgroundColor = Colors.Transparent,
				Flat = true,
			};
			_triangleButton = new Button
			{
				ToolTip = Options.Lang[L.Lang_45],
				Width = 16,
				Height = _controlHeight,
				BackgroundColor = Colors.Transparent,
				Flat = true,
			};

			// Enter in any quick-connect field connects, as a click on the connect button does.
			_hostText.KeyDown += QuickConnect_KeyDown;
			_userText.KeyDown += QuickConnect_KeyDown;
			_passText.KeyDown += QuickConnect_KeyDown;
			_portText.KeyDown += QuickConnect_KeyDown;
			_comboBoxProtocol.KeyDown += QuickConnect_KeyDown;
			_comboxProxy.KeyDown += QuickConnect_KeyDown;
			_comboFTPEncrypt.KeyDown += QuickConnect_KeyDown;

			_connectButton.Click += (s, e) =>
			{
				QuickConnectServer();
			};

			// The small triangle button opens the recent-servers popup built by ReConnect.
			_triangleButton.Click += (s, e) =>
			{
				ReConnect();
			};

			// Attached before the list is filled and the last protocol is restored at the
			// SelectedKey assignment. Restoring it therefore runs SelectProtocol, which sets up
			// the encryption list, the default port and the field visibility.
			_comboBoxProtocol.SelectedIndexChanged += (sender, eventArgs) =>
			{
				SelectProtocol();
			};
			// An Eto ListItem key defaults to its Text. The protocol description therefore acts as
			// the key that SelectedKey and GetProtocolFromDescription work with.
			foreach (string protocol in ProtocolHelper.GetDescriptions())
			{
				_comboBoxProtocol.Items.Add(new ImageListItem
				{
					Text = protocol,
					Image = ImageManager.GetImage(ProtocolHelper.GetProtocolFromDescription(protocol)),
				});
			}
			_comboBoxProtocol.SelectedKey = ProtocolHelper.GetProtocolDescription(Options.Setting.LastQuickConnectProtocol);
			
			_comboxProxy.Items.Add(new ListItem
			{
				Text = Options.Lang[L.Lang_107]
			});
			_comboxProxy.Items.Add(new ListItem
			{
				Text = Options.Lang[L.Lang_105]
			});
			foreach (Proxy proxy in Options.Setting.ProxyServers)
			{
				_comboxProxy.Items.Add(new ListItem
				{
					Text = proxy.Name
				});
			}
			// This assignment happens before the SelectedIndexChanged handler below is attached,
			// so restoring the index does not write it back. A value of -1 during list changes is
			// ignored by that handler. An index past the list, left by a deleted proxy, falls back
			// to the first item, as in the list's refresh.
			_comboxProxy.SelectedIndex = FTPRushCore.Scripts.Option.Setting.LastQuickConnectProxyServerIndex < _comboxProxy.Items.Count
				? FTPRushCore.Scripts.Option.Setting.LastQuickConnectProxyServerIndex : 0;
			_comboxProxy.SelectedIndexChanged += (s, e) =>
			{
				if (_comboxProxy.SelectedIndex != -1)
				{
					FTPRushCore.Scripts.Option.Setting.LastQuickConnectProxyServerIndex = _comboxProxy.SelectedIndex;
				}
			};

			// Picks the default port from the encryption choice. FTP with the Implicit index gives
			// 990 and any other FTP mode gives 21. For HTTP, index 1 gives 443 and index 0 gives
			// 80. Other protocols leave the port text unchanged. An index of -1, which occurs
			// while SelectProtocol clears the list, is skipped.
			_comboFTPEncrypt.SelectedIndexChanged += (sender, eventArgs) =>
			{
				if (_comboFTPEncrypt.SelectedIndex == -1)
				{
					return;
				}

				if (ProtocolHelper.GetProtocolFromDescription(_comboBoxProtocol.SelectedKey) == ServerProtocol.FTP)
				{
					_portText.Text = _comboFTPEncrypt.SelectedIndex == (int)FTPEnryptMode.Implicit ? "990" : "21";
				}
				else if (ProtocolHelper.GetProtocolFromDescription(_comboBoxProtocol.SelectedKey) == ServerProtocol.HTTP)
				{
					_portText.Text = _comboFTPEncrypt.SelectedIndex == 1 ? "443" : "80";
				}
			};

			// The trailing null is a spacer that takes the remaining width, so the controls stay
			// packed to the left.
			var toolbarLayout = new StackLayout
			{
				Orientation = Orientation.Horizontal,
				Spacing = 0,
				VerticalContentAlignment = VerticalAlignment.Center,
				Items =
				{
					_siteButton,
					_optionButton,
					_refreshButton,
					_processButton,
					_logButton,
					_transferButton,
					_terminalButton,
					_emptyLabel1,
					_protocolLable,
					_comboBoxProtocol,
					_enctyptLabel,
					_comboFTPEncrypt,
					_hostLabel,
					_hostText,
					_userLabel,
					_userText,
					_passLabel,
					_passText,
					_portLabel,
					_portText,
					_emptyLabel2,
					_connectButton,
					_triangleButton,
					null
				},
			};

			// The toolbar uses the same two-drawable border as the status cells: 1-pixel padding
			// over dark gray around an inner control-colored drawable.
			_toolbar = new Drawable();
			_toolbar.Content = new Drawable()
			{
				BackgroundColor = SystemColors.ControlBackground,
				Content = toolbarLayout	
			};
			_toolbar.Padding = 1;
			_toolbar.BackgroundColor = Colors.DarkGray;

			// Only the middle row has ScaleHeight. The toolbar and status rows keep their natural
			// height, and the splitters take all the height that is left.
			layout.Padding = 3;
			layout.Rows.Add(new TableRow(new TableCell(_toolbar, false)));
			layout.Rows.Add(
				new TableRow
				{
					ScaleHeight = true,
					Cells =
					{
						new TableCell(_logSplitter, false)
					},
				});
			layout.Rows.Add(new TableRow(new TableCell(statusTableLayout, false)));
			this.Content = layout;
			this._fileTransferSplitter.Panel2.Focus();
			this.Icon = Eto.Drawing.Icon.FromResource("FTPRushDesktop.Images.logo.ico");

			this._textArea.Focus();

			// Panel2 is fixed in both splitters. On resize, the transfer view and the _fileTransferSplitter
			// block keep their sizes, and the other panel absorbs the change.
			_fileTransferSplitter.FixedPanel = SplitterFixedPanel.Panel2;
			_logSplitter.FixedPanel = SplitterFixedPanel.Panel2;
			// Pane visibility comes from the settings that OnClosed writes, so the panes reopen as
			// they were when the window was closed.
			_textArea.Visible = DesktopOptions.DesktopSettings.ShowLogWindow;
			_bottomView.Visible = DesktopOptions.DesktopSettings.ShowTransferWindow;
			_toolbar.Visible = DesktopOptions.DesktopSettings.ShowToolbar;

			// Runs last because it sets images on buttons and styles tabs that must already exist.
			SetStyle();
		}

		/// <summary>
		/// Changing tabs changes which file view is active, so the menu's enabled states and texts
		/// are recomputed for it.
		/// </summary>
		void TabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetCommandState();
		}

		/// <summary>
		/// Enter moves focus to the connect button and then to the port field before connecting, so
		/// no quick-connect text box other than the port field keeps focus during the connect.
		/// </summary>
		private void QuickConnect_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Keys.Enter)
			{
				_connectButton.Focus();
				_portText.Focus();
				QuickConnectServer();
			}
		}

		/// <summary>
		/// Checks only the fields that are visible. A shown host must not be empty, and a shown
		/// port must parse to 1..65535, so "0", "70000" and "abc" all show the range message. When
		/// the port is hidden, TryParse's result is used as is, which is 0 on failure. It then
		/// builds a Server, reuses a quick-connect entry with the same DisplayText or adds a new
		/// one at the top, and connects.
		/// </summary>
		void QuickConnectServer()
		{
			if (_hostText.Visible && _hostText.Text == string.Empty)
			{
				MessageBox.Show(this, Options.Lang[L.Lang_283], MessageBoxType.Information);
				_hostText.Focus();
				return;
			}

			bool portCheck = int.TryParse(_portText.Text, out int port);
			if (_portText.Visible)
			{
				if (!portCheck || port < 1 || port > 65535)
				{
					MessageBox.Show(this, Options.Lang[L.Lang_155] + " :1-65535", Options.Lang[L.Lang_277], MessageBoxType.Information);
					_portText.Focus();
					return;
				}
			}

			var serverItem = new Server { ProxyServerIndex = 0, Protocol = ProtocolHelper.GetProtocolFromDescription(_comboBoxProtocol.SelectedKey), Username = _userText.Text, Password = _passText.Text, Port = port, Host = _hostText.Text };

			if (serverItem.Protocol == ServerProtocol.FTP)
			{
				// The encryption list's index is cast directly to FTPEnryptMode, so the order of
				// the three FTP items in SelectProtocol must match the order of that enum.
				serverItem.FTPEnryptMode = (FTPEnryptMode)_comboFTPEncrypt.SelectedIndex;
			}
			else if (serverItem.Protocol == ServerProtocol.HTTP)
			{
				// The HTTP list is [HTTP, HTTPS], so any index other than 0 means HTTPS.
				serverItem.UseHTTPS = _comboFTPEncrypt.SelectedIndex != 0;
			}

			bool exist = false;
			// Entries are matched by their DisplayText. On a match, the stored Server object is
			// used: only the password and proxy index are copied onto it, and its other fields
			// keep their stored values.
			foreach (SiteItem si in SiteManager.SiteSetting.QuickConnectItem.Children)
			{
				if (serverItem.DisplayText == si.Name)
				{
					si.Server.Password = serverItem.Password;
					si.Server.ProxyServerIndex = serverItem.ProxyServerIndex;
					serverItem = si.Server;

					exist = true;
					break;
				}
			}

			if (!exist)
			{
				// New entries go to index 0, so the most recent quick connection is listed first.
				SiteManager.SiteSetting.QuickConnectItem.Children.Insert(0, new SiteItem { Server = serverItem, Name = serverItem.DisplayText});
			}

			ConnectServer(serverItem);
		}

		/// <summary>
		/// Saves the chosen protocol and reshapes the toolbar for it. FTP gets three encryption
		/// modes and port 21. HTTP gets HTTP and HTTPS and port 80. SFTP hides encryption and sets
		/// 22, and any other protocol hides encryption and keeps the port. For fields, Bookmark
		/// shows only user and password under other captions, the script, code and command types
		/// hide all four fields, and everything else shows all of them with the normal captions.
		/// </summary>
		private void SelectProtocol()
		{
			// SelectedKey is null while the protocol list is cleared and refilled in
			// ResetLanguage. That case returns before anything is saved.
			if (_comboBoxProtocol.SelectedKey == null)
			{
				return;
			}
			var protocol = ProtocolHelper.GetProtocolFromDescription(_comboBoxProtocol.SelectedKey);
			Options.Setting.LastQuickConnectProtocol = protocol;
			if (protocol == ServerProtocol.FTP)
			{
				_enctyptLabel.Visible = true;
				_comboFTPEncrypt.Visible = true;
				_comboFTPEncrypt.Items.Clear();
				_comboFTPEncrypt.Items.Add(new ListItem{ Text = Options.Lang[L.Lang_161]});
				_comboFTPEncrypt.Items.Add(new ListItem{ Text = Options.Lang[L.Lang_162]});
				_comboFTPEncrypt.Items.Add(new ListItem{ Text = Options.Lang[L.Lang_163]});
				// Setting index 0 runs the encryption handler, which already writes 21. The
				// explicit port assignment after it gives the same value.
				_comboFTPEncrypt.SelectedIndex = 0;
				_portText.Text = @"21";
			}
			else if (protocol == ServerProtocol.HTTP)
			{

				_enctyptLabel.Visible = true;
				_comboFTPEncrypt.Visible = true;
				_comboFTPEncrypt.Items.Clear();
				_comboFTPEncrypt.Items.Add(new ListItem { Text = "HTTP" });
				_comboFTPEncrypt.Items.Add(new ListItem { Text = "HTTPS" });
				_comboFTPEncrypt.SelectedIndex = 0;
				_portText.Text = @"80";
			}
			else
			{
				_enctyptLabel.Visible = false;
				_comboFTPEncrypt.Visible = false;
				if (protocol == ServerProtocol.SFTP)
				{
					_portText.Text = @"22";
				}
			}

			if (protocol == ServerProtocol.Bookmark)
			{
				_hostLabel.Visible = false;
				_hostText.Visible = false;
				_portLabel.Visible = false;
				_portText.Visible = false;
				_userLabel.Visible = true;
				_passLabel.Visible = true;
				_userText.Visible = true;
				_passText.Visible = true;
				_userLabel.Text = @"   " + Options.Lang[L.Lang_164] + @":";
				_passLabel.Text = @"   " + Options.Lang[L.Lang_165] + @":";
			}
			else if (protocol == ServerProtocol.FTPRushScript || protocol == ServerProtocol.Code || protocol == ServerProtocol.Command)
			{
				_hostLabel.Visible = false;
				_hostText.Visible = false;
				_portLabel.Visible = false;
				_portText.Visible = false;
				_userLabel.Visible = false;
				_passLabel.Visible = false;
				_userText.Visible = false;
				_passText.Visible = false;
			}
			else
			{
				_hostLabel.Visible = true;
				_hostText.Visible = true;
				_portLabel.Visible = true;
				_portText.Visible = true;
				_userLabel.Visible = true;
				_passLabel.Visible = true;
				_userText.Visible = true;
				_passText.Visible = true;
				_userLabel.Text = @"   " + Options.Lang[L.Lang_156] + @":";
				_passLabel.Text = @"   " + Options.Lang[L.Lang_157] + @":";
			}
		}

		/// <summary>
		/// After a double-click, the site manager opens with a server preselected. Index 1
		/// preselects the remote server of the active tab's second view, index 0 that of its first
		/// view, and any other index preselects nothing. Once the modal dialog closes, the form
		/// connects to the server chosen there, if there is one.
		/// </summary>
		private async void TabControl_PageDoubleClicked(object sender, DocumentPageEventArgs e)
		{
			var siteManager = new SiteManagerDialog();
			if (e.Index == 1)
			{
				siteManager.SelectServer(GetActiveMiddleView().GetSecondView().GetRemoteViewModel().Server);
			}
			else if (e.Index == 0)
			{
				siteManager.SelectServer(GetActiveMiddleView().GetFirstView().GetRemoteViewModel().Server);
			}
			siteManager.ShowModal(this);
			if (siteManager.ServerItemConnect != null)
			{
				await ConnectServer(siteManager.ServerItemConnect);
			}
		}

		/// <summary>
		/// Closes the removed page's MiddleView. When a single page remains, it is made
		/// non-closable, which keeps the rule that NewTab also enforces.
		/// </summary>
		private void TabControl_PageClosed(object sender, DocumentPageEventArgs e)
		{
			var middle = (MiddleView)e.Page.Content;
			middle.Close();
			if (tabControl.Pages.Count == 1)
			{
				tabControl.Pages[0].Closable = false;
			}
		}

		/// <summary>
		/// Restores the saved size, and the saved location only if the window's horizontal center
		/// would fall on screen. Example: X 1800 with width 1000 on a 1920-wide screen gives a
		/// center of 2300, so the window is centered instead. Saved splitter values of 0 are
		/// skipped. On Mac the tab/transfer split is always set to half the height, and the window
		/// is maximized last if it was maximized when closed.
		/// </summary>
		public void SetWindowSize()
		{
			Size = DesktopOptions.DesktopSettings.MainFormSize;
			if (Screen != null)
			{
				var middlePos = DesktopOptions.DesktopSettings.MainFormLocaltion.X + Size.Width / 2;
				if (middlePos > 0 && middlePos < Screen.Bounds.Width)
				{
					Location = DesktopOptions.DesktopSettings.MainFormLocaltion;
				}
				else
				{
					// Centers the window on the screen. Example: a 1000x700 window on a 1920x1080
					// screen goes to (460, 190).
					Location = new Point((int)(Screen.Bounds.Width - Width) / 2, (int)(Screen.Bounds.Height - Height) / 2);
				}
			}

			if (DesktopOptions.DesktopSettings.LogWindowHeight != 0)
			{
				_logSplitter.Position = DesktopOptions.DesktopSettings.LogWindowHeight;
			}

			if (Rush.DeviceOS == DeviceOS.Mac)
			{
				_fileTransferSplitter.Position = Size.Height / 2;
			}
			else
			{
				if (DesktopOptions.DesktopSettings.FileViewHeight != 0)
				{
					_fileTransferSplitter.Position = DesktopOptions.DesktopSettings.FileViewHeight;
				}
			}

			if (DesktopOptions.DesktopSettings.LocalFileViewWidth != 0)
			{
				// This is applied to the active tab only, which at start-up is the single tab
				// NewTab created.
				GetActiveMiddleView().splitter.Position = DesktopOptions.DesktopSettings.LocalFileViewWidth;
			}

			if (DesktopOptions.DesktopSettings.MainFormMaximized)
			{
				Maximize();
			}
		}

		/// <summary>
		/// Formats each entry on the UI thread. A non-empty LogType is padded with spaces until its
		/// measured width reaches 300 pixels, so messages after the tab start at about the same
		/// column. Entries other than Progress end with a newline, and get a leading one if the
		/// previous text did not end with one. Progress entries get neither, so consecutive
		/// progress text stays on one line. An empty LogType passes the message through unchanged.
		/// </summary>
		private void OnLog(object sender, LogEventArgs logEventArgs)
		{
			Eto.Forms.Application.Instance.AsyncInvoke(() =>
			{
				string logMsg;
				if (!string.IsNullOrEmpty(logEventArgs.LogType))
				{
					while (true)
					{
						SizeF size = _textArea.Font.MeasureString(logEventArgs.LogType);
						if (size.Width >= 300)
						{
							break;
						}

						logEventArgs.LogType = logEventArgs.LogType + " ";
					}

					logMsg = logEventArgs.LogType + "\t" + logEventArgs.LogMsg;
					if (logEventArgs.LogLevel != LogLevel.Progress)
					{
						if (!_lastLogMsg.EndsWith("\n"))
						{
							logMsg = "\n" + logMsg;
						}
						logMsg += "\n";
					}
				}
				else
				{
					logMsg = logEventArgs.LogMsg;
				}
				_lastLogMsg = logMsg;
				Color color;
				// Only Response, Status and Command have their own colors. Every other level,
				// Progress included, is drawn in ErrorColor.
				switch (logEventArgs.LogLevel)
				{
					case LogLevel.Response:
						color = DesktopOptions.DesktopSettings.ResponseColor;
						break;
					case LogLevel.Status:
						color = DesktopOptions.DesktopSettings.StatusColor;
						break;
					case LogLevel.Command:
						color = DesktopOptions.DesktopSettings.CommandColor;
						break;
					default:
						color = DesktopOptions.DesktopSettings.ErrorColor;
						break;
				}

				// Windows adds colored text straight to the buffer. Other systems clear the log
				// once it passes 30000 characters, append the text, and then color the range they
				// appended.
				if (Rush.DeviceOS == DeviceOS.Windows)
				{
					_textArea.Buffer.Add(logMsg, color);
				}
				else
				{
					if (_textArea.Text.Length > 30000)
					{
						_textArea.Buffer.Clear();
						_textArea.Append("\n", false);
					}

					// The range starts one character before the old end, clamped at 0. Example:
					// with 100 characters, start is 99; appending 20 more makes end 119, and
					// 99..119 is colored.
					int start = _textArea.Text.Length - 1;
					if (start < 0)
					{
						start = 0;
					}

					_textArea.Append(logMsg, true);
					int end = _textArea.Text.Length - 1;
					_textArea.Buffer.SetForeground(new Range<int>(start, end), color);
				}
			});
		}

		/// <summary>
		/// The dialog is modal, so ServerItemConnect is read only after it has closed. Null means
		/// no server was chosen.
		/// </summary>
		private async void OnSiteManagerClick(object sender, EventArgs args)
		{
			var siteManager = new SiteManagerDialog();
			siteManager.ShowModal(this);
			if (siteManager.ServerItemConnect != null)
			{
				await ConnectServer(siteManager.ServerItemConnect);
			}
		}

		private void OnNewTabClick(object sender, EventArgs e)
		{
			NewTab();
		}

		/// <summary>
		/// The last page is never closed, which keeps a page available for GetActiveMiddleView.
		/// </summary>
		private void OnCloseTab(object sender, EventArgs args)
		{
			if (tabControl.Pages.Count <= 1)
			{
				return;
			}

			CloseTab(tabControl.SelectedIndex);
		}

		private void OnSettingClick(object sender, EventArgs args)
		{
			var optionForm = new OptionsDialog();
			optionForm.ShowModal(this);
		}

		/// <summary>
		/// Reapplies settings changed elsewhere. The language is reloaded first so that
		/// ResetLanguage and GenerateMenu read the new strings. Then the font and proxy list are
		/// reapplied, and both file views in every tab are updated.
		/// </summary>
		public void UpdateOption()
		{
			Options.LoadLang(Options.Setting.Lang);
			ResetLanguage();
			GenerateMenu();
			SetTextAreaFont();
			SetQuickProxy();

			foreach (DocumentPage dp in tabControl.Pages)
			{
				var middle = (MiddleView)dp.Content;
				middle.UpdateBothView();
			}
		}

		/// <summary>
		/// Refreshes both views of the active tab only. Other tabs are left as they are.
		/// </summary>
		private void OnRefreshClick(object sender, EventArgs args)
		{
			GetActiveMiddleView().GetFirstView().GetViewModel().Refresh();
			GetActiveMiddleView().GetSecondView().GetViewModel().Refresh();
		}

		/// <summary>
		/// Toggles the log pane and its two check controls together. When shown, the log takes a
		/// quarter of the height, e.g. 200 in an 800-pixel window. OnSizeChanged then runs, and if
		/// no log height is saved it replaces that with a fifth, 160 in the example.
		/// </summary>
		private void OnLogViewClick(object sender, EventArgs args)
		{
			_textArea.Visible = !_textArea.Visible;
			_logViewCommand.Checked = _textArea.Visible;
			_logButton.Checked = _textArea.Visible;

			if (_textArea.Visible)
			{
				_logSplitter.Position = Height / 4;
			}
			OnSizeChanged(new EventArgs());
			Height += 1;
			Height -= 1;
		}

		/// <summary>
		/// Same pattern for the transfer view. When shown, it splits the space below the log in
		/// half. Example: height 900 with the log at 200 puts _fileTransferSplitter at 350.
		/// </summary>
		private void OnTransferViewClick(object sender, EventArgs args)
		{
			_bottomView.Visible = !_bottomView.Visible;
			_transferViewCommand.Checked = _bottomView.Visible;
			_transferButton.Checked = _bottomView.Visible;

			if (_bottomView.Visible)
			{
				_fileTransferSplitter.Position = (Height - _logSplitter.Position) / 2;
			}
			// As with the log, when no FileViewHeight is saved, OnSizeChanged replaces the
			// position set above with half of the window height.
			OnSizeChanged(new EventArgs());
			Height += 1;
			Height -= 1;
		}

		/// <summary>
		/// Each click opens a new, separate terminal window. It is not the shared command-line
		/// window that ProcessArgs uses.
		/// </summary>
		private void OnTerminalClick(object sender, EventArgs args)
		{
			var terminalForm = new TerminalForm();
			terminalForm.Show();
		}

		/// <summary>
		/// Opens the help page through the platform's default handler for web addresses.
		/// </summary>
		private void OnDocumentClick(object sender, EventArgs args)
		{
			Eto.Forms.Application.Instance.Open("https://www.vendor.example/help/ftprush/");
		}


		#endregion

		#region Public methods
		/// <summary>
		/// Null does nothing. If the active tab already has both views connected, NewTab adds and
		/// selects a fresh tab. The 10 ms delay yields before the login. GetActiveMiddleView is
		/// called again after it, so the login goes to the new tab when one was created.
		/// </summary>
		public async Task ConnectServer(Server serverItem)
		{
			if (serverItem != null)
			{
				var middleView = GetActiveMiddleView();
				if (middleView.BothViewConnected())
				{
					NewTab();
				}
				await Task.Delay(10);
				await GetActiveMiddleView().Login(serverItem);
			}
		}

		/// <summary>
		/// Requires a selected page. The constructor's NewTab creates one, and CloseTab and
		/// OnCloseTab never remove the last page.
		/// </summary>
		public MiddleView GetActiveMiddleView()
		{
			return (MiddleView)tabControl.Pages[tabControl.SelectedIndex].Content;
		}

		public FileView GetActiveView()
		{
			return GetActiveMiddleView().GetActiveView();
		}

		/// <summary>
		/// Relabels every control from the current language strings. The process button's tooltip
		/// is picked by IsActive. Rebuilding the protocol list and restoring SelectedKey runs
		/// SelectProtocol again, which resets the encryption choice and the default port. The proxy
		/// list, each tab's views and texts, and the transfer pane are refreshed too.
		/// </summary>
		public void ResetLanguage()
		{
			_protocolLable.Text = @"   " + Options.Lang[L.Lang_158] + @":";
			_enctyptLabel.Text = @"   " + Options.Lang[L.Lang_160] + @":";
			_proxyLabel.Text = @"   " + Options.Lang[L.Lang_103] + @":";
			_hostLabel.Text = @"   " + Options.Lang[L.Lang_154] + @":";
			_userLabel.Text = @"   " + Options.Lang[L.Lang_156] + @":";
			_passLabel.Text = @"   " + Options.Lang[L.Lang_157] + @":";
			_portLabel.Text = @"   " + Options.Lang[L.Lang_155] + @":";
			_siteButton.ToolTip = Options.Lang[L.Lang_147];
			_optionButton.ToolTip = Options.Lang[L.Lang_90];
			_refreshButton.ToolTip = Options.Lang[L.Lang_17];

			_terminalButton.ToolTip = Options.Lang[L.Lang_199];
			_connectButton.ToolTip = Options.Lang[L.Lang_193];
			_triangleButton.ToolTip = Options.Lang[L.Lang_45];
			_logButton.ToolTip = Options.Lang[L.Lang_20];
			_transferButton.ToolTip = Options.Lang[L.Lang_21];

			if (TransferManager.Instance().IsActive)
			{
				_processButton.ToolTip = Options.Lang[L.Lang_31];
			}
			else
			{
				_processButton.ToolTip = Options.Lang[L.Lang_30];
			}

			// Clearing the list leaves SelectedKey null, and SelectProtocol returns early in that
			// case until the key is restored.
			_comboBoxProtocol.Items.Clear();
			foreach (string protocol in ProtocolHelper.GetDescriptions())
			{
				_comboBoxProtocol.Items.Add(new ImageListItem
				{
					Text = protocol,
					Image = ImageManager.GetImage(ProtocolHelper.GetProtocolFromDescription(protocol)),
				});
			}
			_comboBoxProtocol.SelectedKey = ProtocolHelper.GetProtocolDescription(Options.Setting.LastQuickConnectProtocol);
			SetQuickProxy();

			foreach (DocumentPage dp in tabControl.Pages)
			{
				var middle = (MiddleView)dp.Content;
				middle.GetFirstView().SetLanguage();
				middle.GetSecondView().SetLanguage();
				SetTabTextIcon(middle);
			}

			_bottomView.SetLanguage();
		}

		/// <summary>
		/// Passes the reset on to the transfer pane, which holds the queue view.
		/// </summary>
		public void ResetQueueState()
		{
			_bottomView.ResetQueueState();
		}

		// Reset the contents of the file list
		public async Task ResetFileList(string dir, Server serverItem)
		{
			// Checks all four view models of every tab: local and remote for each side. Any model
			// on the same server whose current directory equals dir is listed again. Each listing
			// is awaited before the next starts.
			foreach (DocumentPage dp in tabControl.Pages)
			{
				var viewList = new List<FileViewModel>();
				var middleView = (MiddleView)dp.Content;
				viewList.Add(middleView.GetFirstView().GetLocalViewModel());
				viewList.Add(middleView.GetFirstView().GetRemoteViewModel());
				viewList.Add(middleView.GetSecondView().GetLocalViewModel());
				viewList.Add(middleView.GetSecondView().GetRemoteViewModel());

				foreach (FileViewModel view in viewList)
				{
					if (serverItem.IsSameServer(view.Server))
					{
						if (dir == view.CurrentDir)
						{
							await view.ListDir();
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same matching as ResetFileList, server and current directory across all four
		/// view models of every tab, but calls Refresh instead of ListDir.
		/// </summary>
		public async Task RefreshFileList(string dir, Server serverItem)
		{
			foreach (DocumentPage dp in tabControl.Pages)
			{
				var viewList = new List<FileViewModel>();
				var middleView = (MiddleView)dp.Content;
				viewList.Add(middleView.GetFirstView().GetLocalViewModel());
				viewList.Add(middleView.GetFirstView().GetRemoteViewModel());
				viewList.Add(middleView.GetSecondView().GetLocalViewModel());
				viewList.Add(middleView.GetSecondView().GetRemoteViewModel());

				foreach (FileViewModel view in viewList)
				{
					if (serverItem.IsSameServer(view.Server))
					{
						if (dir == view.CurrentDir)
						{
							await view.Refresh();
						}
					}
				}
			}
		}

		/// <summary>
		/// Subscribes to the new MiddleView's connect, mode and directory events so the tab follows
		/// its state. The page starts with not-connected placeholders. With more than one page, all
		/// pages become closable; a single page is not closable. The new page is selected, and
		/// SetTabTextIcon then replaces the placeholders with the real state.
		/// </summary>
		public void NewTab()
		{
			var middleview = new MiddleView();
			middleview.ConnectEvent += OnConnectEvent;
			middleview.SwitchModeEvent += OnSwitchModeEvent;
			middleview.DirChangedEvent += OnDirChangedEvent;
			tabControl.Pages.Add(new DocumentPage
			{
				Text = Options.Lang[L.Lang_270],
				Text2 = Options.Lang[L.Lang_270],
				Content = middleview,
				Image = Bitmap.FromResource("FTPRushDesktop.Images.not_connect.png"),
				Image2 = Bitmap.FromResource("FTPRushDesktop.Images.not_connect.png"),
				ImageCenter = Bitmap.FromResource("FTPRushDesktop.Images.transfer_unable.png")
			});

			if (tabControl.Pages.Count > 1)
			{
				foreach (DocumentPage dp in tabControl.Pages)
				{
					dp.Closable = true;
				}
			}
			else if (tabControl.Pages.Count == 1)
			{
				tabControl.Pages[0].Closable = false;
			}

			tabControl.SelectedIndex = tabControl.Pages.Count - 1;
			SetTabTextIcon(middleview);
		}

		/// <summary>
		/// Closes the remote view model of the active file view, even when that view is in local
		/// mode.
		/// </summary>
		void Disconnect()
		{
			GetActiveView().GetRemoteViewModel().Close();
		}

		/// <summary>
		/// Cancels whatever the active view's current view model is doing.
		/// </summary>
		void Cancel()
		{
			GetActiveView().GetViewModel().CancelCurrentAction();
		}

		/// <summary>
		/// Builds a new popup of recent servers each time. The list is reversed, so the last name
		/// stored appears at the top. Names that the site manager no longer resolves, or that have
		/// no server, are skipped. An empty result shows no popup.
		/// </summary>
		void ReConnect()
		{
			_reconnectMenu = new ContextMenu();
			foreach (string name in Enumerable.Reverse(Options.Setting.LastConnectServerNameList))
			{
				SiteItem si = SiteManager.SiteSetting.GetSiteByFullName(name);
				if (si != null && si.Server != null)
				{
					var menuItem = new ButtonMenuItem
					{
						Text = si.Name, Image = ImageManager.GetImage_Small(si.Server)
					};
					menuItem.Click += async (s, e) =>
					{
						await ConnectServer(si.Server);
					};
					_reconnectMenu.Items.Add(menuItem);
				}
			}

			if (_reconnectMenu.Items.Count > 0)
			{
				_reconnectMenu.Show(this);
			}
		}

		/// <summary>
		/// Refuses an out-of-range index or the last remaining page, and logs an error with that
		/// index. Otherwise it asks the control to close the page, which raises PageClosed, and
		/// repaints.
		/// </summary>
		public void CloseTab(int index)
		{
			if (index < 0 || index >= tabControl.Pages.Count || tabControl.Pages.Count == 1)
			{
				Rush.Log(LogFrom.App, LogLevel.Error, string.Format("{0}: {1}", Options.Lang[L.Lang_276], index.ToString()));
				return;
			}
			tabControl.ClosePage(index);
			
			tabControl.Invalidate();
		}
		#endregion

		#region To generate menu

		/// <summary>
		/// Builds the whole menu bar and the log's context menu from scratch, so it can run again
		/// after a language change. Every run creates new items and points the fields at them.
		/// Items from an earlier run stay attached only to a menu that is no longer shown. The
		/// TransferManager handler is the exception: it is swapped explicitly below.
		/// </summary>
		private void GenerateMenu()
		{
			#region New Commands

			// New Commands

			_closeTabCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_3],
				Shortcut = Eto.Forms.Application.Instance.CommonModifier | Keys.W,
			};

			// The function keys bind directly with no modifier: F4 switch, F6 recent servers, F7
			// disconnect, F8 cancel.
			_switchCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_66],
				Shortcut = Keys.F4,
			};

			_reconnectCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_45],
				Shortcut = Keys.F6,
			};
			_disconnectCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_44],
				Shortcut = Keys.F7,
			};
			_cancelCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_43],
				Shortcut = Keys.F8,
			};

			_transferCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_28],
			};

			_queueCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_55],
			};

			// CommonModifier is Eto's platform modifier, Command on Mac and Control elsewhere, so
			// each shortcut follows the platform's convention.
			_menuProcess = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_30],
				Shortcut = Eto.Forms.Application.Instance.CommonModifier | Keys.P
			};

			// Space alone toggles the mark, so it acts whenever the menu's shortcuts are handled.
			_markUnmarkCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_23],
				Shortcut = Keys.Space,
			};

			_unMarkAllCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_24],
				Shortcut = Keys.Shift | Keys.U | Eto.Forms.Application.Instance.CommonModifier,
			};

			_selectMarkedCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_25],
				Shortcut = Keys.Shift | Keys.S | Eto.Forms.Application.Instance.CommonModifier,
			};
			_selectAllCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_26],
			};

			_openCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_57],
			};

			_createDirCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_56],
			};

			_renameCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_40],
			};

			_deleteCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_54],
			};

			_commandCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_58],
			};

			_deleteSelQueueCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_54],
			};

			_deleteAllQueueCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_54],
			};

			_resetSelQueueCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_54],
			};

			_resetAllQueueCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_54],
			};

			_importQueueCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_54],
			};

			_exportQueueCommand = new ButtonMenuItem()
			{
				Text = Options.Lang[L.Lang_54],
			};

			#endregion

			var newTabCommand = new Command()
			{
				MenuText = Options.Lang[L.Lang_2],
				Shortcut = Eto.Forms.Application.Instance.CommonModifier | Keys.N,
			};
			newTabCommand.Executed += OnNewTabClick;

			_closeTabCommand.Text = Options.Lang[L.Lang_3];
			_closeTabCommand.Click += OnCloseTab;
			
			// Every file command looks up the active view when it is clicked, not when the menu is
			// built, so switching tabs needs no rebuild.
			_switchCommand.Click += (s, e) => GetActiveView().Switch();

			_reconnectCommand.Text = Options.Lang[L.Lang_45];
			_reconnectCommand.Click += (s, e) =>
			{
				ReConnect();
			};
			// Validate runs before the menu shows. Menu_Command_Validate refreshes every command's
			// state there, and on Linux fills a submenu of recent servers.
			_reconnectCommand.Validate += Menu_Command_Validate;

			var importQueueCommand = new Command() { MenuText = Options.Lang[L.Lang_8] };
			importQueueCommand.Executed += (sender, e) => { _bottomView.GetQueuedFileView().ImportQueue(); };
			var importSitesCommand = new Command() { MenuText = Options.Lang[L.Lang_6], Shortcut = Eto.Forms.Application.Instance.CommonModifier | Keys.I };
			// Offers only JSON files and suggests "site.json". The import runs only if the dialog
			// returns Ok.
			importSitesCommand.Executed += (sender, e) =>
			{
				var fileDialog = new OpenFileDialog();
				fileDialog.Filters.Add(new FileFilter("JSON files", "json"));
				fileDialog.FileName = "site.json";
				if (fileDialog.ShowDialog(this) == DialogResult.Ok)
				{
					SiteManager.Import(fileDialog.FileName);
				}
			};

			_disconnectCommand.Text = Options.Lang[L.Lang_44];
			_disconnectCommand.Click += (s, e) => Disconnect();

			_cancelCommand.Text = Options.Lang[L.Lang_43];
			_cancelCommand.Click += (s, e) => Cancel();
			
			_transferCommand.Text = Options.Lang[L.Lang_28];
			// Transfer and queue make the same call and differ only in the second argument: false
			// here, true for _queueCommand.
			_transferCommand.Click += (s, e) => GetActiveView().TransferSelectedItem(null, false);

			_queueCommand.Text = Options.Lang[L.Lang_55];
			_queueCommand.Click += (s, e) => GetActiveView().TransferSelectedItem(null, true);

			_markUnmarkCommand.Text = Options.Lang[L.Lang_23];
			_markUnmarkCommand.Click += (s, e) => GetActiveView().MarkUnMark();

			_unMarkAllCommand.Text = Options.Lang[L.Lang_24];
			_unMarkAllCommand.Click += (s, e) => GetActiveView().UnMarkAll();

			_selectMarkedCommand.Text = Options.Lang[L.Lang_25];
			_selectMarkedCommand.Click += (s, e) => GetActiveView().SelectMarked();

			_selectAllCommand.Text = Options.Lang[L.Lang_26];
			_selectAllCommand.Click += (s, e) => GetActiveView().SelectAll();

			_openCommand.Text = Options.Lang[L.Lang_57];
			_openCommand.Click += (s, e) => GetActiveView().OpenSelected();

			_createDirCommand.Text = Options.Lang[L.Lang_56];
			_createDirCommand.Click += (s, e) => GetActiveView().CreateDir();

			_renameCommand.Text = Options.Lang[L.Lang_40];
			_renameCommand.Click += (s, e) => GetActiveView().StartEdit();

			_deleteCommand.Text = Options.Lang[L.Lang_54];
			_deleteCommand.Click += (s, e) => GetActiveView().DeleteSelected();

			_commandCommand.Text = Options.Lang[L.Lang_58];
			_commandCommand.Click += (s, e) => GetActiveView().EnterCommand();

			var exportQueueCommand = new Command() { MenuText = Options.Lang[L.Lang_9] };
			exportQueueCommand.Executed += (sender, e) => _bottomView.GetQueuedFileView().ExportQueue();

			var exportSitesCommand = new Command() { MenuText = Options.Lang[L.Lang_7], Shortcut = Eto.Forms.Application.Instance.CommonModifier | Keys.E };
			exportSitesCommand.Executed += (sender, e) =>
			{
				var fileDialog = new SaveFileDialog();
				fileDialog.Filters.Add(new FileFilter("JSON files", "json"));
				fileDialog.FileName = "site.json";
				if (fileDialog.ShowDialog(this) == DialogResult.Ok)
				{
					// The export writes SiteSettingExport, so the live site tree is copied into it
					// just before Export.
					SiteManager.SiteSettingExport.RootItem = SiteManager.SiteSetting.RootItem;
					SiteManager.Export(fileDialog.FileName);
				}
			};
			var exitCommand = new Command() { MenuText = Options.Lang[L.Lang_10], Shortcut = Eto.Forms.Application.Instance.CommonModifier | Keys.Q };
			exitCommand.Executed += (sender, e) => Eto.Forms.Application.Instance.Quit();
			var siteManagerCommand = new Command() { MenuText = Options.Lang[L.Lang_1], Shortcut = Eto.Forms.Application.Instance.CommonModifier | Keys.S };
			siteManagerCommand.Executed += OnSiteManagerClick;
			var helpCommand = new Command() { MenuText = Options.Lang[L.Lang_47], Shortcut = Keys.F1 };
			helpCommand.Executed += OnDocumentClick;
			var forumCommand = new Command() { MenuText = Options.Lang[L.Lang_48] };
			forumCommand.Executed += (s, e) => Eto.Forms.Application.Instance.Open("https://forum.vendor.example/viewforum.php?f=18");
			var homePageCommand = new Command() { MenuText = Options.Lang[L.Lang_49] };
			homePageCommand.Executed += (s, e) => Rush.OpenFile("https://www.vendor.example/contacts.htm");
			var aboutCommand = new Command() { MenuText = Options.Lang[L.Lang_50] };
			aboutCommand.Executed += (sender, e) =>
			{
				var aboutForm = new AboutDialog();
				aboutForm.ShowModal(this);
			};
			var optionCommand = new Command() { MenuText = Options.Lang[L.Lang_11], Shortcut = Eto.Forms.Application.Instance.CommonModifier | Keys.O };
			optionCommand.Executed += OnSettingClick;

			var terminalCommand = new Command() { MenuText = Options.Lang[L.Lang_18], Shortcut = Keys.F9 };
			terminalCommand.Executed += OnTerminalClick;

			// Same toggle as the toolbar's process button. Its text and enabled state are set by
			// SetProcessMenu whenever IsActive or HasQueueItem changes.
			_menuProcess.Click += (sender, e) =>
			{
				if (TransferManager.Instance().GetActiveTransfer() > 0)
				{
					TransferManager.Instance().StopProcess();
				}
				else
				{
					TransferManager.Instance().StartProcess();
				}
			};

			var preserveTimestampsCommand = new CheckCommand() { MenuText = Options.Lang[L.Lang_35] };
			// Two-way binding keeps the check mark in step with the setting.
			preserveTimestampsCommand.Bind(c => c.Checked, Options.Setting, t => t.PreserveTimeStamps, DualBindingMode.TwoWay);

			var refreshCommand = new Command() { MenuText = Options.Lang[L.Lang_17], Shortcut = Keys.F5 };
			refreshCommand.Executed += OnRefreshClick;

			// Uses _toolbar.Visible as the current state, and writes ShowToolbar at once. The log
			// and transfer panes, by contrast, are saved only in OnClosed.
			var toolbarViewCommand = new CheckCommand() { MenuText = Options.Lang[L.Lang_19], Checked = DesktopOptions.DesktopSettings.ShowToolbar };
			toolbarViewCommand.Executed += (sender, e) =>
			{
				if (_toolbar.Visible)
				{
					toolbarViewCommand.Checked = false;
					DesktopOptions.DesktopSettings.ShowToolbar = false;
					_toolbar.Visible = false;

				}
				else
				{
					toolbarViewCommand.Checked = true;
					DesktopOptions.DesktopSettings.ShowToolbar = true;
					_toolbar.Visible = true;
				}
			};

			// The check state is read from the panes themselves, which is why GenerateContent must
			// run before GenerateMenu.
			_logViewCommand = new CheckCommand() { MenuText = Options.Lang[L.Lang_20], Checked = _textArea.Visible };
			_logViewCommand.Executed += OnLogViewClick;

			_transferViewCommand = new CheckCommand() { MenuText = Options.Lang[L.Lang_21], Checked = _bottomView.Visible };
			_transferViewCommand.Executed += OnTransferViewClick;

			var menu_server_local = new ButtonMenuItem() { Text = Options.Lang[L.Lang_32] };
			var menu_local_server = new ButtonMenuItem() { Text = Options.Lang[L.Lang_33]};
			var menu_server_server = new ButtonMenuItem() { Text = Options.Lang[L.Lang_34] };

			// Each of the three conflict menus is a radio group whose first item controls the
			// others. Each item starts checked if it matches the current TransferManager action. A
			// click sets the action, and the PropertyChanged handler below moves the check marks.
			var menu_server_local_setting = new RadioMenuItem
			{
				Text = Options.Lang[L.Lang_36],
				Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Setting

			};
			var menu_server_local_ask = new RadioMenuItem(menu_server_local_setting)
			{
				Text = Options.Lang[L.Lang_37],
				Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Ask
			};
			var menu_server_local_overwrite = new RadioMenuItem(menu_server_local_setting)
			{
				Text = Options.Lang[L.Lang_38],
				Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Overwrite
			};

			var menu_server_local_resume = new RadioMenuItem(menu_server_local_setting)
			{
				Text = Options.Lang[L.Lang_39],
				Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Resume
			};

			var menu_server_local_rename = new RadioMenuItem(menu_server_local_setting)
			{
				Text = Options.Lang[L.Lang_40],
				Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Rename
			};
			var menu_server_local_skip = new RadioMenuItem(menu_server_local_setting)
			{
				Text = Options.Lang[L.Lang_41],
				Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Skip
			};

			var menu_local_server_setting = new RadioMenuItem()
			{
				Text = Options.Lang[L.Lang_36],
				Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Setting

			};
			var menu_local_server_ask = new RadioMenuItem(menu_local_server_setting)
			{
				Text = Options.Lang[L.Lang_37],
				Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Ask
			};
			var menu_local_server_overwrite = new RadioMenuItem(menu_local_server_setting)
			{
				Text = Options.Lang[L.Lang_38],
				Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Overwrite
			};

			var menu_local_server_resume = new RadioMenuItem(menu_local_server_setting)
			{
				Text = Options.Lang[L.Lang_39],
				Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Resume
			};

			var menu_local_server_rename = new RadioMenuItem(menu_local_server_setting)
			{
				Text = Options.Lang[L.Lang_40],
				Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Rename
			};
			var menu_local_server_skip = new RadioMenuItem(menu_local_server_setting)
			{
				Text = Options.Lang[L.Lang_41],
				Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Skip
			};

			var menu_server_server_setting = new RadioMenuItem()
			{
				Text = Options.Lang[L.Lang_36],
				Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Setting

			};
			var menu_server_server_ask = new RadioMenuItem(menu_server_server_setting)
			{
				Text = Options.Lang[L.Lang_37],
				Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Ask
			};
			var menu_server_server_overwrite = new RadioMenuItem(menu_server_server_setting)
			{
				Text = Options.Lang[L.Lang_38],
				Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Overwrite
			};

			var menu_server_server_resume = new RadioMenuItem(menu_server_server_setting)
			{
				Text = Options.Lang[L.Lang_39],
				Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Resume
			};

			var menu_server_server_rename = new RadioMenuItem(menu_server_server_setting)
			{
				Text = Options.Lang[L.Lang_40],
				Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Rename
			};
			var menu_server_server_skip = new RadioMenuItem(menu_server_server_setting)
			{
				Text = Options.Lang[L.Lang_41],
				Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Skip
			};

			// One handler covers all three conflict menus and the process controls. IsActive and
			// HasQueueItem both feed the start/stop item and button. The handler of an earlier menu
			// is removed first, so a rebuilt menu no longer keeps the old one referenced.
			TransferManager.Instance().PropertyChanged -= _transferMenuHandler;
			_transferMenuHandler = (sender, e) =>
			{
				if (e.PropertyName == nameof(TransferManager.ServerToLocalAction))
				{
					menu_server_local_setting.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Setting;
					menu_server_local_ask.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Ask;
					menu_server_local_overwrite.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Overwrite;
					menu_server_local_resume.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Resume;
					menu_server_local_rename.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Rename;
					menu_server_local_skip.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.Skip;
				}
				if (e.PropertyName == nameof(TransferManager.LocalToServerAction))
				{
					menu_local_server_setting.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Setting;
					menu_local_server_ask.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Ask;
					menu_local_server_overwrite.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Overwrite;
					menu_local_server_resume.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Resume;
					menu_local_server_rename.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Rename;
					menu_local_server_skip.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.Skip;
				}
				if (e.PropertyName == nameof(TransferManager.ServerToServerAction))
				{
					menu_server_server_setting.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Setting;
					menu_server_server_ask.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Ask;
					menu_server_server_overwrite.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Overwrite;
					menu_server_server_resume.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Resume;
					menu_server_server_rename.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Rename;
					menu_server_server_skip.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.Skip;
				}
				if (e.PropertyName == nameof(TransferManager.IsActive) || e.PropertyName == nameof(TransferManager.HasQueueItem))
				{
					SetProcessMenu();
					SetProcessButton();
				}
			};
			TransferManager.Instance().PropertyChanged += _transferMenuHandler;
			menu_server_local_setting.Click += (sender, e) => TransferManager.Instance().ServerToLocalAction = TargetExist.Setting;
			menu_server_local_ask.Click += (sender, e) => TransferManager.Instance().ServerToLocalAction = TargetExist.Ask;
			menu_server_local_overwrite.Click += (sender, e) => TransferManager.Instance().ServerToLocalAction = TargetExist.Overwrite;
			menu_server_local_resume.Click += (sender, e) => TransferManager.Instance().ServerToLocalAction = TargetExist.Resume;
			menu_server_local_rename.Click += (sender, e) => TransferManager.Instance().ServerToLocalAction = TargetExist.Rename;
			menu_server_local_skip.Click += (sender, e) => TransferManager.Instance().ServerToLocalAction = TargetExist.Skip;

			menu_local_server_setting.Click += (sender, e) => TransferManager.Instance().LocalToServerAction = TargetExist.Setting;
			menu_local_server_ask.Click += (sender, e) => TransferManager.Instance().LocalToServerAction = TargetExist.Ask;
			menu_local_server_overwrite.Click += (sender, e) => TransferManager.Instance().LocalToServerAction = TargetExist.Overwrite;
			menu_local_server_resume.Click += (sender, e) => TransferManager.Instance().LocalToServerAction = TargetExist.Resume;
			menu_local_server_rename.Click += (sender, e) => TransferManager.Instance().LocalToServerAction = TargetExist.Rename;
			menu_local_server_skip.Click += (sender, e) => TransferManager.Instance().LocalToServerAction = TargetExist.Skip;

			menu_server_server_setting.Click += (sender, e) => TransferManager.Instance().ServerToServerAction = TargetExist.Setting;
			menu_server_server_ask.Click += (sender, e) => TransferManager.Instance().ServerToServerAction = TargetExist.Ask;
			menu_server_server_overwrite.Click += (sender, e) => TransferManager.Instance().ServerToServerAction = TargetExist.Overwrite;
			menu_server_server_resume.Click += (sender, e) => TransferManager.Instance().ServerToServerAction = TargetExist.Resume;
			menu_server_server_rename.Click += (sender, e) => TransferManager.Instance().ServerToServerAction = TargetExist.Rename;
			menu_server_server_skip.Click += (sender, e) => TransferManager.Instance().ServerToServerAction = TargetExist.Skip;

			menu_server_local.Items.Add(menu_server_local_setting);
			menu_server_local.Items.Add(menu_server_local_ask);
			menu_server_local.Items.Add(menu_server_local_overwrite);
			menu_server_local.Items.Add(menu_server_local_resume);
			menu_server_local.Items.Add(menu_server_local_rename);
			menu_server_local.Items.Add(menu_server_local_skip);
			menu_local_server.Items.Add(menu_local_server_setting);
			menu_local_server.Items.Add(menu_local_server_ask);
			menu_local_server.Items.Add(menu_local_server_overwrite);
			menu_local_server.Items.Add(menu_local_server_resume);
			menu_local_server.Items.Add(menu_local_server_rename);
			menu_local_server.Items.Add(menu_local_server_skip);
			menu_server_server.Items.Add(menu_server_server_setting);
			menu_server_server.Items.Add(menu_server_server_ask);
			menu_server_server.Items.Add(menu_server_server_overwrite);
			menu_server_server.Items.Add(menu_server_server_resume);
			menu_server_server.Items.Add(menu_server_server_rename);
			menu_server_server.Items.Add(menu_server_server_skip);
			var menu_options = new ButtonMenuItem() { Text = Options.Lang[L.Lang_12] };

			// The first language item becomes the controller for all the others, so they form one
			// radio group. Picking a language reloads the strings, relabels the form and rebuilds
			// this menu, which replaces the menu that holds the clicked item.
			RadioCommand langRadioCommand = null;
			foreach (var strLang in Options.LangList)
			{
				var radioLang = new RadioCommand()
				{
					MenuText = strLang,
					Controller = langRadioCommand
				};
				if (langRadioCommand == null)
				{
					langRadioCommand = radioLang;
				}
				if (strLang == Options.Setting.Lang)
				{
					radioLang.Checked = true;
				}

				radioLang.Executed += (sender, e) => 
				{
					Options.LoadLang(strLang);
					ResetLanguage();
					GenerateMenu();
				};
				menu_options.Items.Add(radioLang);
			}

			var menu_options_desktop_options = new ButtonMenuItem() { Text = Options.Lang[L.Lang_13] };
			// Dark is the controller and light joins its group. Each sets DarkTheme and restyles
			// at once; the check is taken from the saved theme.
			var menu_desktop_dark_theme = new RadioCommand() { MenuText = Options.Lang[L.Lang_14], Controller = null };
			menu_desktop_dark_theme.Executed += (sender, e) =>
			{
				DesktopOptions.DesktopSettings.DarkTheme = true;
				SetStyle();
			};
			var menu_desktop_light_theme = new RadioCommand() { MenuText = Options.Lang[L.Lang_15], Controller = menu_desktop_dark_theme };
			menu_desktop_light_theme.Executed += (sender, e) =>
			{
				DesktopOptions.DesktopSettings.DarkTheme = false;
				SetStyle();
			};
			if (DesktopOptions.DesktopSettings.DarkTheme)
			{
				menu_desktop_dark_theme.Checked = true;
			}
			else
			{
				menu_desktop_light_theme.Checked = true;
			}

			menu_options_desktop_options.Items.Add(menu_desktop_dark_theme);
			menu_options_desktop_options.Items.Add(menu_desktop_light_theme);
			
			// System items are turned off, so the menu bar holds only the menus listed here.
			Menu = new MenuBar
			{
				IncludeSystemItems = MenuBarSystemItems.None,
				Items =
				{
					new ButtonMenuItem
					{
						Text = Options.Lang[L.Lang_0],
						Items =
						{
							siteManagerCommand,
							newTabCommand,
							_closeTabCommand,
							importSitesCommand,
							exportSitesCommand,
							exitCommand
						},
					},
					new ButtonMenuItem
					{
						Text = Options.Lang[L.Lang_11],
						Items =
						{
							optionCommand,
							menu_options,
							menu_options_desktop_options,
						},
					},
					new ButtonMenuItem
					{
						Text = Options.Lang[L.Lang_16],
						Items =
						{
							refreshCommand,
							terminalCommand,
							toolbarViewCommand,
							_logViewCommand,
							_transferViewCommand,
						},
					},
					new ButtonMenuItem
					{
						Text = Options.Lang[L.Lang_22],
						Items =
						{
							_markUnmarkCommand,
							_unMarkAllCommand,
							_selectMarkedCommand,
							_selectAllCommand,
							_openCommand,
							_createDirCommand,
							_renameCommand,
							_deleteCommand,
						}
					},
					new ButtonMenuItem()
					{
						Text = Options.Lang[L.Lang_27], 
						Items = {
							_switchCommand,
							_reconnectCommand,
							_disconnectCommand,
							_cancelCommand,
							_transferCommand,
							_queueCommand,
							_commandCommand,
						}
					},
					new ButtonMenuItem
					{
						Text = Options.Lang[L.Lang_29],
						Items =
						{
							_menuProcess,
							menu_server_local,
							menu_local_server,
							menu_server_server,
							preserveTimestampsCommand,
							importQueueCommand,
							exportQueueCommand
						},
					},
					new ButtonMenuItem
					{
						Text = Options.Lang[L.Lang_46],
						Items =
						{
							helpCommand,
							forumCommand,
							homePageCommand,
							aboutCommand
						}
					}
				}
			};

			// log TextArea ContextMenu	
			var contextMenu = new ContextMenu();
			// The log's context menu offers copy of the selection, clear, and a check item that
			// flips ShowDetailLog. The check mark is read from the setting each time the menu is
			// built.
			var contextMenuCopyItem = new ButtonMenuItem() { };
			contextMenuCopyItem.Click += async (sender, e) =>
			{
				Clipboard.Instance.Text = _textArea.SelectedText;
			};

			var contextMenuClearItem = new ButtonMenuItem() { };
			contextMenuClearItem.Click += async (sender, e) =>
			{
				// After clearing, a single newline is put back, the same state OnLog leaves when
				// it trims the log past 30000 characters.
				_textArea.Buffer.Clear();
				_textArea.Append("\n", false);
			};


			var contextMenuLogItem = new CheckMenuItem() { };
			contextMenuLogItem.Click += async (sender, e) =>
			{
				Options.Setting.ShowDetailLog = !Options.Setting.ShowDetailLog;
			};

			contextMenu.Items.Add(contextMenuCopyItem);
			contextMenu.Items.Add(contextMenuClearItem);
			contextMenu.Items.Add(contextMenuLogItem);
			contextMenuCopyItem.Text = Options.Lang[L.Lang_63];
			contextMenuClearItem.Text = Options.Lang[L.Lang_64];
			contextMenuLogItem.Text = Options.Lang[L.Lang_65];
			contextMenuLogItem.Checked = Options.Setting.ShowDetailLog;
			_textArea.ContextMenu = contextMenu;
		}
		#endregion

		#region Set action state

		/// <summary>
		/// Three states. While a transfer is active, the item shows the Lang_31 text and is
		/// enabled. When idle with queued items, it shows the Lang_30 text and is enabled. When
		/// idle with an empty queue, it shows the Lang_30 text and is disabled.
		/// </summary>
		private void SetProcessMenu()
		{
			if (TransferManager.Instance().IsActive)
			{
				_menuProcess.Text = Options.Lang[L.Lang_31];
				_menuProcess.Enabled = true;
			}
			else
			{
				if (TransferManager.Instance().HasQueueItem)
				{
					_menuProcess.Text = Options.Lang[L.Lang_30];
					_menuProcess.Enabled = true;
				}
				else
				{
					_menuProcess.Text = Options.Lang[L.Lang_30];
					_menuProcess.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Uses the same three states as SetProcessMenu, but sets the button image from the current
		/// theme, sized 24 on Mac and 32 elsewhere. In the disabled state the tooltip is not
		/// changed.
		/// </summary>
		private void SetProcessButton()
		{
			Size size;
			if (Rush.DeviceOS == DeviceOS.Mac)
			{
				size = new Size(24, 24);
			}
			else
			{
				size = new Size(32, 32);
			}

			// The button is enabled first, so only the idle-with-empty-queue branches need to
			// disable it.
			_processButton.Enabled = true;
			if (DesktopOptions.DesktopSettings.DarkTheme)
			{
				if (TransferManager.Instance().IsActive)
				{
					_processButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.pause.png").WithSize(size);
					_processButton.ToolTip = Options.Lang[L.Lang_31];
				}
				else
				{
					if (TransferManager.Instance().HasQueueItem)
					{
						_processButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.play.png").WithSize(size);
						_processButton.ToolTip = Options.Lang[L.Lang_30];
					}
					else
					{
						_processButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.play_disable.png").WithSize(size);
						_processButton.Enabled = false;
					}
				}
			}
			else
			{
				if (TransferManager.Instance().IsActive)
				{
					_processButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.pause.png").WithSize(size);
					_processButton.ToolTip = Options.Lang[L.Lang_31];
				}
				else
				{
					if (TransferManager.Instance().HasQueueItem)
					{
						_processButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.play.png").WithSize(size);
						_processButton.ToolTip = Options.Lang[L.Lang_30];
					}
					else
					{
						_processButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.play_disable.png").WithSize(size);
						_processButton.Enabled = false;
					}
				}
			}
		}

		#endregion

		#region Set skin file and style							

		/// <summary>
		/// Applies the theme: the tab control's gray flag, each tab's MiddleView, the toolbar
		/// images, the process button and the transfer pane. It runs at the end of GenerateContent
		/// and again from the theme radios.
		/// </summary>
		private void SetStyle()
		{
			tabControl.Gray = DesktopOptions.DesktopSettings.DarkTheme;
			foreach (DocumentPage dp in tabControl.Pages)
			{
				var middle = (MiddleView)dp.Content;
				middle.SetStyle();
			}

			Size size;
			if (Rush.DeviceOS == DeviceOS.Mac)
			{
				size = new Size(24, 24);
			}
			else
			{
				size = new Size(32, 32);
			}

			if (DesktopOptions.DesktopSettings.DarkTheme)
			{
				_siteButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.site.png").WithSize(size);
				_optionButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.setting.png").WithSize(size);
				_refreshButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.refresh_all.png").WithSize(size);
				_logButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.log.png").WithSize(size);
				_transferButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.transfer.png").WithSize(size);
				_terminalButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.terminal.png").WithSize(size);
				_connectButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.reconnect.png").WithSize(size);
				_triangleButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.triangle.png").WithSize(size);
			}
			else
			{
				_siteButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.site.png").WithSize(size);
				_optionButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.setting.png").WithSize(size);
				_refreshButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.refresh_all.png").WithSize(size);
				_logButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.log.png").WithSize(size);
				_transferButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.transfer.png").WithSize(size);
				_terminalButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.terminal.png").WithSize(size);
				_connectButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.reconnect.png").WithSize(size);
				_triangleButton.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.triangle.png").WithSize(size);
			}
			SetProcessButton();
			_bottomView.SetStyle();
		}
		#endregion

		/// <summary>
		/// Recomputes the menu's enabled states and texts from the active view. While that view is
		/// busy, switch, disconnect and reconnect are disabled and only cancel is enabled. When
		/// idle, disconnect needs a connected remote side, and reconnect needs a disconnected
		/// remote side outside local mode. The remaining items each follow one permission query on
		/// the view.
		/// </summary>
		public void SetCommandState()
		{
			// Matches OnCloseTab and CloseTab, which never close the last page.
			_closeTabCommand.Enabled = tabControl.Pages.Count > 1;

			if (GetActiveView().AllowMarkUnmark())
			{
				_markUnmarkCommand.Enabled = true;
			}
			else
			{
				_markUnmarkCommand.Enabled = false;
			}
			if (GetActiveView().AllowUnmarkAll())
			{
				_unMarkAllCommand.Enabled = true;
			}
			else
			{
				_unMarkAllCommand.Enabled = false;
			}
			if (GetActiveView().AllowSelectMarked())
			{
				_selectMarkedCommand.Enabled = true;
			}
			else
			{
				_selectMarkedCommand.Enabled = false;
			}

			// The switch item's text names the mode it will switch to, picked by whether the view
			// is currently in local mode.
			if (GetActiveView().IsLocalMode())
			{
				_switchCommand.Text = Options.Lang[L.Lang_67];
			}
			else
			{
				_switchCommand.Text = Options.Lang[L.Lang_66];
			}

			if (GetActiveView().GetViewModel().IsActioning)
			{
				_switchCommand.Enabled = false;
				_disconnectCommand.Enabled = false;
				_reconnectCommand.Enabled = false;
				_renameCommand.Enabled = false;
				_cancelCommand.Enabled = true;
			}
			else
			{
				_switchCommand.Enabled = true;
				_cancelCommand.Enabled = false;
				if (GetActiveView().GetRemoteViewModel().IsConnected)
				{
					_disconnectCommand.Enabled = true;
					_reconnectCommand.Enabled = false;
				}
				else
				{
					_disconnectCommand.Enabled = false;
					if (GetActiveView().IsLocalMode())
					{
						_reconnectCommand.Enabled = false;
					}
					else
					{
						_reconnectCommand.Enabled = true;
					}
				}
			}

			// Transfer and queue are enabled together, and each gets the image that matches its
			// state.
			if (GetActiveView().SelectedAllowTransfer())
			{
				_transferCommand.Enabled = true;
				_transferCommand.Image = ImageManager.Transfer;
				_queueCommand.Enabled = true;
				_queueCommand.Image = ImageManager.Queue;
			}
			else
			{
				_transferCommand.Enabled = false;
				_transferCommand.Image = ImageManager.Transfer_Disable;
				_queueCommand.Enabled = false;
				_queueCommand.Image = ImageManager.Queue_Disable;
			}

			if (GetActiveView().AllowEdit())
			{
				_renameCommand.Enabled = true;
				_deleteCommand.Enabled = true;
			}
			else
			{
				_renameCommand.Enabled = false;
				_deleteCommand.Enabled = false;
			}

			if (GetActiveView().AllowCreateDir())
			{
				_createDirCommand.Enabled = true;
			}
			else
			{
				_createDirCommand.Enabled = false;
			}

			if (GetActiveView().AllowOpen())
			{
				_openCommand.Enabled = true;
			}
			else
			{
				_openCommand.Enabled = false;
			}

			if (GetActiveView().AllowCommand())
			{
				_commandCommand.Enabled = true;
			}
			else
			{
				_commandCommand.Enabled = false;
			}
		}

		private void Menu_Queue_Validate(object sender, EventArgs e) {}

		/// <summary>
		/// Runs before the reconnect item is shown. On Linux, when reconnect is enabled, the item
		/// is filled with the recent servers, newest first, and cleared beforehand so repeated
		/// openings do not duplicate entries.
		/// </summary>
		private void Menu_Command_Validate(object sender, EventArgs e)
		{
			SetCommandState();
			if (Rush.DeviceOS == DeviceOS.Linux)
			{
				if (_reconnectCommand.Enabled)
				{
					_reconnectCommand.Items.Clear();
					foreach (string name in Enumerable.Reverse(Options.Setting.LastConnectServerNameList))
					{
						SiteItem si = SiteManager.SiteSetting.GetSiteByFullName(name);
						if (si != null && si.Server != null)
						{
							var menuItem = new ButtonMenuItem
							{
								Text = si.Name,
								Image = ImageManager.GetImage_Small(si.Server)
							};
							menuItem.Click += async (s1, e1) =>
							{
								await ConnectServer(si.Server);
							};
							_reconnectCommand.Items.Add(menuItem);
						}
					}
				}
			}
		}
		/// <summary>
		/// Start point for the uptime in the status bar. Being a static initializer, it is set once
		/// per process, however many forms are made.
		/// </summary>
		public static DateTime _startTime = DateTime.Now;
	}
}

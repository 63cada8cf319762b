/*
 * Drives the program's real forms on the headless Eto platform and, in a second class, starts the
 * built program as child processes. DesktopTests share one MainForm built by the first constructor
 * on its own UI thread; every read or change of a control goes through On, which invokes on that
 * thread, and waits go through Until, which polls there. Dialogs and context menus are answered by
 * hooks on Headless.WindowOpened and Headless.MenuShown, registered before the action that opens
 * them. Each test may start its own FtpServer, and Dispose disconnects, clears transfers and
 * asserts that no errors were reported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Eto.Headless;
using FTPRushCore;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushCore.Transfer;
using FTPRushDesktop;
using FTPRushDesktop.Settings.OptionDialog;
using FTPRushDesktop.Settings.SiteManagerDialog;
using Xunit;

namespace FTPRush.Tests
{
    /// <summary>
    /// The program's own forms on the headless platform: one application and one main window for
    /// the whole run, on a UI thread of their own; tests act through Invoke and the driver.
    /// </summary>
    public partial class DesktopTests : IDisposable
    {
        /// <summary>
        /// Static, so all tests share one main window; only the first constructor finds it null and
        /// builds it, and later ones return early.
        /// </summary>
        static MainForm _form;
        /// <summary>
        /// Stays null unless a test reads Server, so Dispose only stops a server that was started.
        /// </summary>
        FtpServer _server;

        /// <summary>An FTP server for this test; the panes log off before it stops.</summary>
        FtpServer Server => _server ?? (_server = new FtpServer());

        public DesktopTests()
        {
            // Runs for every test, before the early return, as does Headless.Reset.
            Rush.Initialize(new GUIHelper(), new MainWindowHelper());
            Headless.Reset();
            if (_form != null)
                return;
            // AsyncInvoke queues started.Set on the new application, so it fires only once app.Run
            // is pumping the UI queue with the form open; the constructor waits up to 60 seconds
            // for that.
            var started = new ManualResetEventSlim();
            new Thread(() =>
            {
                // The Application is made on this thread first, so this thread becomes the UI
                // thread for the form and every later Invoke; IsBackground keeps it from holding
                // the test process open.
                var app = new RushApplication(Program.Platform);
                _form = new MainForm(null);
                app.AsyncInvoke(started.Set);
                app.Run(_form);
            }) { IsBackground = true }.Start();
            Assert.True(started.Wait(TimeSpan.FromSeconds(60)), "main window did not open");
        }

        /// <summary>Leaves both panes disconnected and the transfer lists empty.</summary>
        public void Dispose()
        {
            // Stops and removes transfers and closes both remote connections on the UI thread; the
            // closes finish later, so the wait below must pass before the server is disposed.
            On(() =>
            {
                Tm.StopAndRemoveAll();
                Tm.RemoveAllFailedItem();
                Pane(true).GetRemoteViewModel().Close();
                Pane(false).GetRemoteViewModel().Close();
            });
            Until(() => !Pane(true).GetRemoteViewModel().IsConnected && !Pane(false).GetRemoteViewModel().IsConnected, "disconnected");
            _server?.Dispose();
            // Errors are copied before Reset and asserted after it, so a failing assertion still
            // leaves the driver reset for the next test.
            var errors = Headless.Errors.ToList();
            Headless.Reset();
            Assert.Empty(errors);
        }

        /// <summary>
        /// Invoke runs the action on the UI thread and returns only when it has finished, so code
        /// after it sees the result.
        /// </summary>
        static void On(Action action) => Application.Instance.Invoke(action);

        static T On<T>(Func<T> func) => Application.Instance.Invoke(func);

        /// <summary>Waits until the condition, checked on the UI thread, holds.</summary>
        static void Until(Func<bool> condition, string what)
        {
            // Polls every 50 ms for at most 30 seconds; the condition runs through On, so it reads
            // controls on the UI thread.
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!On(condition))
            {
                Assert.True(DateTime.UtcNow < end, "timed out: " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>A private field or property of the program's object: the tests' way to its controls.</summary>
        static T Field<T>(object o, string name)
        {
            // Each level of the hierarchy is searched in turn because reflection on a derived type
            // does not return private fields declared by a base type; a field wins over a property
            // of the same name, and a wrong T fails with an InvalidCastException.
            const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, any);
                if (f != null)
                    return (T)f.GetValue(o);
                var p = t.GetProperty(name, any);
                if (p != null)
                    return (T)p.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>Clicks the window's button that has this text or tooltip.</summary>
        static void Click(Container window, string text) =>
            window.Children.OfType<Eto.Forms.Button>().First(b => b.Text == text || b.ToolTip == text).PerformClick();

        /// <summary>Runs the driver on the next context menu shown.</summary>
        static void OnMenu(Action<ContextMenu> driver)
        {
            // Declared null first so the lambda can remove itself; it unsubscribes before calling
            // the driver, so it answers one menu only, even if the driver opens another.
            Action<ContextMenu> hook = null;
            hook = m =>
            {
                Headless.MenuShown -= hook;
                driver(m);
            };
            Headless.MenuShown += hook;
        }

        /// <summary>The first leaf menu item with this text.</summary>
        static MenuItem Item(IEnumerable<MenuItem> items, string text)
        {
            // Depth-first: an item matches only when its text fits and it has no sub-items, so a
            // submenu sharing a leaf's text is searched into rather than returned; with no match
            // the result is null and the caller's PerformClick throws.
            foreach (var item in items)
            {
                var sub = (item as ButtonMenuItem)?.Items;
                if (item.Text == text && (sub == null || sub.Count == 0))
                    return item;
                var found = sub == null ? null : Item(sub, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Clicks a menu bar item by its text.</summary>
        static void Menu(L text) => On(() => Item(_form.Menu.Items, Options.Lang[text]).PerformClick());

        /// <summary>Runs the driver on the next window of type T that opens.</summary>
        static void OnOpen<T>(Action<T> driver) where T : Window => OnOpen(typeof(T).Name, w => driver((T)w));

        /// <summary>
        /// Matches on the simple type name, so tests can name a window without referring to its
        /// type; windows of other types leave the hook in place. The platform calls it from the UI
        /// queue after the window is shown, and an exception from the driver goes to Loop.Report
        /// and closes a dialog instead of reaching the test.
        /// </summary>
        static void OnOpen(string typeName, Action<Window> driver)
        {
            Action<Window> hook = null;
            hook = w =>
            {
                if (w.GetType().Name != typeName)
                    return;
                Headless.WindowOpened -= hook;
                driver(w);
            };
            Headless.WindowOpened += hook;
        }

        static TransferManager Tm => TransferManager.Instance();

        /// <summary>
        /// Both panes belong to the middle view of the currently active tab.
        /// </summary>
        static FileView Pane(bool first) => first ? _form.GetActiveMiddleView().GetFirstView() : _form.GetActiveMiddleView().GetSecondView();

        static GridView Grid(FileView pane) => Field<GridView>(pane, "gridview");

        /// <summary>
        /// Looks at the view model's items, not the grid, so it turns true as soon as the listing
        /// is loaded.
        /// </summary>
        static bool Lists(FileView pane, string name) => pane.GetViewModel().Items.Any(i => i.Name == name);

        /// <summary>Shows a local folder in a pane and waits for its listing.</summary>
        static void Browse(bool first, string folder, string expected)
        {
            // Local mode is set before ChangeDir, and a slash is appended to the folder path.
            On(() => { Pane(first).SetLocalMode(true); Pane(first).GetViewModel().ChangeDir(folder + "/"); });
            Until(() => Lists(Pane(first), expected), "listing of " + folder);
        }

        /// <summary>
        /// Rows are taken to follow the order of the view model's Items; First throws if the name
        /// is not listed.
        /// </summary>
        static int Row(FileView pane, string name) => pane.GetViewModel().Items.IndexOf(pane.GetViewModel().Items.First(i => i.Name == name));

        /// <summary>Makes the pane active and selects one row.</summary>
        static void Select(FileView pane, string name) => On(() =>
        {
            // Tests click form commands right after Select and expect them to act on this pane,
            // hence SetCurrentActive before the row is chosen.
            pane.SetCurrentActive();
            Grid(pane).SelectedRow = Row(pane, name);
        });

        /// <summary>
        /// The click point assumes rows 20 pixels high: row 2 gives y = 2 * 20 + 5 = 45, five
        /// pixels into the third row.
        /// </summary>
        static void DoubleClick(FileView pane, string name) => On(() =>
            Headless.Raise(Grid(pane), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Primary, Keys.None, new PointF(5, Row(pane, name) * 20 + 5))));

        /// <summary>Logs the pane in to the server (the fixture's when none is given) and waits for its listing.</summary>
        void Connect(bool first, string expected, Server server = null)
        {
            // Defaults to the fixture's server, starting it if no earlier step did; the wait
            // requires the pane to be connected, idle and listing the expected name.
            server = server ?? Server.ToServer();
            On(() => { Pane(first).SetLocalMode(false); Pane(first).GetRemoteViewModel().Login(server); });
            Until(() => Pane(first).GetViewModel().IsConnected && !Pane(first).GetViewModel().IsActioning && Lists(Pane(first), expected), "remote listing");
        }

        /// <summary>A local folder in the first pane holding the named files, the server in the second.</summary>
        string UploadSetup(params string[] files)
        {
            // Each file holds its own name as text, and an empty there.txt on the server gives the
            // second pane a name to wait for; files needs at least one name, because files[0] is
            // the first pane's wait target.
            var folder = TestEnvironment.NewFolder();
            foreach (var f in files)
                File.WriteAllText(Path.Combine(folder, f), f);
            File.WriteAllText(Path.Combine(Server.Root, "there.txt"), "");
            Browse(true, folder, files[0]);
            Connect(false, "there.txt");
            return folder;
        }

        static void Queue(string file)
        {
            // Selects the row, clicks the queue command and waits until a queue item's SourceName
            // ends with the file name.
            Select(Pane(true), file);
            On(() => Field<ButtonMenuItem>(_form, "_queueCommand").PerformClick());
            Until(() => Tm.GetQueueItems().Any(i => i.SourceName.EndsWith(file)), "queued " + file);
        }

        [Fact]
        public void QuickConnectLogsInAndRefusesAnEmptyHost()
        {
            File.WriteAllText(Path.Combine(Server.Root, "hello.txt"), "hi");
            On(() =>
            {
                // An empty host must be refused with a message box, whose text the platform adds
                // to Headless.Messages.
                Field<TextBox>(_form, "_hostText").Text = "";
                Field<Eto.Forms.Button>(_form, "_connectButton").PerformClick();
            });
            Assert.Contains(Options.Lang[L.Lang_283], Headless.Messages);

            On(() =>
            {
                Field<TextBox>(_form, "_hostText").Text = "127.0.0.1";
                Field<TextBox>(_form, "_portText").Text = Server.Port.ToString();
                Field<TextBox>(_form, "_userText").Text = FtpServer.User;
                Field<PasswordBox>(_form, "_passText").Text = FtpServer.Password;
                Field<Eto.Forms.Button>(_form, "_connectButton").PerformClick();
            });
            Until(() => _form.GetActiveView().GetRemoteViewModel().Items.Any(i => i.Name == "hello.txt"), "remote listing");
            // Removes the entry at index 0 of the quick-connect list, where the test expects the
            // login to have put it, so later tests do not see it.
            SiteManager.SiteSetting.QuickConnectItem.Children.RemoveAt(0);
        }

        [Fact]
        public void BothPanesBrowse()
        {
            var folder = TestEnvironment.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            Directory.CreateDirectory(Path.Combine(folder, "sub", "empty"));
            File.WriteAllText(Path.Combine(folder, "sub", "inner.txt"), "");
            On(() =>
            {
                Pane(true).SetLocalMode(true);
                var pathBox = Field<ComboBox>(Pane(true), "comboBox");
                pathBox.Text = folder;
                // Typing a path takes effect only with the Enter key-up raised on the path box.
                Headless.Raise(pathBox, "OnKeyUp", new KeyEventArgs(Keys.Enter, KeyEventType.KeyUp));
            });
            Until(() => Lists(Pane(true), "sub"), "typed path");
            DoubleClick(Pane(true), "sub");
            Until(() => Lists(Pane(true), "inner.txt"), "folder opened");
            Select(Pane(true), "inner.txt");
            // SelectedRow is set again, so the Enter below acts on empty rather than inner.txt.
            Select(Pane(true), "empty");
            On(() => Headless.Raise(Grid(Pane(true)), "OnKeyDown", new KeyEventArgs(Keys.Enter, KeyEventType.KeyDown)));
            // empty has no entries to wait for, so the wait is for inner.txt to disappear and the
            // pane to stop working.
            Until(() => !Lists(Pane(true), "inner.txt") && !Pane(true).GetViewModel().IsActioning, "empty folder opened");
            On(() => Pane(true).UpDir());
            Until(() => Lists(Pane(true), "inner.txt"), "back up");
            On(() => Pane(true).UpDir());
            Until(() => Lists(Pane(true), "sub"), "parent folder");

            Directory.CreateDirectory(Path.Combine(Server.Root, "dir"));
            File.WriteAllText(Path.Combine(Server.Root, "dir", "remote.txt"), "");
            Connect(false, "dir");
            DoubleClick(Pane(false), "dir");
            Until(() => Lists(Pane(false), "remote.txt"), "remote folder opened");
            // The first pane must still list its local folder after the second pane browsed
            // remotely.
            Assert.True(On(() => Lists(Pane(true), "sub")));
        }

        [Fact]
        public void CreateRenameAndDeleteInAPane()
        {
            var folder = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(folder, "old.txt"), "");
            Browse(true, folder, "old.txt");

            // Registered before the click that opens the dialog, because the driver is called from
            // the UI queue once the window shows.
            OnOpen<CreateDirDialog>(d =>
            {
                d.Children.OfType<TextBox>().First().Text = "made";
                Click(d, Options.Lang[L.Ok]);
            });
            On(() => Field<ButtonMenuItem>(_form, "_createDirCommand").PerformClick());
            Until(() => Lists(Pane(true), "made"), "folder created");

            Select(Pane(true), "old.txt");
            // The rename command, the new Name on the selected item and CommitEdit run in one
            // Invoke, acting as an edit typed into the grid.
            On(() =>
            {
                Field<ButtonMenuItem>(_form, "_renameCommand").PerformClick();
                ((RushFileInfo)Grid(Pane(true)).SelectedItem).Name = "new.txt";
                Grid(Pane(true)).CommitEdit();
            });
            Until(() => File.Exists(Path.Combine(folder, "new.txt")) && !File.Exists(Path.Combine(folder, "old.txt")), "renamed");

            // Select looks the name up in the listing, so the refreshed listing must hold new.txt
            // first.
            Until(() => Lists(Pane(true), "new.txt"), "listing after rename");
            Select(Pane(true), "new.txt");
            On(() => Field<ButtonMenuItem>(_form, "_deleteCommand").PerformClick());
            Until(() => !File.Exists(Path.Combine(folder, "new.txt")), "deleted");
            // No answer was queued, so the confirmation box returned its default button, and the
            // delete still went ahead.
            Assert.Contains(Options.Lang[L.DeleteConfirm], Headless.Messages);
        }

        [Fact]
        public void TabsOpenAndClose()
        {
            Menu(L.Lang_2);
            var tabMenu = On(() => _form.tabControl.ContextMenu);
            On(() => Item(tabMenu.Items, Options.Lang[L.Lang_2]).PerformClick());
            On(() => Headless.Raise(_form.tabControl, "OnAddPageClicked", EventArgs.Empty));
            // Starting from one page, three additions (menu bar, tab context menu and the add-page
            // event) give four pages, with the newest, index 3, selected.
            Assert.Equal(4, On(() => _form.tabControl.Pages.Count));
            Assert.Equal(3, On(() => _form.tabControl.SelectedIndex));
            On(() => _form.tabControl.SelectedIndex = 1);
            // With page 1 selected, the item whose text is Options.Lang[L.Lang_4] leaves one page
            // of the four.
            On(() => Item(tabMenu.Items, Options.Lang[L.Lang_4]).PerformClick());
            Assert.Equal(1, On(() => _form.tabControl.Pages.Count));
            var close = On(() => Field<ButtonMenuItem>(_form, "_closeTabCommand"));
            // The close command leaves the last page in place, so the count stays 1.
            On(() => close.PerformClick());
            Assert.Equal(1, On(() => _form.tabControl.Pages.Count));

            // a double-click on the second half of the tab opens the site manager on that pane's site
            var site = new SiteItem { Name = "tab", Server = Server.ToServer() };
            // Added to the live site tree so the site manager can find it; the finally removes it
            // again.
            SiteManager.SiteSetting.SitesItem.Children.Add(site);
            try
            {
                File.WriteAllText(Path.Combine(Server.Root, "tab.txt"), "");
                Connect(false, "tab.txt", site.Server);
                object shown = null;
                OnOpen<SiteManagerDialog>(d =>
                {
                    // Reads the SiteItem behind the selected tree row, then Close raises Closing
                    // and Closed so the dialog does not stay open for later tests.
                    shown = Field<object>(Field<TreeGridView>(d, "leftview").SelectedItem, "SiteItem");
                    d.Close();
                });
                On(() => Headless.Raise(_form.tabControl, "OnPageDoubleClicked", new FTPRushDesktop.DocumentPageEventArgs(_form.tabControl.SelectedPage, 1)));
                // Same reference: the dialog selected the very SiteItem added above, not a copy
                // with equal values.
                Assert.Same(site, shown);
            }
            finally
            {
                SiteManager.SiteSetting.SitesItem.Children.Remove(site);
            }
        }

        /// <summary>A cell as a platform formats it before drawing.</summary>
        class FormattedCell : GridCellFormatEventArgs
        {
            public FormattedCell(GridColumn column, object item, int row) : base(column, item, row) { }
            /// <summary>
            /// Plain auto-properties for the overridden members let the test read back the Font the
            /// program's formatting handler sets.
            /// </summary>
            public override Font Font { get; set; }
            public override Color BackgroundColor { get; set; }
            public override Color ForegroundColor { get; set; }
        }

        [Fact]
        public void MarkedRowIsDrawnBold()
        {
            var folder = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(folder, "marked.txt"), "");
            Browse(true, folder, "marked.txt");
            Select(Pane(true), "marked.txt");
            On(() => Field<ButtonMenuItem>(_form, "_markUnmarkCommand").PerformClick());
            var cell = On(() =>
            {
                var row = Row(Pane(true), "marked.txt");
                var formatted = new FormattedCell(Grid(Pane(true)).Columns[0], Pane(true).GetViewModel().Items[row], row);
                // Raising OnCellFormatting directly runs the program's handler for column 0 of
                // that row, as a platform would before drawing.
                Headless.Raise(Grid(Pane(true)), "OnCellFormatting", formatted);
                return formatted;
            });
            // Unmarks before the assertion, so a failing assertion does not leave the row marked.
            On(() => Field<ButtonMenuItem>(_form, "_unMarkAllCommand").PerformClick());
            Assert.True(cell.Font.Bold);
        }

        [Fact]
        public void LogWindowShowsLogLines()
        {
            // Logged from the test thread; the log window shows it later, hence the wait.
            Rush.Log(LogFrom.Other, LogLevel.Status, "a line for the log window");
            Until(() => Field<RichTextArea>(_form, "_textArea").Text.Contains("a line for the log window"), "log line shown");
        }

        [Fact]
        public void BookmarkAddedAndFollowed()
        {
            var folder = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(folder, "marked.txt"), "");
            Browse(true, folder, "marked.txt");
            // Both hooks are set before BookMark shows the menu: the menu click opens
            // AddBookmarkDialog, whose driver accepts it with OK.
            OnMenu(m => Item(m.Items, Options.Lang[L.AddLocalBookmark]).PerformClick());
            OnOpen<AddBookmarkDialog>(d => Click(d, Options.Lang[L.OK]));
            On(() => Pane(true).BookMark());
            // The new bookmark is taken to be the last in the list, named after the folder's last
            // path part.
            var mark = Options.Setting.BookMarks.Last();
            try
            {
                Assert.Equal(Path.GetFileName(folder), mark.Name);
                var elsewhere = TestEnvironment.NewFolder();
                File.WriteAllText(Path.Combine(elsewhere, "other.txt"), "");
                Browse(true, elsewhere, "other.txt");
                // Bookmark menu items carry the bookmark's name as their text.
                OnMenu(m => Item(m.Items, mark.Name).PerformClick());
                On(() => Pane(true).BookMark());
                Until(() => Lists(Pane(true), "marked.txt"), "bookmark followed");
            }
            finally
            {
                // Removed in finally so the bookmark does not outlive the test.
                Options.Setting.BookMarks.Remove(mark);
            }
        }

        [Fact]
        public void SiteManagerAddsASiteAndConnectsToIt()
        {
            var before = SiteManager.SiteSetting.RootItem;
            File.WriteAllText(Path.Combine(Server.Root, "site.txt"), "");
            // Runs inside the site manager that Menu opens below; row 0 is selected so the added
            // server goes into a folder, and the add button is found by its tooltip.
            OnOpen<SiteManagerDialog>(d =>
            {
                Field<TreeGridView>(d, "leftview").SelectedRow = 0; // a folder
                Click(d, Options.Lang[L.Tooltip_AddServer]);
                var site = Field<TreeGridView>(d, "leftview").SelectedItem;
                var page = Field<object>(Field<object>(site, "SiteDetails"), "_siteGeneral");
                Field<TextBox>(page, "textboxHost").Text = "127.0.0.1";
                // Port 0 lies outside 1 to 65535, so the first Connect must be refused with the
                // port message and leave the dialog visible; the second Connect uses the server's
                // real port.
                Field<TextBox>(page, "textboxPort").Text = "0";
                Field<TextBox>(page, "textboxUserName").Text = FtpServer.User;
                Field<PasswordBox>(page, "textboxPassword").Text = FtpServer.Password;
                Click(d, Options.Lang[L.Button_Connect]);
                // An assertion failing here is caught by the platform's Open, passed to
                // Loop.Report and the dialog closed; it does not throw into the test.
                Assert.True(d.Visible);
                Field<TextBox>(page, "textboxPort").Text = Server.Port.ToString();
                Click(d, Options.Lang[L.Button_Connect]);
            });
            try
            {
                Menu(L.Lang_1);
                Assert.Contains(Options.Lang[L.PORT] + " :1-65535", Headless.Messages);
                Until(() => Lists(_form.GetActiveView(), "site.txt"), "connected to the new site");
                // The new site is the last child of the Sites folder and kept the corrected port.
                Assert.Equal(Server.Port, SiteManager.SiteSetting.SitesItem.Children.Last().Server.Port);
            }
            finally
            {
                // Puts back the tree read before and saves it, so the site file loses the new
                // site.
                SiteManager.SiteSetting.RootItem = before;
                SiteManager.Save();
            }
        }

        /// <summary>Opens the site manager with the driver, then restores the tree it saved.</summary>
        static void InSiteManager(SiteItem site, Action<SiteManagerDialog> driver)
        {
            // The site is added to the live tree before the dialog opens, so the dialog lists it;
            // the finally restores and saves the tree even when the driver fails.
            var before = SiteManager.SiteSetting.RootItem;
            SiteManager.SiteSetting.SitesItem.Children.Add(site);
            try
            {
                // The hook goes in before Menu opens the site manager; T is inferred from the
                // driver's parameter type.
                OnOpen(driver);
                Menu(L.Lang_1);
            }
            finally
            {
                SiteManager.SiteSetting.RootItem = before;
                SiteManager.SiteSetting.SitesItem.Children.Remove(site);
                SiteManager.Save();
            }
        }

        [Fact]
        public void SiteBookmarkEditReachesTheSiteOnlyOnSave()
        {
            var server = new Server { Host = "127.0.0.1", Port = 21 };
            server.BookMarks.Add(new BookMark { Name = "www", Path = "/www/" });
            // The same server object serves both passes: cancelling first must leave the name www,
            // which the saving pass then renames.
            foreach (var save in new[] { false, true })
            {
                string kept = null;
                InSiteManager(new SiteItem { Name = "marks", Server = server }, d =>
                {
                    d.SelectServer(server);
                    // The bookmark page's layout, reached through the selected tree item's
                    // SiteDetails.
                    var page = Field<DynamicLayout>(Field<object>(Field<object>(Field<TreeGridView>(d, "leftview").SelectedItem, "SiteDetails"), "_siteBookMark"), "Layout");
                    page.Children.OfType<GridView>().First().SelectedRow = 0;
                    // Registered before Edit, which opens the bookmark dialog; the driver sets the
                    // new name and accepts.
                    OnOpen<AddBookmarkDialog>(b =>
                    {
                        b.Name = "renamed";
                        Click(b, Options.Lang[L.OK]);
                    });
                    Click(page, Options.Lang[L.Edit]);
                    Click(d, Options.Lang[save ? L.Button_ConnectAndSave : L.Button_CancelAll]);
                    // Read inside the driver, after the button and before InSiteManager's finally
                    // restores the tree.
                    kept = SiteManager.SiteSetting.GetSiteByFullName("Sites/marks").Server.BookMarks[0].Name;
                });
                Assert.Equal(save ? "renamed" : "www", kept);
            }
        }

        [Fact]
        public void SiteManagerDragMovesASiteIntoAFolder()
        {
            // The folder holds first and then dragged, so dragged sits two rows below the folder;
            // a successful drop shows as dragged becoming child 0.
            var folder = new SiteItem { Name = "drop here" };
            folder.Children.Add(new SiteItem { Name = "first" });
            var site = new SiteItem { Name = "dragged", Server = new Server { Host = "127.0.0.1", Port = 21 } };
            folder.Children.Add(site);
            bool moved = false;
            InSiteManager(folder, d =>
            {
                var tree = Field<TreeGridView>(d, "leftview");
                d.SelectServer(site.Server);
                // Centre of a row: with RowHeight 20, row 3 gives 3 * 20 + 10 = 70.
                float Middle(int row) => row * tree.RowHeight + tree.RowHeight / 2;
                var from = new PointF(5, Middle(tree.SelectedRow));
                // Two rows above dragged, past first, is the folder row.
                var folderRow = tree.SelectedRow - 2;
                // a platform hands DragOver the effects the source allows; the program narrows them
                DragEventArgs Over(Control source, float y)
                {
                    var e = new DragEventArgs(source, null, DragEffects.Move, new PointF(5, y), Keys.None, MouseButtons.Primary, null) { Effects = DragEffects.Move };
                    Headless.Raise(tree, "OnDragOver", e);
                    return e;
                }
                // Mouse down, then a 5-pixel move on the selected row, starts the drag from the
                // tree.
                Headless.Raise(tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Primary, Keys.None, from));
                Headless.Raise(tree, "OnMouseMove", new MouseEventArgs(MouseButtons.Primary, Keys.None, new PointF(from.X + 5, from.Y)));
                // A y of 100000 lies below every row, and a drag with no source comes from outside
                // the tree; both must be refused with None.
                Assert.Equal(DragEffects.None, Over(tree, 100000).Effects);
                Assert.Equal(DragEffects.None, Over(null, Middle(folderRow)).Effects);
                var drop = Over(tree, Middle(folderRow));
                Assert.Equal(DragEffects.Move, drop.Effects);
                // The accepted arguments are reused for the drop.
                Headless.Raise(tree, "OnDragDrop", drop);
                // The move is checked after Connect and Save, through the site tree SiteManager
                // holds.
                Click(d, Options.Lang[L.Button_ConnectAndSave]);
                moved = SiteManager.SiteSetting.GetSiteByFullName("Sites/drop here").Children[0].Name == "dragged";
            });
            Assert.True(moved);
        }

        [Fact]
        public void OptionsDialogSavesAPageThatTakesEffect()
        {
            var logFile = Path.Combine(TestEnvironment.NewFolder(), "rush.log");
            OnOpen("OptionsDialog", d =>
            {
                // Finds the logging page among the dialog's sections by its type name.
                var logging = Field<IEnumerable<object>>(d, "rootSection").First(s => s.GetType().Name == "OptionLogging");
                Field<CheckBox>(logging, "_logToFile").Checked = true;
                Field<TextBox>(logging, "_textFileName").Text = logFile;
                Click(d, Options.Lang[L.OK]);
            });
            try
            {
                // The test expects OK to have been applied by the time Menu returns, as the next
                // line writes to the new log file.
                Menu(L.Lang_11);
                Rush.Log(LogFrom.Other, LogLevel.Status, "a line for the log file");
                Assert.Contains("a line for the log file", File.ReadAllText(logFile));
                // The file name must also have reached setting.json under the test's config home,
                // which shows OK saved the options.
                Assert.Contains("rush.log", File.ReadAllText(Path.Combine(TestEnvironment.ConfigHome, "FTPRush", "setting.json")));
            }
            finally
            {
                // Turns file logging off and saves, so neither later tests nor the settings file
                // keep it.
                Options.Setting.LogToFile = false;
                Options.Save();
            }
        }

        [Fact]
        public void TransferAndQueueASelectionBetweenPanes()
        {
            UploadSetup("now.txt", "later.txt");
            Select(Pane(true), "now.txt");
            On(() => Field<ButtonMenuItem>(_form, "_transferCommand").PerformClick());
            // Waits for the file and for the transfer manager to go idle.
            Until(() => File.Exists(Path.Combine(Server.Root, "now.txt")) && !Tm.IsActive, "transferred");

            Queue("later.txt");
            // A queued file must not be sent until _menuProcess runs the queue.
            Assert.False(File.Exists(Path.Combine(Server.Root, "later.txt")));
            On(() => Field<ButtonMenuItem>(_form, "_menuProcess").PerformClick());
            Until(() => File.Exists(Path.Combine(Server.Root, "later.txt")) && Tm.GetQueueItems().Count == 0, "queue run");
        }

        [Fact]
        public void QueueViewRemovesExportsAndImports()
        {
            UploadSetup("queued.txt");
            Queue("queued.txt");
            var file = Path.Combine(TestEnvironment.NewFolder(), "queue.json");
            // Queued before the menu, so the file dialog it opens takes this path and returns OK;
            // with no answer queued it would return Cancel.
            Headless.FileAnswers.Enqueue(file);
            Menu(L.Lang_9);
            Assert.True(File.Exists(file));

            var view = On(() => Field<BottomView>(_form, "_bottomView").GetQueuedFileView());
            On(() =>
            {
                Field<GridView>(view, "gridview").SelectedRow = 0;
                // Removing the selected row through the queue view's context menu must empty the
                // queue.
                Item(Field<ContextMenu>(view, "_contextMenu").Items, Options.Lang[L.REMOVE]).PerformClick();
            });
            Assert.Empty(Tm.GetQueueItems());

            // The same path answers the next file dialog, and after Menu(L.Lang_8) the queue again
            // holds the one item from the file.
            Headless.FileAnswers.Enqueue(file);
            Menu(L.Lang_8);
            Assert.EndsWith("queued.txt", Assert.Single(Tm.GetQueueItems()).SourceName);
        }

        [Fact]
        public void FailedTransferIsReset()
        {
            var folder = UploadSetup("gone.txt");
            Queue("gone.txt");
            // Deleting the source after queueing makes the run fail.
            File.Delete(Path.Combine(folder, "gone.txt"));
            On(() => Field<ButtonMenuItem>(_form, "_menuProcess").PerformClick());
            Until(() => Tm.GetFailedItems().Count == 1, "transfer failed");

            var view = On(() => Field<object>(Field<BottomView>(_form, "_bottomView"), "_failedTransferView"));
            On(() =>
            {
                Field<GridView>(view, "gridview").SelectedRow = 0;
                // Reset must move the item from the failed list back to the queue.
                Item(Field<ContextMenu>(view, "_contextMenu").Items, Options.Lang[L.Reset]).PerformClick();
            });
            Assert.Empty(Tm.GetFailedItems());
            Assert.EndsWith("gone.txt", Assert.Single(Tm.GetQueueItems()).SourceName);
        }

        [Fact]
        public void PreserveTimestampsFromTheMainMenuKeepsTheSourceTime()
        {
            var folder = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(folder, "here.txt"), "");
            var source = Path.Combine(Server.Root, "old.txt");
            File.WriteAllText(source, "old");
            var time = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(source, time);
            Browse(true, folder, "here.txt");
            Connect(false, "old.txt");
            var preserve = Options.Setting.PreserveTimeStamps;
            // Starts from false, so Menu(L.Lang_35) must turn it on.
            Options.Setting.PreserveTimeStamps = false;
            try
            {
                Menu(L.Lang_35);
                Assert.True(Options.Setting.PreserveTimeStamps);

                Select(Pane(false), "old.txt");
                On(() => Field<ButtonMenuItem>(_form, "_transferCommand").PerformClick());
                Until(() => File.Exists(Path.Combine(folder, "old.txt")) && !Tm.IsActive, "downloaded");
                // The downloaded copy must keep the time set on the server file above.
                Assert.Equal(time, File.GetLastWriteTimeUtc(Path.Combine(folder, "old.txt")));
            }
            finally
            {
                Options.Setting.PreserveTimeStamps = preserve;
            }
        }

        [Fact]
        public void TargetExistsPromptAnswersThroughAskActionDialog()
        {
            UploadSetup("there.txt");
            var action = Tm.LocalToServerAction;
            // Ask makes the transfer open AskActionDialog for a file that already exists on the
            // server.
            Tm.LocalToServerAction = TargetExist.Ask;
            try
            {
                var asked = false;
                OnOpen("AskActionDialog", d =>
                {
                    asked = true;
                    Field<RadioButton>(d, "Skip").Checked = true;
                    Click(d, Options.Lang[L.OK]);
                });
                Select(Pane(true), "there.txt");
                On(() => Field<ButtonMenuItem>(_form, "_transferCommand").PerformClick());
                Until(() => Tm.GetSkippedItems().Count > 0, "skipped by the answer");
                Assert.True(asked);
                // The server copy is still empty; an upload would have written the text there.txt,
                // which UploadSetup put in the local file.
                Assert.Equal("", File.ReadAllText(Path.Combine(Server.Root, "there.txt")));
            }
            finally
            {
                Tm.LocalToServerAction = action;
            }
        }
    }

    /// <summary>
    /// The built program as a child process with a folder of its own for settings and for its pipe
    /// (TMPDIR; short, as a socket's path must be); a second start hands it a script that quits.
    /// </summary>
    public class DesktopStartTests
    {
        /// <summary>
        /// An 8-character folder name keeps the pipe's path under TMPDIR short.
        /// </summary>
        static string NewHome() => Directory.CreateDirectory(Path.Combine(TestEnvironment.ConfigHome, Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;

        static Process Run(string home, params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FTPRushDesktop.exe");
            // Each argument is wrapped in double quotes, so one holding a space, such as two
            // words, stays one argument; UseShellExecute must be false for EnvironmentVariables to
            // apply.
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            // Both variables point at home, giving each run its own settings folder and pipe.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            info.EnvironmentVariables["TMPDIR"] = home;
            return Process.Start(info);
        }

        /// <summary>Starts the program again with these arguments until the first one has ended.</summary>
        static void HandOver(Process first, string home, params string[] args)
        {
            // Up to 30 one-second waits for the first process; in each round where the pipe file
            // exists, a second process is started with the arguments and given 30 seconds to end,
            // and the loop stops once the first has exited.
            for (int i = 0; i < 30 && !first.WaitForExit(1000); i++)
            {
                if (!File.Exists(Path.Combine(home, "CoreFxPipe_FTPRushPipe")))
                    continue;
                using (var second = Run(home, args))
                    Assert.True(second.WaitForExit(30000));
            }
            // The first process must have exited, and with code 0.
            Assert.True(first.HasExited, "the program did not close");
            Assert.Equal(0, first.ExitCode);
        }

        [Fact]
        public void StartsRunsAndClosesWritingItsSettings()
        {
            var home = NewHome();
            var quit = Path.Combine(home, "quit.cs");
            File.WriteAllText(quit, "FTPRushCore.Rush.GuiHelper.Quit();");
            using (var first = Run(home))
            {
                // Still running after 3 seconds shows it did not stop during start-up.
                Assert.False(first.WaitForExit(3000));
                HandOver(first, home, "-hide", quit);
            }
            // Both settings files must be written under XDG_CONFIG_HOME by the time it quits.
            Assert.True(File.Exists(Path.Combine(home, "FTPRush", "desktop_setting.json")));
            Assert.True(File.Exists(Path.Combine(home, "FTPRush", "setting.json")));
        }

        [Fact]
        public void SecondStartHandsItsArgumentsOver()
        {
            var home = NewHome();
            var script = Path.Combine(home, "args.cs");
            // The script writes its second argument to the file named by its first and quits, so
            // the output shows that the arguments after the script path reached it with the space
            // kept.
            File.WriteAllText(script, "System.IO.File.WriteAllText((string)args[0], (string)args[1]); FTPRushCore.Rush.GuiHelper.Quit();");
            var output = Path.Combine(home, "args.txt");
            using (var first = Run(home))
                HandOver(first, home, "-hide", script, output, "two words");
            Assert.Equal("two words", File.ReadAllText(output));
        }
    }
}

/*
 * Builds a site manager dialog. The left side is a tree of sites and folders, wrapped in
 * SiteTreeItem nodes built from SiteManager.SiteSetting.RootItem. The right side of a splitter
 * shows the selected node's own panel. Buttons under the tree add, remove, rename, import and
 * export entries, and drag and drop inside the tree moves them. Connect and Save copy the tree
 * back into a new SiteItem with root.Save, write it to SiteManager.SiteSetting and persist it. The
 * constructor must run GenerateContent before anything reads root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;
using FTPRushCore;
using FTPRushCore.Settings;
using FTPRushCore.Models;
using FTPRushDesktop.Controls;
using Newtonsoft.Json;

namespace FTPRushDesktop.Settings.SiteManagerDialog
{
    /// <summary>
    /// Dialog whose static SiteManagerWindow points at the instance built most recently, so static
    /// code such as ReloadData can reach that instance's tree.
    /// </summary>
    public class SiteManagerDialog : Dialog
    {
        /// <summary>
        /// Stays as it was unless Connect is pressed with a selected row whose check passes. Save
        /// and Cancel never set it.
        /// </summary>
        public Server ServerItemConnect { get; set; }
        /// <summary>
        /// Sets the selected node's icon to the image for the given protocol and redraws only that
        /// row. Nothing happens when no row is selected. It acts on SiteManagerWindow, the last
        /// dialog constructed, not on any particular instance.
        /// </summary>
        public static void ReloadData(ServerProtocol protocol)
        {
            if (SiteManagerWindow.leftview.SelectedRow == -1)
                return;
            (SiteManagerWindow.leftview.SelectedItem as SiteTreeItem).Image = ImageManager.GetImage(protocol);
            SiteManagerWindow.leftview.ReloadItem(SiteManagerWindow.leftview.SelectedItem);
        }
        /// <summary>
        /// Fixed layout sizes used by the buttons, tree and splitter below.
        /// </summary>
        public const int BUTTON_HEIGHT = 32;
        public const int BUTTON_WIDTH = 98;
        public const int SPACE = 10;
        public const int LEFTVIEW_ROWHEIGHT = 30;
        public const int LEFTVIEW_WIDTH = 300;
        public const int LEFTVIEW_MIN_WIDTH = 205;
        public const int TAB_WIDTH = 500;
        public const int HEIGHT = 605;

        /// <summary>
        /// Not const: GenerateContent lowers it to 25 on any OS other than Android, and the change
        /// is shared by every reader of this static.
        /// </summary>
        public static int CONTROL_HEIGHT = 30;


        /// <summary>
        /// Time of the last auto-scroll during a drag. Leftview_DragOver allows at most one scroll
        /// per 100 ms.
        /// </summary>
        private DateTime _beforScrollDT = DateTime.Now;


        /// <summary>
        /// Mouse position at the last press. Leftview_MouseMove sets it to (-1,-1) once a drag
        /// starts, so the same press cannot start a second drag.
        /// </summary>
        private PointF _previousLocation = new PointF();
        /// <summary>
        /// Node being dragged. Set in Leftview_MouseMove, then read by Leftview_DragOver to decide
        /// the drop effect and by Leftview_DragDrop to perform the move.
        /// </summary>
        private SiteTreeItem _sourceSiteTreeItem;

        public static SiteManagerDialog SiteManagerWindow;
        /// <summary>
        /// Site tree. Its DataStore is root, and it is replaced after an import.
        /// </summary>
        TreeGridView leftview = new TreeGridView();
        /// <summary>
        /// Placeholder for the right side until SetSelectedPanel swaps in a node's panel.
        /// </summary>
        Panel emptyPanel = new Panel();

        Splitter spliterLayout = new Splitter();



        public SiteManagerDialog()
        {
            // Assigned before the content is built, so static access already points at this
            // instance while GenerateContent runs.
            SiteManagerWindow = this;
            GenerateContent();
            Title = Options.Lang[L.Menu_Site_Manager];
            if (DesktopOptions.DesktopSettings.DarkTheme)
                Icon = Icon.FromResource("FTPRushDesktop.Images.Dark.site.ico");
            else
                Icon = Icon.FromResource("FTPRushDesktop.Images.Blue.site.ico");
            Height = HEIGHT;
            this.SetWindowLocation(800, HEIGHT);
        }
        /// <summary>
        /// Node whose panel was last shown. SetSelectedPanel validates it and snaps the selection
        /// back to it when its check fails. Removal clears it so a deleted node is never checked.
        /// </summary>
        private ITreeGridItem _lastSelectedItem;
        public void GenerateContent()
        {

            // Rows stay 30 high on Android and shrink to 25 elsewhere.
            if (Rush.DeviceOS != DeviceOS.Android)
            {
                CONTROL_HEIGHT = 25;

            }

            // LeftView
            this.leftview.ShowHeader = false;
            // Single column with an icon and editable text. The text binding writes straight into
            // SiteTreeItem.Text, so an in-place rename changes the node itself, and CellEditing
            // and CellEdited must undo rejected names.
            this.leftview.Columns.Add(new GridColumn
            {
                DataCell = new ImageTextCell
                {
                    ImageBinding = Binding.Property<SiteTreeItem, Image>(r => r.Image),
                    TextBinding = new DelegateBinding<SiteTreeItem, String>(r => r.Text, (r, str) => { r.Text = str; })
                },
                Editable = true,
            });
            this.leftview.Width = LEFTVIEW_WIDTH; 
            this.leftview.RowHeight = LEFTVIEW_ROWHEIGHT;
            this.leftview.CellEdited += Leftview_CellEdited;
            this.leftview.CellEditing += Leftview_CellEditing;
            // Drag Drop
            this.leftview.MouseMove += Leftview_MouseMove;
            this.leftview.MouseDown += Leftview_MouseDown;
            this.leftview.DragOver += Leftview_DragOver;
            this.leftview.DragDrop += Leftview_DragDrop;
            this.leftview.AllowDrop = true;
            // LeftView

            DynamicLayout leftlayout = new DynamicLayout { DefaultSpacing = new Size(0, 5) };
            // yscale lets the tree take the spare vertical space under its caption.
            leftlayout.BeginVertical(spacing: new Size(0, 0), yscale: true);
            leftlayout.AddRow(new Caption(Options.Lang[L.Caption_Site], 25));

            leftlayout.Add(leftview, null, null);
            leftlayout.EndVertical();


            // Control
            Button buttonAdd = new Button
            {
                Width = LEFTVIEW_ROWHEIGHT,
                Height = LEFTVIEW_ROWHEIGHT,
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_add.png").WithSize(24, 24),
                ToolTip = Options.Lang[L.Tooltip_AddServer],
                BackgroundColor = Colors.Transparent,
                Flat = false,
            };
            // Adds a server, but not when the current selection fails its check. If the selected
            // node accepts children it becomes the parent, or its own parent when it is a server,
            // so a new server lands beside the selected one. Otherwise the new server goes under
            // the Sites item of root.
            buttonAdd.Click += (b, e) =>
            {
                if (!CheckServer(leftview.SelectedItem))
                    return;
                SiteTreeItem parent = leftview.SelectedItem as SiteTreeItem;

                if (parent != null && parent.CanAdd())
                {
                    if (parent.Server != null)
                        parent = parent.Parent as SiteTreeItem;
                }
                else
                    parent = root.GetChildSite(SiteManager.SiteSetting.SitesItem);

                string folderName = Options.Lang[L.Tooltip_AddServer];

                int i = 0;
                // Picks the first free name by checking only the current candidate. Example: if
                // label X and "X 1" exist, the loop tries "X 1" and ends at "X 2"; if only "X 1"
                // exists, the plain label X is used.
                while (parent.Children.Any(s => (s as SiteTreeItem).Text == folderName))
                {
                    i += 1;
                    folderName = $"{Options.Lang[L.Tooltip_AddServer]} {i}";
                }

                // New servers always start with FTP as their protocol.
                Server server = new Server() { Protocol = ServerProtocol.FTP };
                SiteTreeItem child = parent.AddSite(new SiteItem() { Server = server, Name = folderName });
                // The view is reloaded before selecting, because the new row does not exist in the
                // view until then.
                leftview.ReloadData();
                leftview.SelectedItem = child;

            };

            Button buttonAddFolder = new Button
            {
                Width = LEFTVIEW_ROWHEIGHT,
                Height = LEFTVIEW_ROWHEIGHT,
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_add_folder.png").WithSize(24, 24),
                ToolTip = Options.Lang[L.Tooltip_AddFolder],
                BackgroundColor = Colors.Transparent,
                Flat = false,
            };
            // Same parent choice and naming as adding a server, but nothing happens when no node
            // is selected.
            buttonAddFolder.Click += (b, e) =>
            {
                if (leftview.SelectedItem == null)
                    return;
                if (!CheckServer(leftview.SelectedItem))
                    return;
                SiteTreeItem parent;
                if ((leftview.SelectedItem as SiteTreeItem).CanAdd())
                {
                    parent = leftview.SelectedItem as SiteTreeItem;
                    if (parent.Server != null)
                        parent = parent.Parent as SiteTreeItem;
                }
                else
                    parent = root.GetChildSite(SiteManager.SiteSetting.SitesItem);


                string folderName = Options.Lang[L.Tooltip_AddFolder];

                int i = 0;
                while (parent.Children.Any(s => (s as SiteTreeItem).Text == folderName))
                {
                    i += 1;
                    folderName = $"{Options.Lang[L.Tooltip_AddFolder]} {i}";
                }

                // Reload before selecting, as when adding a server.
                SiteTreeItem folder = parent.AddSite(new SiteItem() { Name = folderName });
                leftview.ReloadData();
                leftview.SelectedItem = folder;

            };
            Button buttonRemove = new Button
            {
                Width = LEFTVIEW_ROWHEIGHT,
                Height = LEFTVIEW_ROWHEIGHT,
                ToolTip = Options.Lang[L.Tooltip_Remove],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_delete.png").WithSize(24, 24),
                BackgroundColor = Colors.Transparent,
                Flat = false,
            };
            // Removes the selected node, but only when it allows editing. The node to select next
            // is taken before removal, while the node still has its place among its siblings.
            buttonRemove.Click += (b, e) =>
            {

                if (leftview.SelectedItem is SiteTreeItem site)
                {
                    if (!site.CanEdit())
                        return;
                    var prev = site.GetNextToSelect();

                    (site.Parent as SiteTreeItem).Children.Remove(site);
                    leftview.ReloadData();
                    // Cleared so the SelectionChanged raised by the next line does not run the
                    // removed node's check and pull the selection back to it.
                    _lastSelectedItem = null;
                    leftview.SelectedItem = prev;


                }
            };

            Button buttonRename = new Button
            {
                Width = LEFTVIEW_ROWHEIGHT,
                Height = LEFTVIEW_ROWHEIGHT,
                ToolTip = Options.Lang[L.Tooltip_Rename],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_edit.png").WithSize(24, 24),
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            // Focus comes first so the in-place editor opens in column 0 of the selected row. With
            // no row selected, the last shown node is selected again instead.
            buttonRename.Click += (b, e) =>
            {
                int row = leftview.SelectedRow;
                if (row != -1)
                {

                    leftview.Focus();
                    leftview.BeginEdit(row, 0);
                }
                else
                {
                    leftview.SelectedItem = _lastSelectedItem;
                }

            };

            Button buttonImport = new Button
            {
                Width = LEFTVIEW_ROWHEIGHT,
                Height = LEFTVIEW_ROWHEIGHT,
                ToolTip = Options.Lang[L.Tooltip_ImportExport],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_import.png").WithSize(24, 24),
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            // Import replaces the settings through SiteManager.Import and rebuilds root from the
            // new RootItem. Edits made in the old tree are not carried over.
            buttonImport.Click += (b, e) =>
            {
                OpenFileDialog d = new OpenFileDialog();
                d.Filters.Add(new FileFilter("JSON files", new string[] { "json" }));
                d.FileName = "site.json";
                if (d.ShowDialog(this) == DialogResult.Ok)
                {
                    SiteManager.Import(d.FileName);
                    root = new SiteTreeItem(SiteManager.SiteSetting.RootItem);
                    leftview.DataStore = root;
                }

            };

            Button buttonExport = new Button
            {
                Width = LEFTVIEW_ROWHEIGHT,
                Height = LEFTVIEW_ROWHEIGHT,
                ToolTip = Options.Lang[L.Tooltip_ImportExportSitePreset],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_export.png").WithSize(24, 24),
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            // Export saves the current tree, with unsaved edits, into
            // SiteManager.SiteSettingExport rather than SiteSetting, then writes that to the
            // chosen file.
            buttonExport.Click += (b, e) =>
            {
                SaveFileDialog d = new SaveFileDialog();
                d.Filters.Add(new FileFilter("JSON files", new string[] { "json" }));
                d.FileName = "site.json";
                if (d.ShowDialog(this) == DialogResult.Ok)
                {
                    SiteItem item = new SiteItem();
                    root.Save(item);
                    SiteManager.SiteSettingExport.RootItem = item;
                    SiteManager.Export(d.FileName);
                }

            };
            StackLayout ButtonGroup = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                Items = { buttonAdd, buttonAddFolder, buttonRemove, buttonRename, buttonImport, buttonExport }
            };

            leftlayout.AddSeparateRow(null, ButtonGroup, null);


            // Control

            // Right

            emptyPanel.Width = TAB_WIDTH;
            // Right


            // spliterLayout
            spliterLayout.Orientation = Orientation.Horizontal;
            // Both panels keep at least 205 px, and the divider starts at 300 px.
            spliterLayout.Panel1 = leftlayout;
            spliterLayout.Panel1MinimumSize = LEFTVIEW_MIN_WIDTH;
            spliterLayout.Panel2MinimumSize = LEFTVIEW_MIN_WIDTH;
            spliterLayout.Position = LEFTVIEW_WIDTH;
            spliterLayout.Panel2 = emptyPanel;
            // spliterLayout

            buttonConnect = new Button
            {
                Text = Options.Lang[L.Button_Connect],
                Height = BUTTON_HEIGHT,
                Width = BUTTON_WIDTH,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            // Remembers the selected server for the caller, but not when its check fails. Then it
            // saves the whole tree into the settings, stores the selected row index for the next
            // opening, persists options and sites, and closes.
            buttonConnect.Click += (b, e) =>
            {
                if (leftview.SelectedRow != -1)
                {
                    if (!CheckServer(leftview.SelectedItem))
                        return;
                    ServerItemConnect = (leftview.SelectedItem as SiteTreeItem).Server;
                }
                SiteItem item = new SiteItem();
                root.Save(item);
                SiteManager.SiteSetting.RootItem = item;
                // Row index in the visible tree. The next GenerateContent restores it with
                // SelectRow.
                DesktopOptions.DesktopSettings.LastSelectedServer = leftview.SelectedRow;

                DesktopOptions.SaveOption();

                SiteManager.Save();

                Close();

            };

            Button saveButton = new Button
            {
                Text = Options.Lang[L.Button_ConnectAndSave],
                Image = ImageManager.Yes,
                Height = BUTTON_HEIGHT,
                Width = BUTTON_WIDTH,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            // Same save path as Connect, but it leaves ServerItemConnect alone and asks the main
            // form to refresh its options before closing.
            saveButton.Click += (b, e) =>
            {
                if (leftview.SelectedRow != -1)
                    if (!CheckServer(leftview.SelectedItem))
                        return;
                SiteItem item = new SiteItem();
                root.Save(item);
                SiteManager.SiteSetting.RootItem = item;
                DesktopOptions.DesktopSettings.LastSelectedServer = leftview.SelectedRow;

                DesktopOptions.SaveOption();

                SiteManager.Save();
                (Eto.Forms.Application.Instance.MainForm as MainForm).UpdateOption();

                Close();

            };
            Button cancelbutton = new Button
            {
                Text = Options.Lang[L.Button_CancelAll],
                Image = ImageManager.No,
                Height = BUTTON_HEIGHT,
                Width = BUTTON_WIDTH,
                BackgroundColor = Colors.Transparent,
                Flat = false,
            };
            // Closes without calling root.Save or SiteManager.Save.
            cancelbutton.Click += (b, e) =>
            {
                Close();

            };

            // Initial Connect icon. SetSelectedPanel switches between the enabled and disabled
            // icons on every selection change.
            if (DesktopOptions.DesktopSettings.DarkTheme)
                buttonConnect.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.reconnect.png").WithSize(24, 24);
            else
                buttonConnect.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.reconnect.png").WithSize(24, 24);

            DynamicLayout mainLayout = new DynamicLayout
            {
                Spacing = new Size(SPACE, SPACE),
                Padding = new Padding(SPACE)
            };

            // Upper block scales vertically with the splitter. The lower block holds a stretching
            // spacer followed by the three dialog buttons aligned right.
            mainLayout.BeginVertical(spacing: new Size(SPACE, SPACE), yscale: true);
            mainLayout.Add(spliterLayout, true, true);
            mainLayout.EndVertical();

            mainLayout.BeginVertical(spacing: new Size(SPACE, SPACE), yscale: false);
            mainLayout.BeginHorizontal();
            mainLayout.Add(null, true);
            mainLayout.Add(buttonConnect, false, false);
            mainLayout.Add(saveButton, false, false);
            mainLayout.Add(cancelbutton, false, false);
            mainLayout.EndHorizontal();

            mainLayout.EndVertical();

            Content = mainLayout;

            // Subscribed before the DataStore is set, so the first selection already shows its
            // panel and sets the Connect button.
            this.leftview.SelectionChanged += (sender, e) =>
             {
                 SetSelectedPanel();
             };
            // have to put here to avoid error in function SetSelectedPanel;
            root = new SiteTreeItem(SiteManager.SiteSetting.RootItem);
            leftview.DataStore = root;
            // The saved row is restored only when the tree has items.
            if (leftview.DataStore.Count > 0)
                leftview.SelectRow(DesktopOptions.DesktopSettings.LastSelectedServer);

            // Empty selection is disallowed after the initial select, so clicks on blank space
            // keep a node selected.
            leftview.AllowEmptySelection = false;
            leftview.Focus();
        }

        /// <summary>
        /// Moves the dragged node relative to the drop target at the reported position, then
        /// reloads the view. It relies on Leftview_DragOver having allowed the drop.
        /// </summary>
        private void Leftview_DragDrop(object sender, DragEventArgs e)
        {
            var info = leftview.GetDragInfo(e);
            var item = info.Item as SiteTreeItem;
            _sourceSiteTreeItem.MoveTo(item, info.Position);
            leftview.ReloadData();
        }

        /// <summary>
        /// Does two jobs while dragging: auto-scrolls near the edges and decides the drop effect.
        /// currentRow stays -1 over empty space or when root.GetSubItemRow cannot place the item.
        /// </summary>
        private void Leftview_DragOver(object sender, DragEventArgs e)
        {
            var info = leftview.GetDragInfo(e);
            if (info == null)
                return;
            var item = info.Item as SiteTreeItem;

            int currentRow = -1;
            if (item == null)
            {
                currentRow = -1;
            }
            else
            {
                int row = 0;
                if (root.GetSubItemRow(item, ref row))
                    currentRow = row;
            }
            // Top zone is 50 px. Example: hovering row 7 within it scrolls to row 6, at most once
            // per 100 ms. Row 0 does not scroll.
            if (e.Location.Y < 50)
            {
                if (currentRow > 0)
                {
                    if (DateTime.Now.Subtract(_beforScrollDT).TotalMilliseconds > 100)
                    {
                        leftview.ScrollToRow(currentRow - 1);
                        _beforScrollDT = DateTime.Now;
                    }
                }
            }

            // Bottom zone is 50 px. It scrolls to the next row only while that index stays below
            // root.Count() and a row is known.
            if (e.Location.Y > leftview.Height - 50)
            {
                if (currentRow + 1 < root.Count())
                    if (currentRow != -1)
                    {
                        if (DateTime.Now.Subtract(_beforScrollDT).TotalMilliseconds > 100)
                        {
                            leftview.ScrollToRow(currentRow + 1);
                            _beforScrollDT = DateTime.Now;
                        }
                    }
            }

            // Scrolling runs even when no valid target or source is known; only the drop effect
            // needs both. Data from outside the tree never carries the site of an earlier drag.
            if (item == null || _sourceSiteTreeItem == null || e.Source != leftview)
            {
                e.Effects = DragEffects.None;
                return;
            }

            // SiteTreeItem.CanMoveTo decides whether the drop position is allowed, and the
            // description is set to match.
            if (item != null && _sourceSiteTreeItem.CanMoveTo(item, info.Position))
            {
                e.Effects = DragEffects.Move;
                e.SetDropDescription("Move");
            }
            else
            {
                e.Effects = DragEffects.None;
                e.SetDropDescription("");
            }
        }

        /// <summary>
        /// Only records the press point. Leftview_MouseMove decides later whether a drag starts.
        /// </summary>
        private void Leftview_MouseDown(object sender, MouseEventArgs e)
        {
            _previousLocation = e.Location;
        }

        /// <summary>
        /// The payload is an empty string. The dragged node travels in _sourceSiteTreeItem, not in
        /// the data object.
        /// </summary>
        protected void StartDragDrop()
        {
            leftview.DoDragDrop(new DataObject { Text = string.Empty }, DragEffects.Move | DragEffects.Copy | DragEffects.Link);

        }
        /// <summary>
        /// A drag starts only with the primary button held, over the node that is already selected,
        /// after moving more than 1 px on either axis from the press point, and not while editing.
        /// Example: press at (10,10) and move to (12,10); the X change is 2, so the drag starts.
        /// </summary>
        private void Leftview_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {

                var item = leftview.GetCellAt(e.Location).Item as SiteTreeItem;
                if (item == null)
                    return;
                if (_previousLocation.X != -1 && _previousLocation.Y != -1)
                {
                    if (leftview.SelectedItem == item)
                    {
                        if (Math.Abs(e.Location.X - _previousLocation.X) > 1 || Math.Abs(e.Location.Y - _previousLocation.Y) > 1)
                        {
                            if (!leftview.IsEditing)
                            {
                                _previousLocation = new PointF(-1, -1);
                                _sourceSiteTreeItem = item;
                                StartDragDrop();
                                e.Handled = true;
                            }
                        }

                    }

                }
            }
        }


        /// <summary>
        /// Maps the server to its location in the settings, then to the matching tree node. If
        /// found, the node is selected and its details are asked to select the bookmark. Nothing
        /// happens when no node matches.
        /// </summary>
        public void SelectServerBookMark(Server server)
        {

            var loc = SiteManager.SiteSetting.GetSiteByServer(server);
            var site = root.GetSite_Recursive(loc);
            if (site != null)
            {
                leftview.SelectedItem = site;
                site.SiteDetails.SelectBookMark();
            }
        }

        /// <summary>
        /// Same lookup as SelectServerBookMark, but it only selects the node.
        /// </summary>
        public void SelectServer(Server server)
        {

            var loc = SiteManager.SiteSetting.GetSiteByServer(server);
            var site = root.GetSite_Recursive(loc);
            if (site != null)
            {
                leftview.SelectedItem = site;
            }
        }





        /// <summary>
        /// Tree of SiteTreeItem nodes shown by leftview. It holds the edits until root.Save copies
        /// them into a SiteItem.
        /// </summary>
        private SiteTreeItem root;

        /// <summary>
        /// Anything that is not a SiteTreeItem, null included, passes. Otherwise SiteTreeItem.Check
        /// decides.
        /// </summary>
        private bool CheckServer(ITreeGridItem item)
        {
            var siteItem = item as SiteTreeItem;
            if (siteItem == null)
                return true;
            return siteItem.Check();



        }

        /// <summary>
        /// When the selection moves off a node that fails its check, the selection is set back to
        /// that node and the method returns. That raises SelectionChanged again, and because the
        /// selection now equals _lastSelectedItem, the check is skipped and the panel stays.
        /// Otherwise the node's panel is shown and recorded. Connect is enabled only for nodes with
        /// a Server, not for folders.
        /// </summary>
        private void SetSelectedPanel()
        {
            if (_lastSelectedItem != null && leftview.SelectedRow != -1 && leftview.SelectedItem != _lastSelectedItem)
            {
                if (!CheckServer(_lastSelectedItem))
                {
                    leftview.SelectedItem = _lastSelectedItem;
                    return;
                }
            }
            var selected = leftview.SelectedItem as SiteTreeItem;
            if (selected != null)
            {

                spliterLayout.Panel2 = selected.Panel;
                _lastSelectedItem = leftview.SelectedItem;

                if (selected.Server == null)
                {
                    if (DesktopOptions.DesktopSettings.DarkTheme)
                        buttonConnect.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.reconnect_disable.png").WithSize(24, 24);
                    else
                        buttonConnect.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.reconnect_disable.png").WithSize(24, 24);
                    buttonConnect.Enabled = false;
                }
                else
                {
                    if (DesktopOptions.DesktopSettings.DarkTheme)
                        buttonConnect.Image = Bitmap.FromResource("FTPRushDesktop.Images.Dark.reconnect.png").WithSize(24, 24);
                    else
                        buttonConnect.Image = Bitmap.FromResource("FTPRushDesktop.Images.Blue.reconnect.png").WithSize(24, 24);
                    buttonConnect.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Name held before an in-place edit. Leftview_CellEdited restores it when the new name is
        /// rejected.
        /// </summary>
        private string _oldSiteName;

        /// <summary>
        /// Cancels editing on nodes that do not allow it. The old name is still recorded either
        /// way.
        /// </summary>
        private void Leftview_CellEditing(object sender, GridViewCellEventArgs e)
        {
            var section = e.Item as SiteTreeItem;
            if (!section.CanEdit())
            {
                leftview.CancelEdit();
            }
            _oldSiteName = section.Text;
        }
        /// <summary>
        /// Rejects an empty name with a message and restores the old one. A changed name that
        /// exactly matches a sibling's text (case-sensitive) gets a warning and is restored too.
        /// Example: with siblings "A" and "B", renaming "B" to "A" turns it back into "B".
        /// </summary>
        private void Leftview_CellEdited(object sender, GridViewCellEventArgs e)
        {
            var section = e.Item as SiteTreeItem;
            if (section.Text == string.Empty)
            {
                MessageBox.Show(this, Options.Lang[L.RENAME_EMPTY_ERROR], MessageBoxType.Information);
                section.Text = _oldSiteName;
                return;
            }
            var server = section.Server;

            if (section.Text != _oldSiteName)
            {
                if ((section.Parent as SiteTreeItem).Children.Any(s => (s as SiteTreeItem).Text == section.Text && s != section))
                {
                    MessageBox.Show(this, Options.Lang[L.SAVE_SITE_WARNING], Options.Lang[L.WARNING], MessageBoxType.Warning);
                    section.Text = _oldSiteName;
                    return;
                }
            }
        }

        /// <summary>
        /// Created in GenerateContent. Its icon and Enabled state follow the selected node in
        /// SetSelectedPanel.
        /// </summary>
        Button buttonConnect;

    }
}

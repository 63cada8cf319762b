/*
 * Shows the transfer queue in a multi-select grid whose rows are the live queue collection of
 * TransferManager.Instance(). Each platform repaints in its own way. On macOS, each queue item's
 * PropertyChanged reloads that item's row. On Linux, a 250 ms timer invalidates the whole grid. On
 * Windows, the grid is invalidated only when outside code calls ResetQueueState. The context menu
 * is built in OnShown and is refreshed each time it opens; OnCellClick shows it on non-Mac
 * platforms, so the panel must have been shown before a right-click reaches it.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushCore.Transfer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace FTPRushDesktop
{
    public class QueuedFileView : Panel
    {
        /// <summary>
        /// The one grid in the panel; its DataStore is the queue collection itself, and ImportQueue
        /// assigns it again after a load.
        /// </summary>
        GridView gridview;
        /// <summary>
        /// Null until CreateContextMenu runs from OnShown; OnCellClick calls Show on it and so
        /// depends on that having happened.
        /// </summary>
        ContextMenu _contextMenu;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, which is
        /// why its handler marshals work through Application.Instance.AsyncInvoke.
        /// </summary>
        private System.Timers.Timer _speedTimer = new System.Timers.Timer(250);

        public QueuedFileView()
        {
            gridview = new GridView();
            // The name column draws an icon from ImageManager for each TransferItem beside its
            // DisplayText, using typed bindings rather than property-name strings.
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.FILE_NAME],
                DataCell = new ImageTextCell
                {
                    ImageBinding = Binding.Property<TransferItem, Image>(r => ImageManager.GetImage(r)),
                    TextBinding = Binding.Property<TransferItem, string>(r => r.DisplayText)
                },
                Sortable = true
            });
            // TextBoxCell binds by the property name string "SourceName", so the compiler will not
            // catch a rename of that property on TransferItem; the same applies to the other
            // string-bound cells below.
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.SOURCE],
                DataCell = new TextBoxCell("SourceName"),
                Sortable = true
            });
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.TARGET],
                DataCell = new TextBoxCell("TargetName"),
                Sortable = true
            });
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.SIZE],
                DataCell = new TextBoxCell("DisplaySize"),
                Sortable = true
            });
            // Progress is read from the item's Percent property.
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.PROGRESS],
                DataCell = new ProgressCell("Percent", true),
                Sortable = true
            });
            // Unlike the other five columns, the speed column is not marked Sortable.
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.TOTAL_SPEED],
                DataCell = new TextBoxCell("DisplaySpeed")
            });

            // MouseDown is used rather than a cell-click event so that a right-click can fix the
            // selection before the context menu appears.
            gridview.MouseDown += OnCellClick;
            gridview.KeyDown += Gridview_KeyDown;

            gridview.AllowMultipleSelection = true;
            // The grid and TransferItem_PropertyChanged read the same collection, so an item's
            // IndexOf position there is taken as its grid row.
            gridview.DataStore = TransferManager.Instance().GetQueueItems();

            // Only macOS subscribes to item changes. Items already queued are hooked here, and
            // later additions are hooked through CollectionChanged.
            if (Rush.DeviceOS == DeviceOS.DESKTOP_MAC)
            {
                foreach(var item in TransferManager.Instance().GetQueueItems())
                {
                    item.PropertyChanged += TransferItem_PropertyChanged;
                }
                TransferManager.Instance().GetQueueItems().CollectionChanged += QueuedFileView_CollectionChanged;
            }

            Content = gridview;

            // The timer starts running at construction. Its handler is registered on every
            // platform, but it repaints only on Linux.
            _speedTimer.Elapsed += OnSpeedTimerEvent;
            _speedTimer.Enabled = true;
        }

        /// <summary>
        /// Only Add actions attach the handler. Other actions are ignored, because a removed item
        /// detaches its own handler the next time it raises PropertyChanged and is not found in the
        /// queue.
        /// </summary>
        private void QueuedFileView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach(var item in e.NewItems)
                {
                    (item as TransferItem).PropertyChanged += TransferItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// The row is looked up by position in the queue collection, so this assumes the grid shows
        /// the queue in the same order. An item no longer in the queue (IndexOf returns -1) has no
        /// row: its handler is detached instead, and an Add attaches it again.
        /// </summary>
        void TransferItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            int row = TransferManager.Instance().GetQueueItems().IndexOf(sender as TransferItem);
            if (row == -1)
                (sender as TransferItem).PropertyChanged -= TransferItem_PropertyChanged;
            else
                gridview.ReloadData(row);
        }

        /// <summary>
        /// Has an effect only on Windows, where nothing else repaints the grid. Invalidate redraws
        /// every visible row so progress and speed columns pick up current values.
        /// </summary>
        public void ResetQueueState()
        {
            if (Rush.DeviceOS == DeviceOS.DESKTOP_WIN)
            {
                gridview.Invalidate();
            }
        }

        /// <summary>
        /// The Delete key does the same removal as the Remove menu item.
        /// </summary>
        private void Gridview_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Keys.Delete)
            {
                DeleteSelected();
            }
        }

        /// <summary>
        /// Stops and removes every selected item, then selects the row now at the position of the
        /// topmost removed row. For example, with rows 2, 5 and 7 of 10 selected, lastRow becomes
        /// 2; three items go, 7 remain, and row 2 (formerly row 3) is selected. If rows 7, 8 and 9
        /// are removed, 7 rows remain, 7 is not below 7, and row 6 (the last) is selected. If
        /// nothing is selected, lastRow stays -1 and -1 is written back.
        /// </summary>
        private void DeleteSelected()
        {
            // SelectedRow is only a starting point; the loop lowers lastRow to the smallest index
            // among all selected rows.
            int lastRow = gridview.SelectedRow;
            foreach (var row in gridview.SelectedRows)
            {
                if (row < lastRow)
                {
                    lastRow = row;
                }
            }
            var items = new List<TransferItem>();
            // The selection is copied to a list before removal, because removing items changes the
            // collection the grid's selection is drawn from.
            foreach (var item in gridview.SelectedItems.ToList())
            {
                items.Add(item as TransferItem);
            }
            // All selected items are handed over in one call rather than one at a time.
            TransferManager.Instance().StopAndRemoveItemRange(items);
            // Count() here is the LINQ count over the DataStore, read after the removal so it
            // reflects the shortened queue.
            if (lastRow < gridview.DataStore.Count())
            {
                gridview.SelectedRow = lastRow;
            }
            else if (gridview.DataStore.Count() > 0)
            {
                gridview.SelectedRow = gridview.DataStore.Count() - 1;
            }
            // Focus goes back to the grid so the Delete key keeps working on the new selection.
            gridview.Focus();
        }

        private void OnSpeedTimerEvent(Object source, ElapsedEventArgs e)
        {
            // The OS check runs on the UI thread inside the invoked action, so only Linux repaints
            // on each 250 ms tick, about four times a second.
            Application.Instance.AsyncInvoke(() =>
            {
                if (Rush.DeviceOS == DeviceOS.DESKTOP_LINUX)
                {
                    gridview.Invalidate();
                }
            });
        }

        protected override void OnShown(EventArgs e)
        {
            // Each showing builds a new menu, replacing _contextMenu and gridview.ContextMenu with
            // a menu whose items reflect current state.
            CreateContextMenu();
        }

        /// <summary>
        /// If the dialog is cancelled, nothing is written. On OK, SaveQueue receives whatever path
        /// the user chose, which is queue.json by default with a JSON filter.
        /// </summary>
        public void ExportQueue()
        {
            var dialog = new SaveFileDialog();
            dialog.Filters.Add(new FileFilter("JSON files", "json"));
            dialog.FileName = "queue.json";
            if(dialog.ShowDialog(this) == DialogResult.Ok)
            {
                TransferManager.Instance().SaveQueue(dialog.FileName);
            }
        }

        public void ImportQueue()
        {
            var dialog = new OpenFileDialog();
            dialog.Filters.Add(new FileFilter("JSON files", "json"));
            dialog.FileName = "queue.json";
            if (dialog.ShowDialog(this) == DialogResult.Ok)
            {
                // After LoadQueue, DataStore is assigned again from GetQueueItems so the grid
                // binds to the queue as it stands after the load.
                TransferManager.Instance().LoadQueue(dialog.FileName);
                gridview.DataStore = TransferManager.Instance().GetQueueItems();
            }
        }

        /// <summary>
        /// The indexes 0 to 5 follow the order in which the constructor adds the columns, so adding
        /// or reordering columns requires updating this list. Menu labels are not set here; the
        /// menu's Opening handler re-reads them from Options.Lang each time.
        /// </summary>
        public void SetLanguage()
        {
            gridview.Columns[0].HeaderText = Options.Lang[L.FILE_NAME];
            gridview.Columns[1].HeaderText = Options.Lang[L.SOURCE];
            gridview.Columns[2].HeaderText = Options.Lang[L.TARGET];
            gridview.Columns[3].HeaderText = Options.Lang[L.SIZE];
            gridview.Columns[4].HeaderText = Options.Lang[L.PROGRESS];
            gridview.Columns[5].HeaderText = Options.Lang[L.TOTAL_SPEED];
        }

        public void CreateContextMenu()
        {
            _contextMenu = new ContextMenu();
            ButtonMenuItem menuProcess = new ButtonMenuItem { Text = Options.Lang[L.START] };
            ButtonMenuItem menuRemoveSelected = new ButtonMenuItem { Text = Options.Lang[L.REMOVE] };
            ButtonMenuItem menuRemoveAll = new ButtonMenuItem { Text = Options.Lang[L.REMOVE_ALL] };
            // Toggles processing: if GetActiveTransfer() reports more than zero transfers it
            // stops, otherwise it starts. The label shown for this item is chosen separately in
            // the Opening handler.
            menuProcess.Click += (sender, e) =>
            {
                if (TransferManager.Instance().GetActiveTransfer() > 0)
                {
                    TransferManager.Instance().StopProcess();
                }
                else
                {
                    TransferManager.Instance().StartProcess();
                }
                // Repaints right away so the rows show the new state without waiting for another
                // refresh.
                gridview.Invalidate();
            };
            menuRemoveSelected.Click += (sender, e) =>
            {
                DeleteSelected();
            };
            menuRemoveAll.Click += (sender, e) =>
            {
                TransferManager.Instance().StopAndRemoveAll();
            };
            _contextMenu.Items.Add(menuProcess);
            _contextMenu.Items.Add(menuRemoveSelected);
            _contextMenu.Items.Add(menuRemoveAll);
            _contextMenu.Items.AddSeparator();

            // Three submenus, one for each transfer direction. Each holds a radio group choosing
            // what happens when a target already exists.
            var subMenu_server_local = _contextMenu.Items.GetSubmenu(Options.Lang[L.SERVER_LOCAL_FILE], 0, true, true);
            var subMenu_local_server = _contextMenu.Items.GetSubmenu(Options.Lang[L.LOCAL_SERVER_FILE], 0, true, true);
            var subMenu_server_server = _contextMenu.Items.GetSubmenu(Options.Lang[L.SERVER_SERVER_FILE], 0, true, true);
            // Each direction forms its own radio group. The first item is created without a
            // controller, and the other five pass it as their controller, so checking one unchecks
            // the rest of that group only. Initial checks mirror the current TransferManager
            // action for that direction.
            var menu_server_local_setting = new RadioMenuItem
            {
                Text = Options.Lang[L.USE_SETTING_BEHAVIOR],
                Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.USE_SETTING
            };
            var menu_server_local_ask = new RadioMenuItem(menu_server_local_setting)
            {
                Text = Options.Lang[L.ASK],
                Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.ASK
            };
            var menu_server_local_overwrite = new RadioMenuItem(menu_server_local_setting)
            {
                Text = Options.Lang[L.OVERWRITE_DUPLICATE_FILES],
                Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.OVERWRITE
            };
            var menu_server_local_resume = new RadioMenuItem(menu_server_local_setting)
            {
                Text = Options.Lang[L.RESUME_FILE_TRANSFERS],
                Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.RESUME
            };
            var menu_server_local_rename = new RadioMenuItem(menu_server_local_setting)
            {
                Text = Options.Lang[L.RENAME],
                Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.RENAME
            };
            var menu_server_local_skip = new RadioMenuItem(menu_server_local_setting)
            {
                Text = Options.Lang[L.SKIP],
                Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.SKIP
            };
            var menu_local_server_setting = new RadioMenuItem
            {
                Text = Options.Lang[L.USE_SETTING_BEHAVIOR],
                Checked = TransferManager.Instance().LocalToServerAction == TargetExist.USE_SETTING
            };
            var menu_local_server_ask = new RadioMenuItem(menu_local_server_setting)
            {
                Text = Options.Lang[L.ASK],
                Checked = TransferManager.Instance().LocalToServerAction == TargetExist.ASK
            };
            var menu_local_server_overwrite = new RadioMenuItem(menu_local_server_setting)
            {
                Text = Options.Lang[L.OVERWRITE_DUPLICATE_FILES],
                Checked = TransferManager.Instance().LocalToServerAction == TargetExist.OVERWRITE
            };
            var menu_local_server_resume = new RadioMenuItem(menu_local_server_setting)
            {
                Text = Options.Lang[L.RESUME_FILE_TRANSFERS],
                Checked = TransferManager.Instance().LocalToServerAction == TargetExist.RESUME
            };
            var menu_local_server_rename = new RadioMenuItem(menu_local_server_setting)
            {
                Text = Options.Lang[L.RENAME],
                Checked = TransferManager.Instance().LocalToServerAction == TargetExist.RENAME
            };
            var menu_local_server_skip = new RadioMenuItem(menu_local_server_setting)
            {
                Text = Options.Lang[L.SKIP],
                Checked = TransferManager.Instance().LocalToServerAction == TargetExist.SKIP
            };
            var menu_server_server_setting = new RadioMenuItem
            {
                Text = Options.Lang[L.USE_SETTING_BEHAVIOR],
                Checked = TransferManager.Instance().ServerToServerAction == TargetExist.USE_SETTING
            };
            var menu_server_server_ask = new RadioMenuItem(menu_server_server_setting)
            {
                Text = Options.Lang[L.ASK],
                Checked = TransferManager.Instance().ServerToServerAction == TargetExist.ASK
            };
            var menu_server_server_overwrite = new RadioMenuItem(menu_server_server_setting)
            {
                Text = Options.Lang[L.OVERWRITE_DUPLICATE_FILES],
                Checked = TransferManager.Instance().ServerToServerAction == TargetExist.OVERWRITE
            };
            var menu_server_server_resume = new RadioMenuItem(menu_server_server_setting)
            {
                Text = Options.Lang[L.RESUME_FILE_TRANSFERS],
                Checked = TransferManager.Instance().ServerToServerAction == TargetExist.RESUME
            };
            var menu_server_server_rename = new RadioMenuItem(menu_server_server_setting)
            {
                Text = Options.Lang[L.RENAME],
                Checked = TransferManager.Instance().ServerToServerAction == TargetExist.RENAME
            };
            var menu_server_server_skip = new RadioMenuItem(menu_server_server_setting)
            {
                Text = Options.Lang[L.SKIP],
                Checked = TransferManager.Instance().ServerToServerAction == TargetExist.SKIP
            };

            // Each radio click writes its own TargetExist value to the matching direction on
            // TransferManager. The Opening handler re-reads these values, so changes made
            // elsewhere also show up in the checks.
            menu_server_local_setting.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToLocalAction = TargetExist.USE_SETTING;
            };
            menu_server_local_ask.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToLocalAction = TargetExist.ASK;
            };
            menu_server_local_overwrite.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToLocalAction = TargetExist.OVERWRITE;
            };
            menu_server_local_resume.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToLocalAction = TargetExist.RESUME;
            };
            menu_server_local_rename.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToLocalAction = TargetExist.RENAME;
            };
            menu_server_local_skip.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToLocalAction = TargetExist.SKIP;
            };
            menu_local_server_setting.Click += (sender, e) =>
            {
                TransferManager.Instance().LocalToServerAction = TargetExist.USE_SETTING;
            };
            menu_local_server_ask.Click += (sender, e) =>
            {
                TransferManager.Instance().LocalToServerAction = TargetExist.ASK;
            };
            menu_local_server_overwrite.Click += (sender, e) =>
            {
                TransferManager.Instance().LocalToServerAction = TargetExist.OVERWRITE;
            };
            menu_local_server_resume.Click += (sender, e) =>
            {
                TransferManager.Instance().LocalToServerAction = TargetExist.RESUME;
            };
            menu_local_server_rename.Click += (sender, e) =>
            {
                TransferManager.Instance().LocalToServerAction = TargetExist.RENAME;
            };
            menu_local_server_skip.Click += (sender, e) =>
            {
                TransferManager.Instance().LocalToServerAction = TargetExist.SKIP;
            };
            menu_server_server_setting.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToServerAction = TargetExist.USE_SETTING;
            };
            menu_server_server_ask.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToServerAction = TargetExist.ASK;
            };
            menu_server_server_overwrite.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToServerAction = TargetExist.OVERWRITE;
            };
            menu_server_server_resume.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToServerAction = TargetExist.RESUME;
            };
            menu_server_server_rename.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToServerAction = TargetExist.RENAME;
            };
            menu_server_server_skip.Click += (sender, e) =>
            {
                TransferManager.Instance().ServerToServerAction = TargetExist.SKIP;
            };

            // The click handler flips the setting, and the OneWay binding carries the new value
            // back to Checked. The binding never writes to the setting, so the click handler is
            // the only writer here.
            var menuPreserve = new CheckMenuItem { Text = Options.Lang[L.PRESERVE_DATE] };
            menuPreserve.Click += (sender, e) =>
            {
                Options.Setting.PreserveTimeStamps = !Options.Setting.PreserveTimeStamps;
            };
            menuPreserve.Bind(c => c.Checked, Options.Setting, t => t.PreserveTimeStamps, DualBindingMode.OneWay);
            _contextMenu.Items.Add(menuPreserve);
            // The six choices go into each submenu in the same order: use setting, ask, overwrite,
            // resume, rename, skip.
            subMenu_server_local.Items.Add(menu_server_local_setting);
            subMenu_server_local.Items.Add(menu_server_local_ask);
            subMenu_server_local.Items.Add(menu_server_local_overwrite);
            subMenu_server_local.Items.Add(menu_server_local_resume);
            subMenu_server_local.Items.Add(menu_server_local_rename);
            subMenu_server_local.Items.Add(menu_server_local_skip);
            subMenu_local_server.Items.Add(menu_local_server_setting);
            subMenu_local_server.Items.Add(menu_local_server_ask);
            subMenu_local_server.Items.Add(menu_local_server_overwrite);
            subMenu_local_server.Items.Add(menu_local_server_resume);
            subMenu_local_server.Items.Add(menu_local_server_rename);
            subMenu_local_server.Items.Add(menu_local_server_skip);
            subMenu_server_server.Items.Add(menu_server_server_setting);
            subMenu_server_server.Items.Add(menu_server_server_ask);
            subMenu_server_server.Items.Add(menu_server_server_overwrite);
            subMenu_server_server.Items.Add(menu_server_server_resume);
            subMenu_server_server.Items.Add(menu_server_server_rename);
            subMenu_server_server.Items.Add(menu_server_server_skip);

            var menuImport = new ButtonMenuItem { Text = Options.Lang[L.QUEUE_IMPORT] };
            var menuExport = new ButtonMenuItem { Text = Options.Lang[L.QUEUE_EXPORT] };
            menuImport.Click += (sender, e) =>
            {
                ImportQueue();
            };
            menuExport.Click += (sender, e) =>
            {
                ExportQueue();
            };
            // A separator keeps queue import and export apart from the transfer controls above it.
            _contextMenu.Items.AddSeparator();
            _contextMenu.Items.Add(menuImport);
            _contextMenu.Items.Add(menuExport);

            // Runs on every opening, so the menu reflects state at that moment rather than at
            // build time. Remove is enabled only while a row is selected. Start/Stop and Remove
            // All have three states. While transfers are active, the item reads Stop and both are
            // enabled. While items are queued but idle, it reads Start and both are enabled. With
            // an empty queue, it reads Start and both are disabled.
            _contextMenu.Opening += (sender, e) =>
            {
                if (gridview.SelectedRow == -1)
                {
                    menuRemoveSelected.Enabled = false;
                }
                else
                {
                    menuRemoveSelected.Enabled = true;
                }
                if (TransferManager.Instance().IsActive)
                {
                    menuProcess.Text = Options.Lang[L.STOP];
                    menuProcess.Enabled = true;
                    menuRemoveAll.Enabled = true;
                } else if (TransferManager.Instance().HasQueueItem)
                {
                    menuProcess.Text = Options.Lang[L.START];
                    menuProcess.Enabled = true;
                    menuRemoveAll.Enabled = true;
                }
                else
                {
                    menuProcess.Text = Options.Lang[L.START];
                    menuProcess.Enabled = false;
                    menuRemoveAll.Enabled = false;
                }
                // The radio checks are set again from TransferManager because its actions can
                // change without this menu.
                menu_server_local_setting.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.USE_SETTING;
                menu_server_local_ask.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.ASK;
                menu_server_local_overwrite.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.OVERWRITE;
                menu_server_local_resume.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.RESUME;
                menu_server_local_rename.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.RENAME;
                menu_server_local_skip.Checked = TransferManager.Instance().ServerToLocalAction == TargetExist.SKIP;
                menu_local_server_setting.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.USE_SETTING;
                menu_local_server_ask.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.ASK;
                menu_local_server_overwrite.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.OVERWRITE;
                menu_local_server_resume.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.RESUME;
                menu_local_server_rename.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.RENAME;
                menu_local_server_skip.Checked = TransferManager.Instance().LocalToServerAction == TargetExist.SKIP;
                menu_server_server_setting.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.USE_SETTING;
                menu_server_server_ask.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.ASK;
                menu_server_server_overwrite.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.OVERWRITE;
                menu_server_server_resume.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.RESUME;
                menu_server_server_rename.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.RENAME;
                menu_server_server_skip.Checked = TransferManager.Instance().ServerToServerAction == TargetExist.SKIP;

                // All labels are fetched again from Options.Lang, so a language change shows up
                // the next time the menu opens without rebuilding it. The Start/Stop label is left
                // out here because the branches above already set it.
                menuRemoveSelected.Text = Options.Lang[L.REMOVE];
                menuRemoveAll.Text = Options.Lang[L.REMOVE_ALL];
                menuPreserve.Text = Options.Lang[L.PRESERVE_DATE];
                subMenu_server_local.Text = Options.Lang[L.SERVER_LOCAL_FILE];
                subMenu_local_server.Text = Options.Lang[L.LOCAL_SERVER_FILE];
                subMenu_server_server.Text = Options.Lang[L.SERVER_SERVER_FILE];
                menu_server_local_setting.Text = Options.Lang[L.USE_SETTING_BEHAVIOR];
                menu_server_local_ask.Text = Options.Lang[L.ASK];
                menu_server_local_overwrite.Text = Options.Lang[L.OVERWRITE_DUPLICATE_FILES];
                menu_server_local_resume.Text = Options.Lang[L.RESUME_FILE_TRANSFERS];
                menu_server_local_rename.Text = Options.Lang[L.RENAME];
                menu_server_local_skip.Text = Options.Lang[L.SKIP];
                menu_local_server_setting.Text = Options.Lang[L.USE_SETTING_BEHAVIOR];
                menu_local_server_ask.Text = Options.Lang[L.ASK];
                menu_local_server_overwrite.Text = Options.Lang[L.OVERWRITE_DUPLICATE_FILES];
                menu_local_server_resume.Text = Options.Lang[L.RESUME_FILE_TRANSFERS];
                menu_local_server_rename.Text = Options.Lang[L.RENAME];
                menu_local_server_skip.Text = Options.Lang[L.SKIP];
                menu_server_server_setting.Text = Options.Lang[L.USE_SETTING_BEHAVIOR];
                menu_server_server_ask.Text = Options.Lang[L.ASK];
                menu_server_server_overwrite.Text = Options.Lang[L.OVERWRITE_DUPLICATE_FILES];
                menu_server_server_resume.Text = Options.Lang[L.RESUME_FILE_TRANSFERS];
                menu_server_server_rename.Text = Options.Lang[L.RENAME];
                menu_server_server_skip.Text = Options.Lang[L.SKIP];
                menuImport.Text = Options.Lang[L.QUEUE_IMPORT];
                menuExport.Text = Options.Lang[L.QUEUE_EXPORT];
            };

            // Attaching the menu to the grid is what macOS relies on, since OnCellClick does not
            // call Show there.
            gridview.ContextMenu = _contextMenu;
        }

        /// <summary>
        /// Splits the panel width evenly across the six columns with integer division. For example,
        /// 600 px gives 100 px each, and 605 px also gives 100 px each, leaving 5 px unused.
        /// </summary>
        public void SetColumnWidth()
        {
            foreach(var column in gridview.Columns)
            {
                column.Width = this.Width / gridview.Columns.Count();
            }
        }

        /// <summary>
        /// Acts only on the secondary button. If the row under the cursor is already selected, the
        /// whole multi-selection is kept so menu actions apply to all of it. Otherwise the
        /// selection is cleared and only that row is selected.
        /// </summary>
        public void OnCellClick(object sender, MouseEventArgs args)
        {
            if (args.Buttons == MouseButtons.Alternate)
            {
                var item = gridview.GetCellAt(args.Location).Item as TransferItem;
                // The row index comes from the item's position in DataStore. If no item is found,
                // IndexOf gives -1, so the selection is cleared and no row is selected.
                var index = gridview.DataStore.ToList().IndexOf(item);
                if (!gridview.SelectedRows.Contains(index))
                {
                    gridview.UnselectAll();
                    if (index != -1)
                    {
                        gridview.SelectRow(index);
                    }
                }
                // On platforms other than macOS, the menu is shown explicitly. This requires
                // _contextMenu to have been created in OnShown.
                if (Rush.DeviceOS != DeviceOS.DESKTOP_MAC)
                {
                    _contextMenu.Show();
                }
            }
        }
    }
}

/*
 * Shows the transfer manager's failed-item list in a sortable, multi-select grid and lets the user
 * reset, remove or export those items through TransferManager. The grid's DataStore is the
 * collection returned by GetFailedItems, so each action changes the manager's list and the grid
 * reads its rows from it. The context menu is built only in OnShown, and the right-click handler
 * needs it. The Delete key and the Remove menu item share one removal routine. Column headers come
 * from Options.Lang at construction and again whenever SetLanguage is called.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using Eto.Forms;
using Eto.Drawing;

using System.IO;

using FTPRushCore.Settings;
using FTPRushCore.Models;
using FTPRushCore;
using FTPRushCore.Transfer;

namespace FTPRushDesktop
{
    class FailedTransferView : Panel
    {
        GridView gridview;
        ContextMenu _contextMenu;

        /// <summary>
        /// Maps the item's transfer type to an embedded image resource name. Any type other than
        /// the three checked falls through to the upload-file image.
        /// </summary>
        public static string GetImage(TransferItem item)
        {
            if (item.TransferType == TransferType.DOWNLOAD_DIR)
            {
                return "FTPRushDesktop.Images.down_dir.png";
            }
            else if (item.TransferType == TransferType.DOWNLOAD_FILE)
            {
                return "FTPRushDesktop.Images.down_file.png";
            }
            else if (item.TransferType == TransferType.UPLOAD_DIR)
            {
                return "FTPRushDesktop.Images.up_dir.png";
            }
            return "FTPRushDesktop.Images.up_file.png";
        }

        public FailedTransferView()
        {
            gridview = new GridView();
            // Only this column uses a typed lambda binding. The other columns bind by
            // property-name strings, so renaming those TransferItem properties is not caught at
            // compile time.
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.File],
                DataCell = new ImageTextCell
                {
                    TextBinding = Binding.Property<TransferItem, string>(r => r.DisplayText)
                },
                Sortable = true
            });
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.Source],
                DataCell = new TextBoxCell("SourceName"),
                Sortable = true
            });
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.Target],
                DataCell = new TextBoxCell("TargetName"),
                Sortable = true
            });
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.Size],
                DataCell = new TextBoxCell("DisplaySize"),
                Sortable = true
            });
            gridview.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.Error],
                DataCell = new TextBoxCell("Error"),
                Sortable = true
            });

            // MouseDown rather than a cell event, so a right-click can fix the selection before
            // the menu opens.
            gridview.MouseDown += OnCellClick;

            gridview.AllowMultipleSelection = true;
            // The grid reads the manager's failed-item collection itself, not a copy made here.
            gridview.DataStore = TransferManager.Instance().GetFailedItems();
            gridview.KeyDown += Gridview_KeyDown;
            Content = gridview;

        }

        private void Gridview_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Keys.Delete)
            {
                DeleteSelected();
            }
        }

        /// <summary>
        /// Removes every selected item, then reselects a nearby row so that repeated deletes keep
        /// working from the keyboard.
        /// </summary>
        private void DeleteSelected()
        {
            // Finds the lowest selected index before removal, because the row that slides into
            // that position should be selected next.
            int row = gridview.SelectedRow;
            foreach (int selectedRow in gridview.SelectedRows)
            {
                if (selectedRow < row)
                {
                    row = selectedRow;
                }
            }
            // The selected items are collected into a list first, so the data store is not changed
            // while the selection is being read.
            List<TransferItem> list = new List<TransferItem>();
            foreach (var item in gridview.SelectedItems.ToList())
            {
                list.Add(item as TransferItem);
            }
            TransferManager.Instance().RemoveFailedItemRange(list);

            // Count is read after RemoveFailedItemRange has run. For example, removing rows 2 and
            // 5 of 8 leaves 6 rows, and row 2 is selected. Removing rows 6 and 7 of 8 leaves 6
            // rows; 6 is not below 6, so the last row, 5, is selected. An empty list selects
            // nothing.
            if (row < gridview.DataStore.Count())
            {
                gridview.SelectedRow = row;
            }
            else if (gridview.DataStore.Count() > 0)
            {
                gridview.SelectedRow = gridview.DataStore.Count() - 1;
            }
            // Puts focus back on the grid so Delete can be pressed again at once.
            gridview.Focus();
        }

        /// <summary>
        /// Builds the menu on show instead of in the constructor. _contextMenu stays null until
        /// this runs.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            CreateContextMenu();
        }

        /// <summary>
        /// The indexes must match the order in which the constructor adds the columns.
        /// </summary>
        public void SetLanguage()
        {
            gridview.Columns[0].HeaderText = Options.Lang[L.File];
            gridview.Columns[1].HeaderText = Options.Lang[L.Source];
            gridview.Columns[2].HeaderText = Options.Lang[L.Target];
            gridview.Columns[3].HeaderText = Options.Lang[L.Size];
            gridview.Columns[4].HeaderText = Options.Lang[L.Error];
        }
        public void ExportQueue()
        {
            var dialog = new SaveFileDialog();
            dialog.Filters.Add(new FileFilter("JSON files","json"));
            // Suggests a default name. The export only happens when the dialog returns Ok.
            dialog.FileName = "failed_queue.json";

            if (dialog.ShowDialog(this) == DialogResult.Ok)
            {
                TransferManager.Instance().ExportFailedQueue(dialog.FileName);
            }
        }
        public void CreateContextMenu()
        {
            _contextMenu = new ContextMenu();
            var menuResetSelected = new ButtonMenuItem { Text = Options.Lang[L.Reset] };
            var menuResetAll = new ButtonMenuItem { Text = Options.Lang[L.ResetAll] };
            var menuRemoveSelected = new ButtonMenuItem { Text = Options.Lang[L.Remove] };
            var menuRemoveAll = new ButtonMenuItem { Text = Options.Lang[L.RemoveAll] };
            var menuExport = new ButtonMenuItem { Text = Options.Lang[L.Export] };

            // Resets only the selected items. The manager receives them as one list.
            menuResetSelected.Click += (sender, e) =>
            {
                List<TransferItem> list = new List<TransferItem>();
                foreach (var item in gridview.SelectedItems.ToList())
                {
                    list.Add(item as TransferItem);
                }

                TransferManager.Instance().ResetFailedItemRange(list);
            };

            menuResetAll.Click += (sender, e) =>
            {
                TransferManager.Instance().ResetAllFaildItem();
            };

            menuRemoveSelected.Click += (sender, e) =>
            {
                DeleteSelected();
            };

            menuRemoveAll.Click += (sender, e) =>
            {
                TransferManager.Instance().RemoveAllFailedItem();
            };

            menuExport.Click += (sender, e) =>
            {
                ExportQueue();
            };

            _contextMenu.Items.Add(menuResetSelected);
            _contextMenu.Items.Add(menuResetAll);
            _contextMenu.Items.Add(menuRemoveSelected);
            _contextMenu.Items.Add(menuRemoveAll);
            _contextMenu.Items.Add(menuExport);


            // Enabled states are recomputed each time the menu opens. Items that need a selection
            // are disabled when SelectedRow is -1. Items that act on the whole list are disabled
            // when the store is empty.
            _contextMenu.Opening += (sender, e) =>
            {
                if(gridview.SelectedRow == -1)
                {
                    menuResetSelected.Enabled = false;
                    menuRemoveSelected.Enabled = false;
                }else
                {
                    menuResetSelected.Enabled = true;
                    menuRemoveSelected.Enabled = true;
                }

                if (gridview.DataStore.Count() > 0)
                {
                    menuResetAll.Enabled = true;
                    menuRemoveAll.Enabled = true;
                    menuExport.Enabled = true;
                }else
                {
                    menuResetAll.Enabled = false;
                    menuRemoveAll.Enabled = false;
                    menuExport.Enabled = false;
                }
            };
            gridview.ContextMenu = _contextMenu;
        }

        /// <summary>
        /// Splits the panel width evenly across the columns. For example, 503 px over 5 columns
        /// gives 100 px each, and integer division drops the remainder.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            int width = this.Width / gridview.Columns.Count();
            foreach (var column in gridview.Columns)
            {
                column.Width = width;
            }


        }

        public void OnCellClick(object sender, MouseEventArgs args)
        {
            if (args.Buttons == MouseButtons.Alternate)
            {
                // Finds the item under the pointer. IndexOf gives -1 when no item is found there.
                TransferItem item = gridview.GetCellAt(args.Location).Item as TransferItem;
                var index = gridview.DataStore.ToList().IndexOf(item);

                // A right-click inside the current selection keeps a multi-row selection. A
                // right-click on another row replaces the selection with that row. A click with no
                // matching item just clears the selection.
                if (!gridview.SelectedRows.Contains(index))
                {
                    gridview.UnselectAll();

                    if (index != -1)
                    {
                        gridview.SelectRow(index);
                    }
                }
                // On DeviceOS.MAC this explicit Show is skipped, which leaves the menu to the
                // grid's ContextMenu property set in CreateContextMenu.
                if (FTPRushCore.Rush.DeviceOS != FTPRushCore.DeviceOS.MAC)
                {
                    _contextMenu.Show();
                }
            }
        }
    }
}

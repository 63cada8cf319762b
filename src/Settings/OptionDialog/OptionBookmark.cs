/*
 * Builds the bookmark page of the options dialog, where the user lists, adds, edits, removes and
 * reorders name and path pairs. Generate copies each stored bookmark into _bookMarkList and binds
 * that list to a two-column grid. The button handlers and the double-click handler change the list
 * and then reassign it as the grid's DataStore so the grid redraws. The stored settings stay as
 * they are until Save replaces their whole bookmark collection with the list's contents, in the
 * list's current order. Generate must run before the other members, because it creates the grid
 * that they read.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;
using SettingOptions = FTPRushCore.Settings.Options;
using System.Collections.Generic;

namespace FTPRushDesktop.Settings.OptionDialog
{
    internal class OptionBookmark : Section
    {
        /// <summary>
        /// Created in Generate. Its SelectedRow is used directly as an index into _bookMarkList, so
        /// the code assumes grid rows and list items share one order.
        /// </summary>
        private GridView _gridView;
        /// <summary>
        /// The list holds copies of the settings' BookMark objects, so editing the name or path of
        /// an existing item changes the stored object only when Save runs.
        /// </summary>
        private List<BookMark> _bookMarkList = new List<BookMark>();

        public override void Save ()
        {
            // Clearing first and then re-adding makes the stored collection match the list
            // exactly, including deletions and the order set by the move buttons. For example, a
            // list reordered to C, A, B is stored as C, A, B.
            SettingOptions.Setting.BookMarks.Clear();
            foreach (var item in _bookMarkList) { SettingOptions.Setting.BookMarks.Add(item); }
            base.Save();
        }

        public override string GetText ()
        {
            return SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK];
        }

        public override Image GetImage ()
        {
            return Bitmap
                .FromResource("FTPRushDesktop.Images.folder.png")
                .WithSize(16, 16);
        }

        /// <summary>
        /// Opens the bookmark dialog prefilled with the selected row's name and path. It writes
        /// both values back to that same list item only when the dialog returns OK and neither
        /// field is empty. When no row is selected, SelectedRow is -1 and nothing happens. The edit
        /// button and a double-click on the grid both use this method.
        /// </summary>
        private void EditSelectRow ()
        {
            var selectedRow = _gridView.SelectedRow;
            if (selectedRow != -1)
            {
                var addBookmarkDialog = new AddBookmarkDialog(true);
                addBookmarkDialog.Title = SettingOptions.Lang[L.EDIT] + " " + SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK];
                addBookmarkDialog.Icon = Icon.FromResource("FTPRushDesktop.Images.edit.ico");
                addBookmarkDialog.Name = _bookMarkList[selectedRow].Name;
                addBookmarkDialog.Path = _bookMarkList[selectedRow].Path;
                addBookmarkDialog.ShowModal(OptionsDialog.OptionsWindow);

                if (addBookmarkDialog.ResultOK && addBookmarkDialog.Name != string.Empty && addBookmarkDialog.Path != string.Empty)
                {
                    _bookMarkList[selectedRow].Name = addBookmarkDialog.Name;
                    _bookMarkList[selectedRow].Path = addBookmarkDialog.Path;

                    // Reassigning the same list as the DataStore makes the grid show the changed
                    // values.
                    _gridView.DataStore = _bookMarkList;
                }
            }
        }

        /// <summary>
        /// Builds the page and fills _bookMarkList from the settings. It must run before Save or
        /// any handler, since they use _gridView and the list.
        /// </summary>
        public override Control Generate ()
        {
            _gridView = new GridView();
            // Each TextBoxCell names the BookMark property its column shows, Name in this one and
            // Path in the next.
            _gridView.Columns.Add(new GridColumn
            {
                HeaderText = SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK],
                DataCell = new TextBoxCell("Name"),
                Sortable = true
            });
            _gridView.Columns.Add(new GridColumn
            {
                HeaderText = SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK_PATH],
                DataCell = new TextBoxCell("Path"),
                Sortable = true
            });
            _gridView.Height = 360;
            _gridView.MouseDoubleClick += _gridView_MouseDoubleClick;

            _gridView.Columns[0].Width = 230;
            _gridView.Columns[1].Width = 230;

            foreach (BookMark bookmark in SettingOptions.Setting.BookMarks)
            {
                _bookMarkList.Add(new BookMark { Name = bookmark.Name, Path = bookmark.Path });
            }

            _gridView.DataStore = _bookMarkList;

            var btnAdd = new Button
            {
                ToolTip = SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK_ADD],
                Image = Bitmap
                    .FromResource("FTPRushDesktop.Images.button_add.png")
                    .WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };

            btnAdd.Click += (object sender, EventArgs e) =>
                {
                    var addBookmarkDialog = new AddBookmarkDialog(true);
                    addBookmarkDialog.Title = SettingOptions.Lang[L.ADD] + " " + SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK];
                    addBookmarkDialog.Icon = Icon.FromResource("FTPRushDesktop.Images.add.ico");
                    addBookmarkDialog.ShowModal(OptionsDialog.OptionsWindow);

                    if (addBookmarkDialog.ResultOK && addBookmarkDialog.Name != string.Empty && addBookmarkDialog.Path != string.Empty)
                    {
                        // check if it already has this name
                        bool exists = false;
                        // Names are compared with ordinal, case-sensitive string equality. An
                        // added name that matches an existing one exactly overwrites that item's
                        // path instead of adding a row. For example, adding Home with /b when Home
                        // with /a exists leaves one Home with /b, while adding home creates a
                        // second row.
                        foreach(var item in _bookMarkList)
                        {
                            if (item.Name == addBookmarkDialog.Name)
                            {
                                item.Path = addBookmarkDialog.Path;
                                exists = true;
                                break;
                            }
                        }

                        if (!exists)
                        {
                            _bookMarkList.Add(new BookMark
                            {
                                Name = addBookmarkDialog.Name,
                                Path = addBookmarkDialog.Path
                            });
                        }

                        _gridView.DataStore = _bookMarkList;
                    }
                };

            var btnEdit = new Button
            {
                ToolTip = SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK_EDIT],
                Image = Bitmap
                    .FromResource("FTPRushDesktop.Images.button_edit.png")
                    .WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };

            btnEdit.Click += (object sender, EventArgs e) =>
            {
                this.EditSelectRow();
            };

            var btnDelete = new Button
            {
                ToolTip = SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK_REMOVE],
                Image = Bitmap
                    .FromResource("FTPRushDesktop.Images.button_delete.png")
                    .WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };

            btnDelete.Click += (object sender, EventArgs e) =>
            {
                var selectedRow = _gridView.SelectedRow;
                // The count check keeps RemoveAt from running on an empty list.
                if (selectedRow != -1 && _bookMarkList.Count != 0)
                {
                    _bookMarkList.RemoveAt(selectedRow);
                    _gridView.DataStore = _bookMarkList;
                }
            };

            var btnMoveUp = new Button
            {
                ToolTip = SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK_MOVEUP],
                Image = Bitmap
                    .FromResource("FTPRushDesktop.Images.button_up.png")
                    .WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };

            btnMoveUp.Click += (object sender, EventArgs e) =>
            {
                int index = _gridView.SelectedRow;
                // Row 0 cannot move up, and the index must lie inside the list. For example, index
                // 2 of A, B, C takes out C and reinserts it at index 1, giving A, C, B.
                if (index != -1 && index != 0 && index < _bookMarkList.Count)
                {
                    BookMark item = _bookMarkList[index];
                    _bookMarkList.RemoveAt(index);
                    _bookMarkList.Insert(index - 1, item);
                    _gridView.DataStore = _bookMarkList;
                }
            };

            var btnMoveDown = new Button
            {
                ToolTip = SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK_MOVEDOWN],
                Image = Bitmap
                    .FromResource("FTPRushDesktop.Images.button_down.png")
                    .WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };

            btnMoveDown.Click += (object sender, EventArgs e) =>
            {
                var index = _gridView.SelectedRow;
                // The last row cannot move down. With three items only indexes 0 and 1 pass, and
                // index 1 of A, B, C gives A, C, B.
                if (index != -1 && index < _bookMarkList.Count - 1)
                {
                    var item = _bookMarkList[index];
                    _bookMarkList.RemoveAt(index);
                    _bookMarkList.Insert(index + 1, item);
                    _gridView.DataStore = _bookMarkList;
                }
            };

            var stackLayoutButtons = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    new StackLayoutItem(btnAdd),
                    new StackLayoutItem(btnEdit),
                    new StackLayoutItem(btnDelete),
                    new StackLayoutItem(btnMoveUp),
                    new StackLayoutItem(btnMoveDown)
                }
            };

            DynamicLayout itemLayout = new DynamicLayout
            {
                Padding = new Padding(10)
            };

            // The null between the label and the button strip adds an empty cell, which separates
            // the two in that row.
            itemLayout.AddSeparateRow(
                new Label
                {
                    Text = SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK] + ":",
                    VerticalAlignment = VerticalAlignment.Center
                },
                null,
                stackLayoutButtons);

            itemLayout.AddRow(_gridView);

            // The page is a caption above a frame of OptionsDialog.RIGHT_WIDTH that holds the
            // label row and the grid.
            return new DynamicLayout
            {
                Rows =
                {
                    new Caption(SettingOptions.Lang[L.OPTIONS_SETTING_BOOKMARK],25),
                    new Frame(itemLayout, OptionsDialog.RIGHT_WIDTH)
                }
            };
        }

        private void _gridView_MouseDoubleClick (object sender, MouseEventArgs e)
        {
            EditSelectRow();
        }
    }
}

/*
 * Lets the user maintain a server's list of bookmark name and path pairs in a grid, working on a
 * private copy that replaces the server's bookmarks when Save runs. The add, edit, delete, move-up
 * and move-down buttons, plus double-click editing, all change the copied list. Each handler then
 * reassigns the list as the grid's DataStore, because a plain List raises no change notifications.
 * Adding a bookmark whose name matches an existing entry updates that entry's path instead of
 * appending a new row.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using FTPRushCore.Models;
using FTPRushDesktop.Settings.OptionDialog;
using FTPRushCore.Settings;
using Eto.Drawing;

namespace FTPRushDesktop.Settings.SiteManagerDialog
{
    class SiteBookmarkPage : SitePage
    {
        /// <summary>
        /// Working copy shown by the grid. Every handler uses the grid's SelectedRow directly as an
        /// index into this list.
        /// </summary>
        List<BookMark> _bookMarkList { get; set; } = new List<BookMark>();
        public SiteBookmarkPage(Server server) : base(server)
        {
            // With a null server the page starts with an empty list.
            if (server != null)
            {
                // The BookMark objects are copied too, so edits to Name or Path reach the server's
                // entries only when Save is called.
                foreach (var item in server.BookMarks)
                {
                    _bookMarkList.Add(new BookMark { Name = item.Name, Path = item.Path });
                }
            }

            // The TextBoxCell arguments bind each column to the Name and Path properties of
            // BookMark.
            var gridView = new GridView
            {
                Columns =
                {
                    new GridColumn {HeaderText = Options.Lang[L.Name], DataCell = new TextBoxCell("Name"), Sortable = true},
                    new GridColumn {HeaderText = Options.Lang[L.Path], DataCell = new TextBoxCell("Path"), Sortable = true}
                },
            };

            gridView.Columns[0].Width = 166;
            gridView.Columns[1].Width = 250;

            gridView.DataStore = _bookMarkList;

            // Double-click does the same as the edit button.
            gridView.MouseDoubleClick += (obj, e) =>
            {
                var selectedRow = gridView.SelectedRow;
                // SelectedRow is -1 when no row is selected, and then nothing happens.
                if (selectedRow != -1)
                {
                    var item = _bookMarkList[selectedRow];
                    // The dialog opens pre-filled with the selected entry's current values.
                    var addBookmarkDialog = new AddBookmarkDialog(false)
                    {
                        Name = item.Name,
                        Path = item.Path
                    };
                    addBookmarkDialog.Title = Options.Lang[L.Edit] + " " + Options.Lang[L.Bookmark];
                    addBookmarkDialog.Icon = Icon.FromResource("FTPRushDesktop.Images.edit.ico");
                    addBookmarkDialog.ShowModal(SiteManagerDialog.SiteManagerWindow);
                    // If the dialog is cancelled, the entry is left unchanged.
                    if (addBookmarkDialog.ResultOK)
                    {
                        // Unlike adding, editing does no name-match check, so two entries can end
                        // up with the same name.
                        _bookMarkList[selectedRow].Name = addBookmarkDialog.Name;
                        _bookMarkList[selectedRow].Path = addBookmarkDialog.Path;
                        gridView.DataStore = _bookMarkList;
                    }
                }
            };

            var label = new Label
            {
                Text = Options.Lang[L.Bookmark] + ":",
                VerticalAlignment = VerticalAlignment.Center
            };

            var buttonAdd = new Button()
            {
                ToolTip = Options.Lang[L.Add],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_add.png").WithSize(24, 24),
                Width = 30, Height = 30,
                BackgroundColor = Colors.Transparent
            };
            buttonAdd.Click += (sender, e) =>
            {
                var addBookmarkDialog = new AddBookmarkDialog(false);
                addBookmarkDialog.Title = Options.Lang[L.New] + " " + Options.Lang[L.Bookmark];
                addBookmarkDialog.Icon = Icon.FromResource("FTPRushDesktop.Images.add.ico");
                addBookmarkDialog.ShowModal(SiteManagerDialog.SiteManagerWindow);
                if (addBookmarkDialog.ResultOK) {
                    // Names are compared with case-sensitive string equality. For example, if the
                    // list holds "logs" with path /var/log and the user adds "logs" with /tmp,
                    // that entry's path becomes /tmp and the count stays the same. "Logs" would be
                    // appended as a new row instead.
                    var bExist = false;
                    foreach (var item in _bookMarkList)
                    {
                        if(item.Name == addBookmarkDialog.Name) {
                            item.Path = addBookmarkDialog.Path;
                            bExist = true;
                            break;
                        }
                    }
                    if(!bExist)
                    {
                        _bookMarkList.Add(new BookMark
                        {
                            Name = addBookmarkDialog.Name,
                            Path = addBookmarkDialog.Path
                        });
                    }
                    // Reassigned in both the update and append cases so the grid shows the new
                    // state.
                    gridView.DataStore = _bookMarkList;
                }
            };

            var buttonEdit = new Button()
            {
                ToolTip = Options.Lang[L.Edit],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_edit.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };
            buttonEdit.Click += (sender, e) =>
            {
                var selectedRow = gridView.SelectedRow;
                if (selectedRow != -1)
                {
                    var item = _bookMarkList[selectedRow];
                    var addBookmarkDialog = new AddBookmarkDialog(false) {
                        Name = item.Name,
                        Path = item.Path
                    };
                    addBookmarkDialog.Title = Options.Lang[L.Edit] + " " + Options.Lang[L.Bookmark];
                    addBookmarkDialog.Icon = Icon.FromResource("FTPRushDesktop.Images.edit.ico");
                    addBookmarkDialog.ShowModal(SiteManagerDialog.SiteManagerWindow);
                    if (addBookmarkDialog.ResultOK)
                    {
                        _bookMarkList[selectedRow].Name = addBookmarkDialog.Name;
                        _bookMarkList[selectedRow].Path = addBookmarkDialog.Path;
                        gridView.DataStore = _bookMarkList;
                    }
                }
            };

            var buttonDelete = new Button()
            {
                ToolTip = Options.Lang[L.Delete],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_delete.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };
            buttonDelete.Click += (sender, e) =>
            {
                var selectedRow = gridView.SelectedRow;
                if (selectedRow != -1)
                {
                    // The entry is removed at once, with no confirmation.
                    _bookMarkList.RemoveAt(selectedRow);
                    gridView.DataStore = _bookMarkList;
                }
            };

            var buttonUp = new Button()
            {
                ToolTip = Options.Lang[L.MoveUp],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_up.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };
            buttonUp.Click += (sender, e) =>
            {
                var selectedRow = gridView.SelectedRow;
                // Row 0 cannot move up. For example, with 3 entries and row 2 selected, the item
                // is removed and reinserted at index 1, so rows 1 and 2 swap places.
                if (selectedRow != -1 && selectedRow != 0 && selectedRow < _bookMarkList.Count)
                {
                    var item = _bookMarkList[selectedRow];
                    _bookMarkList.RemoveAt(selectedRow);
                    _bookMarkList.Insert(selectedRow - 1, item);
                    gridView.DataStore = _bookMarkList;
                }
            };


            var buttonDown = new Button()
            {
                ToolTip = Options.Lang[L.MoveDown],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_down.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };
            buttonDown.Click += (sender, e) =>
            {
                var selectedRow = gridView.SelectedRow;
                // The Count - 1 bound stops the last row from moving down. For example, with 3
                // entries and row 1 selected, the item is reinserted at index 2.
                if (selectedRow != -1 && selectedRow < _bookMarkList.Count - 1)
                {
                    var item = _bookMarkList[selectedRow];
                    _bookMarkList.RemoveAt(selectedRow);
                    _bookMarkList.Insert(selectedRow + 1, item);
                    gridView.DataStore = _bookMarkList;
                }
            };

            // The buttons are laid out side by side in the same order their handlers are defined.
            var buttonLayout = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Items = { buttonAdd, buttonEdit, buttonDelete, buttonUp, buttonDown }
            };

            // The null in the header row is a spacer that pushes the buttons to the right. The
            // grid, added with yscale, takes the remaining vertical space.
            Layout.BeginVertical(spacing: new Size(0, 0), yscale: true);
            Layout.AddSeparateRow(label, null, buttonLayout);
            Layout.Add(gridView, yscale: true);
            Layout.EndBeginVertical();
        }

        /// <summary>
        /// The server's bookmarks are cleared and refilled with the BookMark objects from the
        /// working copy, in grid order. After this, both lists share the same instances, so any
        /// later Name or Path edit on this page changes the server's entries directly, without
        /// another Save.
        /// </summary>
        public override void Save()
        {
            // When ServerItem is null, nothing is written and base.Save is not called.
            if (ServerItem != null)
            {
                ServerItem.BookMarks.Clear();
                foreach (var item in _bookMarkList)
                {
                    ServerItem.BookMarks.Add(item);
                }
                base.Save();
            }
        }
    }
}

/*
 * Edits a site's own list of file filters along with a flag for also applying the global filters.
 * The constructor copies the server's filters into a working list that backs a grid. The add, edit
 * and delete actions change only that working list and then rebind the grid. Save hands the
 * working list and the checkbox state to the server.
 */
using Eto.Forms;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushDesktop.Settings.OptionDialog;
using System.Collections.Generic;
using Eto.Drawing;

namespace FTPRushDesktop.Settings.SiteManagerDialog
{
    /// <summary>
    /// Site settings page for the site's own file filters, edited on a working copy as the options
    /// page edits the global list, and whether the global filters apply to the site as well.
    /// </summary>
    class SiteFileFilterPage :SitePage
    {
        /// <summary>
        /// Its checked state is saved to IncludeGlobalFileFilter.
        /// </summary>
        CheckBox checkBox;
        /// <summary>
        /// The grid's data source; changes reach the server only through Save.
        /// </summary>
        List<RushFileFilter> _rushFileFilters { get; set; }

        public SiteFileFilterPage(Server server) : base(server)
        {
            // A new list is created, but it holds the same filter objects as the server's list, so
            // adding or removing rows leaves the server's list unchanged until Save.
            _rushFileFilters = server != null ? new List<RushFileFilter>(server.FileFilters) : new List<RushFileFilter>();
            // With no server the checkbox starts checked.
            checkBox = new CheckBox
            {
                Text = Options.Lang[L.IncludeGlobalFileFilter],
                Checked = server == null || server.IncludeGlobalFileFilter
            };

            // Paints each row's colour cell completely with the filter's colour, which is stored
            // as an ARGB integer.
            var drawCell = new DrawableCell();
            drawCell.Paint += (sender, e) =>
            {
                // Cells whose item is not a RushFileFilter are left unpainted.
                if (e.Item is RushFileFilter filter)
                {
                    e.Graphics.FillRectangle(Color.FromArgb(filter.Color), e.ClipRectangle);
                }
            };
            // The mask column binds to the property named "Mask" by name, and both columns are 208
            // pixels wide.
            var gridView = new GridView
            {
                Columns =
                {
                    new GridColumn { HeaderText = Options.Lang[L.FromMask], DataCell = new TextBoxCell("Mask"), Sortable = true, Width = 208 },
                    new GridColumn { HeaderText = Options.Lang[L.BackgroundColor], DataCell = drawCell, Width = 208 }
                },
                DataStore = _rushFileFilters
            };

            // Shared by the Edit button and a double-click; the slot is replaced only on OK.
            void EditSelectedRow()
            {
                // SelectedRow is -1 when nothing is selected, in which case nothing happens.
                var selectedRow = gridView.SelectedRow;
                if (selectedRow != -1)
                {
                    // The dialog receives the filter object already in the list rather than a copy
                    // made here.
                    var dialog = new AddFileFilterDialog { RushFileFilter = _rushFileFilters[selectedRow] };
                    dialog.Title = Options.Lang[L.Modify] + " " + Options.Lang[L.FileFilter];
                    dialog.Icon = Icon.FromResource("FTPRushDesktop.Images.edit.ico");
                    dialog.ShowModal(SiteManagerDialog.SiteManagerWindow);
                    if (dialog.ResultOK)
                    {
                        _rushFileFilters[selectedRow] = dialog.RushFileFilter;
                        // Reassigning the same list forces the grid to reload, since a plain List
                        // raises no change notifications.
                        gridView.DataStore = _rushFileFilters;
                    }
                }
            }
            // Double-clicking a row opens the same editor as the Edit button.
            gridView.MouseDoubleClick += (obj, e) => EditSelectedRow();

            var buttonAdd = new Button
            {
                ToolTip = Options.Lang[L.Add],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_add.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };
            buttonAdd.Click += (sender, e) =>
            {
                // A new filter is appended to the end of the working list only if the dialog
                // closes with OK.
                var dialog = new AddFileFilterDialog();
                dialog.Title = Options.Lang[L.New] + " " + Options.Lang[L.FileFilter];
                dialog.Icon = Icon.FromResource("FTPRushDesktop.Images.add.ico");
                dialog.ShowModal(SiteManagerDialog.SiteManagerWindow);
                if (dialog.ResultOK)
                {
                    _rushFileFilters.Add(dialog.RushFileFilter);
                    gridView.DataStore = _rushFileFilters;
                }
            };

            var buttonEdit = new Button
            {
                ToolTip = Options.Lang[L.Edit],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_edit.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };
            buttonEdit.Click += (sender, e) => EditSelectedRow();

            var buttonDelete = new Button
            {
                ToolTip = Options.Lang[L.Delete],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_delete.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };
            buttonDelete.Click += (sender, e) =>
            {
                // Removes the selected row from the working list right away, with no confirmation;
                // nothing happens without a selection.
                var selectedRow = gridView.SelectedRow;
                if (selectedRow != -1)
                {
                    _rushFileFilters.RemoveAt(selectedRow);
                    gridView.DataStore = _rushFileFilters;
                }
            };

            var buttonLayout = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Items = { buttonAdd, buttonEdit, buttonDelete }
            };

            // The page's single vertical section scales vertically so the grid can fill the
            // remaining height.
            Layout.BeginVertical(spacing: new Size(0, 0), yscale: true);
            Layout.AddRow(checkBox);
            // The null cell between the label and the buttons takes up the free width, which
            // pushes the buttons to the right edge.
            Layout.AddSeparateRow(new Label { Text = Options.Lang[L.FileFilter] + ":", VerticalAlignment = VerticalAlignment.Center }, null, buttonLayout);
            Layout.Add(gridView, yscale: true);
            Layout.EndBeginVertical();
        }

        public override void Save()
        {
            if (ServerItem != null)
            {
                ServerItem.IncludeGlobalFileFilter = checkBox.Checked.Value;
                // Assigns the working list itself, not a copy, so the server ends up holding the
                // same list object as the grid.
                ServerItem.FileFilters = _rushFileFilters;
            }
        }
    }
}

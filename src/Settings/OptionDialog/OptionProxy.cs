/*
 * Edits the list of proxy servers, which one is in use, and whether local addresses bypass the
 * proxy. Generate copies the stored servers into the working list _proxyServers. The add, edit and
 * delete buttons and a grid double-click change that list, then call SetControl to rebuild the
 * drop-down and rebind the grid. Save hands the working list, the drop-down index and the checkbox
 * state to Options.Setting.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;

namespace FTPRushDesktop.Settings.OptionDialog
{
    internal class OptionProxy : Section
    {
        /// <summary>
        /// Item 0 of this drop-down is always the "no proxy" entry, so drop-down index i above 0
        /// stands for _proxyServers[i - 1].
        /// </summary>
        private DropDown comboxProxy;
        private CheckBox checkBox;
        private GridView gridView;
        /// <summary>
        /// A working list of proxies. Adds, edits and deletes change only this list until Save
        /// assigns it to Options.Setting.ProxyServers.
        /// </summary>
        private List<Proxy> _proxyServers;
        /// <summary>
        /// The drop-down index to restore after each rebuild. It is taken from settings in Generate
        /// and updated by the button handlers.
        /// </summary>
        private int _selectedIndex;

        public override void Save()
        {
            // The stored index is the drop-down index, not a list index. For example, with two
            // proxies, picking the second stores 2, and 0 means no proxy.
            Options.Setting.ProxyServers = _proxyServers;
            Options.Setting.ProxyServerIndex = comboxProxy.SelectedIndex;
            // Checked is a nullable bool. Generate sets it from a stored bool first, so it holds a
            // value by the time Save runs.
            Options.Setting.ByPassLocalAddress = checkBox.Checked.Value;
            base.Save();
        }

        public override Image GetImage()
        {
            return Bitmap.FromResource("FTPRushDesktop.Images.proxy.png").WithSize(16, 16);
        }

        public override string GetText()
        {
            return Options.Lang[L.ProxySettings];
        }

        /// <summary>
        /// Clears and refills the drop-down in list order, then restores _selectedIndex. The order
        /// matters: setting the index before the items exist would point past the end.
        /// </summary>
        private void SetControl()
        {
            comboxProxy.Items.Clear();
            comboxProxy.Items.Add(new ListItem { Text = Options.Lang[L.NotUseProxy] });
            foreach (var item in _proxyServers)
            {
                comboxProxy.Items.Add(new ListItem { Text = item.Name });
            }
            comboxProxy.SelectedIndex = _selectedIndex;
            // Rebinds the grid to the same list object, so the grid shows the latest adds, edits
            // and removals.
            gridView.DataStore = _proxyServers;
        }

        public override Control Generate()
        {
            // Copies the stored entries into the working list rather than keeping the stored list
            // itself.
            foreach (var item in Options.Setting.ProxyServers)
            {
                _proxyServers.Add(item);
            }
            _selectedIndex = Options.Setting.ProxyServerIndex;
            checkBox.Checked = Options.Setting.ByPassLocalAddress;

            DynamicLayout layout = new DynamicLayout
            {
                Padding = new Padding(10),
                DefaultSpacing = new Size(10, 10)
            };

            Label bypassLabel = new Label { Text = Options.Lang[L.LocalAddressNotUseProxy] + ":", VerticalAlignment = VerticalAlignment.Center };
            Label proxyLabel = new Label { Text = Options.Lang[L.ProxyServer] + ":", VerticalAlignment = VerticalAlignment.Center };

            Button add = new Button {
                ToolTip = Options.Lang[L.Add],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_add.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };

            add.Click += (sender, e) =>
            {
                var dialog = new AddProxyDialog(null);
                dialog.Title = Options.Lang[L.DialogAdd] + " " + Options.Lang[L.ProxySettings];
                dialog.ShowModal(OptionsDialog.OptionsWindow);
                // The new proxy is kept only when the dialog was confirmed and both Name and Host
                // are non-empty. Otherwise it is dropped, but the controls are still rebuilt.
                if (dialog.ResultOK && dialog.Proxy.Name!= string.Empty && dialog.Proxy.Host!= string.Empty)
                {
                    _proxyServers.Add(dialog.Proxy);
                }
                // The drop-down is rebuilt with the user's current pick, not the stored one.
                _selectedIndex = comboxProxy.SelectedIndex;
                SetControl();
            };

            Button edit = new Button {
                ToolTip = Options.Lang[L.Edit],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_edit.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };

            edit.Click += (sender, e) =>
            {
                EditSelectedRow();
            };

            Button delete = new Button {
                ToolTip = Options.Lang[L.Delete],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_delete.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent
            };

            delete.Click += (sender, e) =>
            {
                // SelectedRow is -1 when no grid row is selected, so the click then does nothing.
                var index = gridView.SelectedRow;
                if (index != -1)
                {
                    _proxyServers.RemoveAt(index);
                    // Removing an entry shifts the drop-down positions of every later one, so the
                    // selection falls back to 0, the no-proxy entry.
                    _selectedIndex = 0;
                    SetControl();
                }
            };

            StackLayout panel = new StackLayout
            {
                Orientation = Orientation.Horizontal
            };

            panel.Items.Add(add);
            panel.Items.Add(edit);
            panel.Items.Add(delete);

            // The text cells bind by property name to Name, Host and Type on each Proxy in the
            // list.
            gridView.Columns.Add(new GridColumn { HeaderText = Options.Lang[L.Name], DataCell = new TextBoxCell("Name"), Sortable = true });
            gridView.Columns.Add(new GridColumn { HeaderText = Options.Lang[L.HostPort], DataCell = new TextBoxCell("Host"), Sortable = true });
            gridView.Columns.Add(new GridColumn { HeaderText = Options.Lang[L.Type], DataCell = new TextBoxCell("Type"), Sortable = true });
            gridView.Columns[0].Width = 166;
            gridView.Columns[1].Width = 166;
            gridView.Columns[2].Width = 125;

            gridView.MouseDoubleClick += (obj, e) =>
            {
                EditSelectedRow();
            };

            // The drop-down sits in its own row. Then a vertical block holds the bypass label and
            // button bar, the grid, and finally the checkbox row.
            layout.AddSeparateRow(proxyLabel, comboxProxy);
            layout.BeginVertical(null, new Size(0, 0), null, true);

            layout.AddSeparateRow(bypassLabel, null, panel);

            layout.Add(gridView, null, true);

            layout.EndBeginVertical(null, null, null, null);


            layout.AddRow(checkBox);

            this.SetControl();

            return new DynamicLayout
            {
                Rows =
                {
                    new Caption(Options.Lang[L.ProxySettings], 25),
                    new Frame(layout, OptionsDialog.RIGHT_WIDTH)
                }
            };
        }

        private void EditSelectedRow()
        {
            // Editing replaces the entry at the selected grid row with the dialog's Proxy. A
            // cancelled dialog leaves the list and controls unchanged.
            var index = gridView.SelectedRow;
            if (index != -1)
            {
                var dialog = new AddProxyDialog(_proxyServers[index]);
                dialog.Title = Options.Lang[L.DialogEdit] + " " + Options.Lang[L.ProxySettings];
                dialog.ShowModal(OptionsDialog.OptionsWindow);
                if (dialog.ResultOK)
                {
                    _proxyServers[index] = dialog.Proxy;
                    // Keeps the user's current drop-down choice across the rebuild, so a renamed
                    // proxy stays selected.
                    _selectedIndex = comboxProxy.SelectedIndex;
                    SetControl();
                }
            }
        }

        /// <summary>
        /// Creates the controls up front, so Generate and Save can fill and read them.
        /// CONTROL_HEIGHT is read here, so it must already be set.
        /// </summary>
        public OptionProxy()
        {
            comboxProxy = new DropDown
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            checkBox = new CheckBox
            {
                Text = Options.Lang[L.ByPassLocalAddress]
            };
            gridView = new GridView();
            _proxyServers = new List<Proxy>();
        }
    }
}

/*
 * Manages the list of SFTP private key files shown in the options dialog. Generate copies
 * Options.Setting.SFTPKeyFiles into a working list bound to a grid, the add and delete buttons
 * edit that list, and Save replaces the settings list with its contents before base.Save runs. A
 * key is added only after SSH.NET's PrivateKeyFile has opened it with the given password, so an
 * unreadable file or a wrong password shows an error instead of being stored.
 */
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;
using Eto.Drawing;
using Orientation = Eto.Forms.Orientation;
using System.Collections.Generic;
using Eto.Forms;
using Renci.SshNet;

namespace FTPRushDesktop.Settings.OptionDialog
{
    class OptionSFTP : Section
    {
        private GridView _gridView;
        /// <summary>
        /// Working copy that the buttons edit; the settings list is not touched until Save.
        /// </summary>
        private List<SFTPKeyFile> _sftpFileList = new List<SFTPKeyFile>();
        public OptionSFTP()
        {
        }

        #region Save Setting
        public override void Save()
        {
            // Clearing first makes the settings list mirror the working list exactly, so deletions
            // made in the grid are saved too.
            Options.Setting.SFTPKeyFiles.Clear();
            foreach (var keyfile in _sftpFileList)
            {
                Options.Setting.SFTPKeyFiles.Add(keyfile);
            }

            base.Save();
        }
        #endregion
        #region Defind Base Setting
        public override string GetText()
        {
            return "SFTP " + Options.Lang[L.Protocol];
        }

        public override Image GetImage()
        {
            return Bitmap.FromResource("FTPRushDesktop.Images.sftp.png").WithSize(16, 16);
        }
        #endregion
        #region Ganarate Layout

        public override Eto.Forms.Control Generate()
        {

            _gridView = new GridView();


            // The text cell binds to each item's Path property by name.
            _gridView.Columns.Add(new GridColumn
            {
                HeaderText = Options.Lang[L.Path],
                DataCell = new TextBoxCell("Path"),
                Sortable = true,
            });

            _gridView.Columns[0].Width = 400;

            _gridView.Height = 360;

            foreach (var keyfile in Options.Setting.SFTPKeyFiles)
            {
                _sftpFileList.Add(keyfile);
            }
            // The grid shows the list itself, and changes to the list appear once DataStore is
            // assigned again.
            _gridView.DataStore = _sftpFileList;

            var buttonAdd = new Eto.Forms.Button()
            {
                ToolTip = Options.Lang[L.Add],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_add.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent,
            };
            buttonAdd.Click += (sender, e) =>
            {
                var dialog = new AddSFTPKeyFileDialog
                {
                    Title = Options.Lang[L.SFTPAddKeyfile],
                    Icon = Eto.Drawing.Icon.FromResource("FTPRushDesktop.Images.add.ico")
                };
                dialog.ShowModal(OptionsDialog.OptionsWindow);
                // Runs only when the dialog was confirmed and a path was entered; cancelling or
                // leaving the path empty adds nothing.
                if (dialog.ResultOK && dialog.Path != string.Empty)
                {
                    bool isExist = false;
                    // The duplicate check is an exact string compare on Path, so the same file
                    // written with a different path string counts as new.
                    foreach (var k in _sftpFileList)
                    {
                        if (k.Path == dialog.Path)
                        {
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                    {
                        try
                        {
                            // The constructed key is thrown away; building it only checks that the
                            // file opens with this password, and any exception skips the Add below
                            // and shows its message.
                            new PrivateKeyFile(dialog.Path, dialog.Password);
                            _sftpFileList.Add(new SFTPKeyFile() { Password = dialog.Password, Path = dialog.Path });
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(ex.Message, MessageBoxType.Error);
                        }

                    }
                    // Reassigning DataStore makes the grid read the list again, since List<T>
                    // raises no change events.
                    _gridView.DataStore = _sftpFileList;
                }
            };
            var buttonDelete = new Eto.Forms.Button()
            {
                ToolTip = Options.Lang[L.Delete],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.button_delete.png").WithSize(24, 24),
                Width = 30,
                Height = 30,
                BackgroundColor = Colors.Transparent,
            };
            buttonDelete.Click += (sender, e) =>
            {
                int row = _gridView.SelectedRow;
                // SelectedRow is -1 when nothing is selected, and the count check keeps a removal
                // from running on an empty list.
                if (row != -1 && _sftpFileList.Count != 0)
                {
                    _sftpFileList.RemoveAt(row);
                    _gridView.DataStore = _sftpFileList;
                }

            };
            StackLayout buttonLayout = new StackLayout { Orientation = Orientation.Horizontal };
            buttonLayout.Items.Add(buttonAdd);
            buttonLayout.Items.Add(buttonDelete);
            DynamicLayout layout = new DynamicLayout()
            {
                Padding = new Eto.Drawing.Padding(10)
            };
            // The null between the label and the buttons takes the spare width, pushing the
            // buttons to the right edge.
            layout.AddSeparateRow(new Label() { Text = Options.Lang[L.LocateKeyFileDescripte] + ":", VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, null, buttonLayout);
            layout.AddRow(_gridView);
            return new DynamicLayout()
            {
                Rows = {

                        new Caption("SFTP "+Options.Lang[L.Protocol],25),

                        new Frame(layout, OptionsDialog.RIGHT_WIDTH),
                    }
            };
        }
        #endregion
    }
}

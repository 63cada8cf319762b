/*
 * Edits a file filter: a mask with an optional regular-expression flag, a display colour, a scope
 * of folders, files or both, and three flags that skip transfer rules per direction. Callers
 * assign RushFileFilter to load an existing filter into the controls, show the dialog, check
 * ResultOK, and then read RushFileFilter, which builds a fresh object from the current control
 * state. The OK handler only refuses an empty mask. A new filter starts with all three skip boxes
 * ticked, the folder-and-file scope and the system text colour.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using System;

namespace FTPRushDesktop.Settings.OptionDialog
{
    /// <summary>
    /// 添加和编辑文件过滤器对话框
    /// </summary>
    public class AddFileFilterDialog : Dialog
    {
        private TextBox _textName;
        private CheckBox _checkRegex;
        private CheckBox _checkServerToServer;
        private CheckBox _checkLocalToServer;
        private CheckBox _checkServerToLocal;
        private ColorPicker _colorPicker;

        /// <summary>
        /// At most one of these three is checked at a time; the property maps them onto the three
        /// FileFilterScope values.
        /// </summary>
        private RadioButton _radioFolderAndFile;
        private RadioButton _radioFolder;
        private RadioButton _radioFile;

        /// <summary>
        /// 返回是否按了确定按钮
        /// </summary>
        public bool ResultOK { get; set; }

        /// <summary>
        /// 获取或者设置过滤器的对象
        /// </summary>
        public RushFileFilter RushFileFilter
        {
            get
            {
                // Each read builds a new RushFileFilter, so changes a caller makes to a returned
                // object do not reach the dialog, and the object given to the setter is never
                // modified.
                RushFileFilter result = new RushFileFilter();

                result.Mask = _textName.Text;
                // CheckBox.Checked is a nullable bool, so a null (indeterminate) state is read as
                // false.
                result.IsRegex = _checkRegex.Checked ?? false;
                // The colour is stored as a packed ARGB integer; the setter turns it back with
                // Color.FromArgb, so a filter's colour survives a load-and-read cycle unchanged.
                result.Color = _colorPicker.Value.ToArgb();

                // The radio buttons are tested in order and File is the fallback, so File is
                // returned whenever neither of the first two is checked.
                if (_radioFolderAndFile.Checked)
                {
                    result.FileFilterScope = FileFilterScope.FolderAndFile;
                }
                else if (_radioFolder.Checked)
                {
                    result.FileFilterScope = FileFilterScope.Folder;
                }
                else
                {
                    result.FileFilterScope = FileFilterScope.File;
                }

                result.SkipLocalToServer = _checkLocalToServer.Checked ?? false;
                result.SkipServerToLocal = _checkServerToLocal.Checked ?? false;
                result.SkipServerToServer = _checkServerToServer.Checked ?? false;

                return result;
            }
            set
            {
                // value must not be null, since its members are read straight away.
                _textName.Text = value.Mask;
                _checkRegex.Checked = value.IsRegex;
                _colorPicker.Value = Eto.Drawing.Color.FromArgb(value.Color);

                // Any scope other than FolderAndFile or Folder checks the File button, which
                // mirrors the getter's fallback.
                if (value.FileFilterScope == FileFilterScope.FolderAndFile)
                {
                    _radioFolderAndFile.Checked = true;
                }
                else if (value.FileFilterScope == FileFilterScope.Folder)
                {
                    _radioFolder.Checked = true;
                }
                else
                {
                    _radioFile.Checked = true;
                }

                _checkServerToServer.Checked = value.SkipServerToServer;
                _checkLocalToServer.Checked = value.SkipLocalToServer;
                _checkServerToLocal.Checked = value.SkipServerToLocal;
            }
        }

        public AddFileFilterDialog()
        {
            _textName = new TextBox()
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            _checkRegex = new CheckBox()
            {
                Text = Options.Lang[L.RegularExpression],
                Height = OptionsDialog.CONTROL_HEIGHT,
                Checked = false
            };

            // All three skip boxes start ticked, so a new filter skips transfer rules in every
            // direction unless the user clears them.
            _checkServerToServer = new CheckBox()
            {
                Text = Options.Lang[L.DoesNotUseTransmissionRulesInServerToServer],
                Height = OptionsDialog.CONTROL_HEIGHT,
                Checked = true
            };
            _checkLocalToServer = new CheckBox()
            {
                Text = Options.Lang[L.DoesNotUseTransmissionRulesInLocalToServer],
                Height = OptionsDialog.CONTROL_HEIGHT,
                Checked = true
            };
            _checkServerToLocal = new CheckBox()
            {
                Text = Options.Lang[L.DoesNotUseTransmissionRulesInServerToLocal],
                Height = OptionsDialog.CONTROL_HEIGHT,
                Checked = true
            };

            _colorPicker = new ColorPicker()
            {
                Height = OptionsDialog.CONTROL_HEIGHT,
                Value = SystemColors.ControlText
            };

            // FolderAndFile starts checked as the default scope for a new filter.
            _radioFolderAndFile = new RadioButton()
            {
                Text = Options.Lang[L.FolderAndFile],
                Checked = true,
                Height = OptionsDialog.CONTROL_HEIGHT
            };

            // Passing an existing radio button as the controller puts the new button into that
            // button's group, which makes the three scope choices mutually exclusive.
            _radioFolder = new RadioButton(_radioFolderAndFile)
            {
                Text = Options.Lang[L.Folder],
                Checked = false,
                Height = OptionsDialog.CONTROL_HEIGHT
            };

            _radioFile = new RadioButton(_radioFolder)
            {
                Text = Options.Lang[L.File],
                Checked = false,
                Height = OptionsDialog.CONTROL_HEIGHT
            };

            DynamicLayout layout = new DynamicLayout()
            {
                DefaultSpacing = new Size(10, 20),
                Padding = new Padding(20)
            };

            Label labelName = new Label()
            {
                Text = Options.Lang[L.MaskName] + ":",
                VerticalAlignment = VerticalAlignment.Center
            };
            Label labelColor = new Label()
            {
                Text = Options.Lang[L.FontColor] + ":",
                VerticalAlignment = VerticalAlignment.Center
            };

            // Both labels are set to the widest measured text plus 5 so the name box and the
            // colour picker line up; for measured widths 60 and 72, both labels become 77 wide.
            Label[] labels = new Label[] { labelName, labelColor };
            int width = 0;
            foreach (var item in labels)
            {
                width = Eto.Drawing.Size.Ceiling(item.Font.MeasureString(item.Text)).Width > width ?
                    Eto.Drawing.Size.Ceiling(item.Font.MeasureString(item.Text)).Width : width;
            }
            foreach (var item in labels)
            {
                item.Width = width + 5;
            }

            layout.AddSeparateRow(labelName, _textName);
            layout.AddSeparateRow(_checkRegex);
            layout.AddSeparateRow(labelColor, _colorPicker);

            layout.AddSeparateRow(new Controls.Line());

            DynamicLayout layoutLeft = new DynamicLayout()
            {
                DefaultSpacing = new Size(10, 10)
            };
            layoutLeft.AddRow(_radioFolderAndFile);
            layoutLeft.AddRow(_radioFolder);
            layoutLeft.AddRow(_radioFile);

            DynamicLayout layoutRight = new DynamicLayout()
            {
                DefaultSpacing = new Size(10, 10)
            };
            layoutRight.AddRow(_checkServerToServer);
            layoutRight.AddRow(_checkLocalToServer);
            layoutRight.AddRow(_checkServerToLocal);

            GroupBox groupLeft = new GroupBox()
            {
                Text = Options.Lang[L.TransferScope],
                Content = layoutLeft,
                Width = 200
            };
            GroupBox groupRight = new GroupBox()
            {
                Text = Options.Lang[L.SkipTransmissionRulesInTheClipboard],
                Content = layoutRight,
                Width = 200
            };

            // The scope group and the skip group sit side by side, each fixed at 200 wide.
            layout.AddSeparateRow(groupLeft, groupRight);

            Button buttonOK = new Button()
            {
                Text = Options.Lang[L.OK],
                Height = OptionsDialog.BUTTON_HEIGHT,
                Width = OptionsDialog.BUTTON_WIDTH,
                Image = ImageManager.Yes,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            Button buttonCancel = new Button()
            {
                Text = Options.Lang[L.Cancel],
                Height = OptionsDialog.BUTTON_HEIGHT,
                Width = OptionsDialog.BUTTON_WIDTH,
                Image = ImageManager.No,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            buttonOK.Click += (b, e) =>
            {
                // Only the mask is checked: null or empty text shows a message and keeps the
                // dialog open, and any other text is accepted.
                if (string.IsNullOrEmpty(_textName.Text))
                {
                    MessageBox.Show(this, Options.Lang[L.MaskNameIsEmpty]);
                    return;
                }

                // 返回ok
                ResultOK = true;
                this.Close();
            };
            buttonCancel.Click += (b, e) =>
            {
                ResultOK = false;
                this.Close();
            };
            // The null entries act as stretching spacers that centre the two buttons.
            layout.AddSeparateRow(null, buttonOK, buttonCancel, null);

            this.Content = layout;
            this.SetWindowLocation(500, 400);
        }

        /// <summary>
        /// Follows the same rule as the OK handler in the constructor: an empty mask keeps the
        /// dialog open, otherwise ResultOK becomes true before Close.
        /// </summary>
        private void buttonOK_Click(object b, EventArgs e)
        {
            if (string.IsNullOrEmpty(_textName.Text))
            {
                MessageBox.Show(this, Options.Lang[L.MaskNameIsEmpty]);
                return;
            }

            // 返回ok
            this.ResultOK = true;

            this.Close();
        }

        /// <summary>
        /// Sets ResultOK to false before closing, as the constructor's cancel handler does.
        /// </summary>
        private void buttonCancel_Click(object b, EventArgs e)
        {
            this.ResultOK = false;
            this.Close();
        }
    }
}

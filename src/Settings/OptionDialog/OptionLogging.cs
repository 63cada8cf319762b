/*
 * Builds the logging page of the options dialog, which controls whether log lines show a time,
 * whether the log also goes to a file, which file, and an optional size limit in MiB. Generate
 * loads the controls from SettingOptions.Setting and wires both checkboxes to SetControl, so
 * dependent controls are enabled or disabled as they change. It also calls SetControl once so that
 * the first view matches the stored state. Check validates the size limit text, and Save writes
 * every control back, parsing that text as a long.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;
using SettingOptions = FTPRushCore.Settings.Options;

namespace FTPRushDesktop.Settings.OptionDialog
{
    internal class OptionLogging : Section
    {
        private CheckBox _showTime;
        private CheckBox _logToFile;
        private CheckBox _checkLimitSize;

        private TextBox _textFileName;
        private TextBox _textLimitSize;
        private Button _button;
        private Label _label_file;
        private Label _label_Mib;

        /// <summary>
        /// Enables the file name box, browse button, file label and limit checkbox only while the
        /// log-to-file checkbox is checked. The limit box and MiB label also need the limit
        /// checkbox to be checked. Comparing the nullable Checked with true treats null as
        /// unchecked.
        /// </summary>
        private void SetControl ()
        {
            if (_logToFile.Checked == true)
            {
                _textFileName.Enabled = true;
                _button.Enabled = true;
                _checkLimitSize.Enabled = true;
                _label_file.Enabled = true;

                if (_checkLimitSize.Checked == true)
                {
                    _textLimitSize.Enabled = true;
                    _label_Mib.Enabled = true;
                }
                else
                {
                    _textLimitSize.Enabled = false;
                    _label_Mib.Enabled = false;
                }
            }
            else
            {
                _textFileName.Enabled = false;
                _button.Enabled = false;
                _textLimitSize.Enabled = false;
                _checkLimitSize.Enabled = false;
                _label_file.Enabled = false;
                _label_Mib.Enabled = false;
            }
        }

        public override bool Check ()
        {
            long limit;

            // The limit must parse as a long from 1 to 1000000, and this is checked even when the
            // limit or file logging is off. For example, 500 passes, while 0, 2000000 and abc
            // fail. On failure the method shows the allowed range, focuses the box and returns
            // false.
            if (!long.TryParse(_textLimitSize.Text, out limit) || limit < 1 || limit > 1000000)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow, SettingOptions.Lang[L.OPTIONS_UI_LIMITSIZE] + " :1-1000000", SettingOptions.Lang[L.OPTIONS_UI_ERROR],
                    MessageBoxType.Information);
                _textLimitSize.Focus();
                return false;
            }

            return true;
        }

        public override void Save ()
        {
            SettingOptions.Setting.ShowTimeLog = _showTime.Checked.Value;
            SettingOptions.Setting.LogToFile = _logToFile.Checked.Value;
            SettingOptions.Setting.LimitLogFile = _checkLimitSize.Checked.Value;
            SettingOptions.Setting.LogFileName = _textFileName.Text;
            // long.Parse throws on non-numeric text, so this line relies on Check having accepted
            // _textLimitSize.Text first.
            SettingOptions.Setting.LimitLogFileSize = long.Parse(_textLimitSize.Text);
            base.Save();
        }

        public override Control Generate ()
        {
            DynamicLayout layout = new DynamicLayout
            {
                DefaultSpacing = new Size(10, 10),
                Padding = new Padding(10)
            };

            _showTime = new CheckBox
            {
                Text = SettingOptions.Lang[L.OPTIONS_LOGGING_SHOWTIME],
                Checked = SettingOptions.Setting.ShowTimeLog
            };

            _logToFile = new CheckBox
            {
                Text = SettingOptions.Lang[L.OPTIONS_LOGGING_LOGTOFILE],
                Checked = SettingOptions.Setting.LogToFile
            };

            // Both checkboxes call SetControl whenever they change, so enabled states follow the
            // current checks.
            _logToFile.CheckedChanged += (object sender, EventArgs e) =>
            {
                SetControl();
            };

            _checkLimitSize = new CheckBox
            {
                Text = SettingOptions.Lang[L.OPTIONS_UI_LIMITSIZE] + ":",
                Checked = SettingOptions.Setting.LimitLogFile
            };

            _checkLimitSize.CheckedChanged += (object sender, EventArgs e) =>
            {
                SetControl();
            };

            _textFileName = new TextBox
            {
                Text = SettingOptions.Setting.LogFileName,
                Height = OptionsDialog.CONTROL_HEIGHT
            };

            _textLimitSize = new TextBox
            {
                Text = SettingOptions.Setting.LimitLogFileSize.ToString(),
                Height = OptionsDialog.CONTROL_HEIGHT
            };

            _label_file = new Label
            {
                Text = SettingOptions.Lang[L.OPTIONS_UI_LOGFILE] + ":",
                VerticalAlignment = VerticalAlignment.Center
            };

            _label_Mib = new Label
            {
                Text = "MiB",
                VerticalAlignment = VerticalAlignment.Center
            };

            _button = new Button
            {
                Image = Bitmap
                    .FromResource("FTPRushDesktop.Images.folder.png")
                    .WithSize(24, 24),
                Width = 30,
                Height = OptionsDialog.CONTROL_HEIGHT,
                BackgroundColor = SystemColors.ControlBackground,
                ImagePosition = ButtonImagePosition.Overlay
            };

            // The using declaration disposes the dialog when the handler returns. The chosen path
            // replaces the file name text only when the user confirms with OK.
            _button.Click += (object sender, EventArgs e) =>
            {
                using SaveFileDialog saveFileDialog = new SaveFileDialog();

                if (saveFileDialog.ShowDialog(null) == DialogResult.Ok)
                {
                    _textFileName.Text = saveFileDialog.FileName;
                }
            };

            var groupboxFile = new DynamicLayout
            {
                DefaultSpacing = new Size(-1, 0)
            };
            groupboxFile.BeginHorizontal();
            // With xscale, the file name box takes the spare width while the browse button keeps
            // its fixed size.
            groupboxFile.Add(_textFileName, xscale: true);
            groupboxFile.Add(_button, xscale: false);
            groupboxFile.EndHorizontal();

            layout.AddRow(_showTime);

            layout.AddRow(_logToFile);

            // The empty label, 10 wide, indents the file row and the limit row beneath the
            // log-to-file checkbox.
            layout.AddSeparateRow(new Label() { Width = 10 }, _label_file, groupboxFile);

            layout.AddSeparateRow(new Label() { Width = 10 }, _checkLimitSize, _textLimitSize, _label_Mib);

            layout.Add(null);

            // SetControl runs only after every control it touches exists, so the initial enabled
            // states match the loaded settings.
            SetControl();

            var groupbox = new Frame(layout, OptionsDialog.RIGHT_WIDTH);

            return new DynamicLayout
            {
                Rows =
                {
                    new Caption(SettingOptions.Lang[L.OPTIONS_SETTING_LOGGING],25),
                    groupbox
                }
            };
        }

        public override string GetText ()
        {
            return SettingOptions.Lang[L.OPTIONS_SETTING_LOGGING];
        }

        public override Image GetImage ()
        {
            return Bitmap
                .FromResource("FTPRushDesktop.Images.log.png")
                .WithSize(16, 16);
        }
    }
}

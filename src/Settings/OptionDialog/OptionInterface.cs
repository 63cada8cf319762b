/*
 * Builds the interface page of the options dialog, covering five log colors, the log font and the
 * unit style used for file sizes. Generate creates the pickers and radio buttons, loads them from
 * DesktopOptions.DesktopSettings and SettingOptions.Setting, and places them in two group boxes.
 * Save reads the same controls back, writing colors and font parts to the desktop settings and the
 * size choice to the core settings. Save relies on Generate having created the controls first.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;
using SettingOptions = FTPRushCore.Settings.Options;

namespace FTPRushDesktop.Settings.OptionDialog
{
    internal class OptionInterface : Section
    {
        private ColorPicker _commandColorPicker;
        private ColorPicker _respondColorPicker;
        private ColorPicker _errorColorPicker;
        private ColorPicker _statusColorPicker;
        private ColorPicker _backgroudColorPicker;
        private FontPicker _fontPicker;

        private RadioButton _byteRadio;
        private RadioButton _binaryRadio;
        private RadioButton _decimalRadio;

        public override void Save ()
        {
            // The radios form one group, so at most one is checked. Any state other than Byte or
            // Binary, including no radio checked, is saved as Decimal.
            if (_byteRadio.Checked)
            {
                SettingOptions.Setting.SizeType = SizeType.Byte;
            }
            else if (_binaryRadio.Checked)
            {
                SettingOptions.Setting.SizeType = SizeType.Binary;
            }
            else
            {
                SettingOptions.Setting.SizeType = SizeType.Decimal;
            }

            DesktopOptions.DesktopSettings.CommandColor = _commandColorPicker.Value;
            DesktopOptions.DesktopSettings.ResponseColor = _respondColorPicker.Value;
            DesktopOptions.DesktopSettings.StatusColor = _statusColorPicker.Value;
            DesktopOptions.DesktopSettings.ErrorColor = _errorColorPicker.Value;
            DesktopOptions.DesktopSettings.BackgroundColor = _backgroudColorPicker.Value;

            // The picked Font is split into family, size, style and decoration, the same four
            // values that Generate recombines into a Font.
            DesktopOptions.DesktopSettings.FontFamily = _fontPicker.Value.FamilyName;
            DesktopOptions.DesktopSettings.FontSize = _fontPicker.Value.Size;
            DesktopOptions.DesktopSettings.FontStyle = _fontPicker.Value.FontStyle;
            DesktopOptions.DesktopSettings.FontDecoration = _fontPicker.Value.FontDecoration;

            base.Save();
        }

        public override string GetText ()
        {
            return SettingOptions.Lang[L.OPTIONS_SETTING_INTERFACE];
        }

        public override Image GetImage ()
        {
            return Bitmap
                .FromResource("FTPRushDesktop.Images.interface.png")
                .WithSize(16, 16);
        }

        public override Control Generate ()
        {
            DynamicLayout itemLayout = new DynamicLayout
            {
                DefaultSpacing = new Size(10, 10),
                Padding = new Padding(10)
            };
            _commandColorPicker = new ColorPicker();
            _respondColorPicker = new ColorPicker();
            _errorColorPicker = new ColorPicker();
            _statusColorPicker = new ColorPicker();
            _backgroudColorPicker = new ColorPicker();
            _fontPicker = new FontPicker();


            _commandColorPicker.Value = DesktopOptions.DesktopSettings.CommandColor;
            _respondColorPicker.Value = DesktopOptions.DesktopSettings.ResponseColor;
            _errorColorPicker.Value = DesktopOptions.DesktopSettings.ErrorColor;
            _statusColorPicker.Value = DesktopOptions.DesktopSettings.StatusColor;
            _backgroudColorPicker.Value = DesktopOptions.DesktopSettings.BackgroundColor;
            // Rebuilds the font from the four stored parts that Save writes.
            _fontPicker.Value = new Font(DesktopOptions.DesktopSettings.FontFamily, DesktopOptions.DesktopSettings.FontSize, DesktopOptions.DesktopSettings.FontStyle,
                DesktopOptions.DesktopSettings.FontDecoration);

            itemLayout.AddRow(new Label { Text = SettingOptions.Lang[L.OPTIONS_COLOR_COMMAND] + ":", Width = 200 }, _commandColorPicker);
            itemLayout.AddRow(new Label { Text = SettingOptions.Lang[L.OPTIONS_COLOR_RESPONSE] + ":", Width = 200 }, _respondColorPicker);
            itemLayout.AddRow(new Label { Text = SettingOptions.Lang[L.OPTIONS_COLOR_ERROR] + ":", Width = 200 }, _errorColorPicker);
            itemLayout.AddRow(new Label { Text = SettingOptions.Lang[L.OPTIONS_COLOR_STATUS] + ":", Width = 200 }, _statusColorPicker);
            itemLayout.AddRow(new Label { Text = SettingOptions.Lang[L.OPTIONS_COLOR_BACKGROUND] + ":", Width = 200 }, _backgroudColorPicker);
            itemLayout.AddRow(new Label
            {
                Text = SettingOptions.Lang[L.OPTIONS_COLOR_LOG] + " " + SettingOptions.Lang[L.OPTIONS_FONT] + ":",
                Width = 200
            }, _fontPicker);

            itemLayout.Add(null);

            var grpFontColor = new GroupBox
            {
                Text = SettingOptions.Lang[L.OPTIONS_COLOR_LOG] + " " + SettingOptions.Lang[L.OPTIONS_COLOR],
                Content = itemLayout
            };

            DynamicLayout sizeLayout = new DynamicLayout
            {
                DefaultSpacing = new Size(10, 10),
                Padding = new Padding(10)
            };

            // Each radio starts checked only if it matches the stored SizeType. If none matches,
            // none is checked and Save would then store Decimal.
            _byteRadio = new RadioButton
            {
                Text = SettingOptions.Lang[L.OPTIONS_UI_SIZE_BYTE],
                Checked = (SettingOptions.Setting.SizeType == SizeType.Byte)
            };

            // Passing _byteRadio as the controller puts all three radios in one group, so checking
            // one clears the others.
            _binaryRadio = new RadioButton(_byteRadio)
            {
                Text = SettingOptions.Lang[L.OPTIONS_UI_SIZE_BINARY],
                Checked = (SettingOptions.Setting.SizeType == SizeType.Binary)
            };

            _decimalRadio = new RadioButton(_byteRadio)
            {
                Text = SettingOptions.Lang[L.OPTIONS_UI_SIZE_DECIMAL],
                Checked = (SettingOptions.Setting.SizeType == SizeType.Decimal)
            };

            sizeLayout.AddRow(_byteRadio);
            sizeLayout.AddRow(_binaryRadio);
            sizeLayout.AddRow(_decimalRadio);

            sizeLayout.Add(null);

            var grpSize = new GroupBox
            {
                Text = SettingOptions.Lang[L.OPTIONS_UI_SIZE],
                Content = sizeLayout
            };


            DynamicLayout mainLayout = new DynamicLayout
            {
                DefaultSpacing = new Size(10, 10),
                Padding = new Padding(10),
            };

            mainLayout.AddRow(grpFontColor);
            mainLayout.AddRow(grpSize);
            // The null row with yscale takes the spare height, so both group boxes stay at the top
            // of the page.
            mainLayout.Add(null, yscale: true);

            // The frame uses OptionsDialog.RIGHT_WIDTH, and the returned layout puts the page
            // caption above it.
            var groupbox = new Frame(mainLayout, OptionsDialog.RIGHT_WIDTH);

            return new DynamicLayout
            {
                Rows =
                {
                    new Caption(SettingOptions.Lang[L.OPTIONS_SETTING_INTERFACE], 25),
                    groupbox
                }
            };
        }
    }
}

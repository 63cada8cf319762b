/*
 * Provides the Transfer page of the options dialog: seven text boxes for transfer count, three
 * buffer sizes and three speed limits. Generate fills the boxes from Options.Setting, Check tests
 * each box against a fixed inclusive range and stops at the first bad one, and Save parses the
 * boxes back into the settings. Save uses int.Parse, so it depends on the boxes holding integers
 * such as those Check accepts, and all seven fields are null until Generate has run. The
 * constructor nests the file-exists options section beneath this page.
 */
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;
using Orientation = Eto.Forms.Orientation;
using Eto.Forms;
using FTPRushCore;

namespace FTPRushDesktop.Settings.OptionDialog
{
    class OptionTransfer : Section
    {

        /// <summary>
        /// Plain text boxes rather than steppers, so any text can be typed and the ranges are
        /// enforced only in Check.
        /// </summary>
        private TextBox _maxTransfer, _defaultBuffer, _maxBuffer, _minBuffer, _serverToLocalSpeedLimit, _localToServerSpeedLimit, _serverToServerSpeedLimit;
        public OptionTransfer()
        {
            Add(new OptionFileExist());
        }
        #region Save Setting
        /// <summary>
        /// Base sections save first; each box is then parsed with no range check of its own.
        /// </summary>
        public override void Save()
        {
            base.Save();
            
            // int.Parse throws on text such as "abc" or an empty box, inputs that Check reports
            // with a message instead of throwing.
            Options.Setting.TransferMaxNum = int.Parse(_maxTransfer.Text);
            Options.Setting.DefaultTransferBuffer = int.Parse(_defaultBuffer.Text);
            Options.Setting.MaxTransferBuffer = int.Parse(_maxBuffer.Text);
            Options.Setting.MinimumTransferBuffer = int.Parse(_minBuffer.Text);
            Options.Setting.ServerToLocalSpeedLimit = int.Parse(_serverToLocalSpeedLimit.Text);
            Options.Setting.LocalToServerSpeedLimit = int.Parse(_localToServerSpeedLimit.Text);
            Options.Setting.ServerToServerSpeedLimit = int.Parse(_serverToServerSpeedLimit.Text);


        }
        #endregion
        #region Check & Defind Base Setting
        /// <summary>
        /// Boxes are tested in display order and the first failure returns false, so only one error
        /// shows at a time and that box gets focus. Each test fails both when the text is not an
        /// integer and when it is out of range: for the transfer count, "0" and "101" fail while
        /// "50" passes.
        /// </summary>
        public override bool Check()
        {
            int value;
            if (!int.TryParse(_maxTransfer.Text, out value) || value < 1 || value > 100)
            {
                // The message appends the allowed range to the localized field name, giving the
                // transfer count label followed by " :1-100".
                MessageBox.Show(OptionsDialog.OptionsWindow, Options.Lang[L.MaxTransferVolume]+" :1-100", Options.Lang[L.Error]);
                _maxTransfer.Focus();
                return false;
            }
            // The default buffer range 100-1000 sits between the minimum buffer range 1-100 and
            // the maximum buffer range 1000-10000; the limits 100 and 1000 are shared, so a
            // minimum of 100 with a default of 100 both pass.
            if (!int.TryParse(_defaultBuffer.Text, out value)||value<100||value>1000)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow,Options.Lang[L.DefaultTransferBuffer] + " :100-1000", Options.Lang[L.Error]);
                _defaultBuffer.Focus();
                return false;
            }
            if (!int.TryParse(_maxBuffer.Text,out value) || value < 1000 || value > 10000)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow, Options.Lang[L.MaxTransferBuffer] + " :1000-10000", Options.Lang[L.Error]);
                _maxBuffer.Focus();
                return false;
            }
            if (!int.TryParse(_minBuffer.Text,out value) || value < 1 || value > 100)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow, Options.Lang[L.MinimumTransferBuffer] + " :1-100", Options.Lang[L.Error]);
                _minBuffer.Focus();
                return false;
            }
            // The three speed limits allow 0 through 1000000, the only ranges on this page that
            // include 0.
            if (!int.TryParse(_serverToLocalSpeedLimit.Text,out value) || value < 0 || value > 1000000)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow, Options.Lang[L.ServerToLocalSpeedLimit] + " :0-1000000", Options.Lang[L.Error]);
                _serverToLocalSpeedLimit.Focus();
                return false;
            }
            if(!int.TryParse(_localToServerSpeedLimit.Text, out value) || value < 0 || value > 1000000)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow, Options.Lang[L.LocalToServerSpeedLimit] + " :0-1000000", Options.Lang[L.Error]);
                _localToServerSpeedLimit.Focus();
                return false;
            }
            if (!int.TryParse(_serverToServerSpeedLimit.Text, out value) || value < 0 || value > 1000000)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow, Options.Lang[L.ServerToServerSpeedLimit] + " :0-1000000", Options.Lang[L.Error]);
                _serverToServerSpeedLimit.Focus();
                return false;
            }
            return true;
        }
        public override string GetText()
        {
            return Options.Lang[L.Transfer];
        }
        public override Eto.Drawing.Image GetImage()
        {
            return Eto.Drawing.Bitmap.FromResource("FTPRushDesktop.Images.transfer.png").WithSize(16, 16);
        }
        #endregion
        #region Ganarate Layout
        public override Control Generate()
        {
            var layout = new DynamicLayout()
            {
                Spacing = new Eto.Drawing.Size(10, 10),
                Padding = new Eto.Drawing.Padding(10),

            };
            // Each box shows the current setting as text, so an untouched page passes Check only
            // if the stored values already lie within the ranges.
            _maxTransfer = new TextBox()
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.TransferMaxNum.ToString(),
            };
            _defaultBuffer = new TextBox()
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.DefaultTransferBuffer.ToString(),
            };
            _maxBuffer = new TextBox()
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.MaxTransferBuffer.ToString(),
            };
            _minBuffer = new TextBox()
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.MinimumTransferBuffer.ToString(),
            };
            _serverToLocalSpeedLimit = new TextBox()
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.ServerToLocalSpeedLimit.ToString(),
            };
            _localToServerSpeedLimit = new TextBox()
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.LocalToServerSpeedLimit.ToString(),
            };
            _serverToServerSpeedLimit = new TextBox()
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.ServerToServerSpeedLimit.ToString(),
            };
            layout.AddRow(new Eto.Forms.Label() { Text = Options.Lang[L.MaxTransferVolume] + ":", Width = 300, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, _maxTransfer);
            layout.AddRow(new Eto.Forms.Label() { Text = Options.Lang[L.DefaultTransferBuffer] + ":", Width = 300, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, _defaultBuffer);
            layout.AddRow(new Eto.Forms.Label() { Text = Options.Lang[L.MaxTransferBuffer] + ":", Width = 300, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, _maxBuffer);
            layout.AddRow(new Eto.Forms.Label() { Text = Options.Lang[L.MinimumTransferBuffer] + ":", Width = 300, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, _minBuffer);
            layout.AddRow(new Eto.Forms.Label() { Text = Options.Lang[L.ServerToLocalSpeedLimit] + ":", Width = 300, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, _serverToLocalSpeedLimit);
            layout.AddRow(new Eto.Forms.Label() { Text = Options.Lang[L.LocalToServerSpeedLimit] + ":", Width = 300, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, _localToServerSpeedLimit);
            layout.AddRow(new Eto.Forms.Label() { Text = Options.Lang[L.ServerToServerSpeedLimit] + ":", Width = 300, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, _serverToServerSpeedLimit);
            // The null entry fills the leftover height, keeping the seven rows at the top.
            layout.Add(null);
            // Uses the same caption-and-frame wrapper as the Protocol and SFTP pages, sized to the
            // dialog's right-hand width.
            return new DynamicLayout()
            {
                Rows = {
                        new Caption(Options.Lang[L.Transfer],25),
                        new Frame(layout, OptionsDialog.RIGHT_WIDTH),
                    }
            };
        }
        #endregion
    }
}

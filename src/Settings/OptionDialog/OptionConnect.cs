/*
 * Shows and validates the connection page of the options dialog: four text boxes for the connect
 * timeout, data timeout, retry count and retry delay. Generate creates the boxes and fills them
 * from Options.Setting. Check parses and range-tests each box in turn, warns about the first bad
 * one and stops there. Save writes the parsed values back into Options.Setting. The constructor
 * also attaches an OptionProxy section through Add.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;

namespace FTPRushDesktop.Settings.OptionDialog
{
    internal class OptionConnect : Section
    {
        /// <summary>
        /// These four boxes are created only in Generate, so Check and Save read null fields unless
        /// Generate has already run.
        /// </summary>
        private TextBox _connectTimeout;
        private TextBox _dataTimeout;
        private TextBox _retries;
        private TextBox _delay;

        public OptionConnect()
        {
            // Passes a new proxy section to the inherited Add, so the proxy page is built and
            // saved through this section.
            Add(new OptionProxy());
        }

        /// <summary>
        /// Tests the boxes in a fixed order and returns false at the first failure, after warning
        /// and focusing that box. Later boxes are not checked on that pass.
        /// </summary>
        public override bool Check()
        {
            // TryParse fails on empty or non-numeric text and on values past int range, so all of
            // these take the warning branch. For example, "0" or "1001" fails, while "30" passes.
            if (!int.TryParse(_connectTimeout.Text, out int connecttimeout) || connecttimeout < 1 || connecttimeout > 1000)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow, Options.Lang[L.ConnectionTimeOut] + " :1-1000", Options.Lang[L.Warn],MessageBoxType.Information);
                _connectTimeout.Focus();
                return false;
            }

            if (!int.TryParse(_dataTimeout.Text, out int datatimeout) || datatimeout < 1 || datatimeout > 1000)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow, Options.Lang[L.DataConnectionTimeOut] + " :1-1000", Options.Lang[L.Warn],MessageBoxType.Information);
                _dataTimeout.Focus();
                return false;
            }

            // The retry count and retry delay accept 0, unlike the two timeouts. So "0" passes
            // here but is rejected above.
            if (!int.TryParse(_retries.Text, out int connectretry) || connectretry < 0 || connectretry > 1000)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow, Options.Lang[L.ConnectionRetryTimes] + " :0-1000", Options.Lang[L.Warn],MessageBoxType.Information);
                _retries.Focus();
                return false;
            }

            if (!int.TryParse(_delay.Text, out int connectdelay) || connectdelay < 0 || connectdelay > 1000)
            {
                MessageBox.Show(OptionsDialog.OptionsWindow, Options.Lang[L.ConnectionRetryDelay] + " :0-1000", Options.Lang[L.Warn],MessageBoxType.Information);
                _delay.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// int.Parse throws on text that Check would reject, so Save depends on Check having passed
        /// for this page.
        /// </summary>
        public override void Save()
        {
            base.Save();
            Options.Setting.ConnectionTimeOut = int.Parse(_connectTimeout.Text);
            Options.Setting.DataConnectionTimeOut = int.Parse(_dataTimeout.Text);
            Options.Setting.ConnectionRetryNum = int.Parse(_retries.Text);
            Options.Setting.ConnectionDelay = int.Parse(_delay.Text);
        }

        public override string GetText()
        {
            return Options.Lang[L.ConnectOption];
        }

        public override Image GetImage()
        {
            return Bitmap.FromResource("FTPRushDesktop.Images.connect.png").WithSize(16, 16);
        }

        public override Control Generate()
        {
            var layout = new DynamicLayout
            {
                Spacing = new Size(10, 10),
                Padding = new Padding(10)
            };

            // Each box starts from the current stored value, so reopening the dialog shows what
            // was last saved.
            _connectTimeout = new TextBox
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.ConnectionTimeOut.ToString()
            };
            _dataTimeout = new TextBox
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.DataConnectionTimeOut.ToString()
            };
            _retries = new TextBox
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.ConnectionRetryNum.ToString()
            };
            _delay = new TextBox
            {
                Height = 25,
                Width = 100,
                Text = Options.Setting.ConnectionDelay.ToString()
            };

            layout.AddRow(new Label { Text = Options.Lang[L.ConnectionTimeOut] + ":", Width = 300, VerticalAlignment = VerticalAlignment.Center }, _connectTimeout);
            layout.AddRow(new Label { Text = Options.Lang[L.DataConnectionTimeOut] + ":", Width = 300, VerticalAlignment = VerticalAlignment.Center }, _dataTimeout);
            layout.AddRow(new Label { Text = Options.Lang[L.ConnectionRetryTimes] + ":", Width = 300, VerticalAlignment = VerticalAlignment.Center }, _retries);
            layout.AddRow(new Label { Text = Options.Lang[L.ConnectionRetryDelay] + ":", Width = 300, VerticalAlignment = VerticalAlignment.Center }, _delay);
            // Adds a null row after the four fields. It soaks up the spare height, so the fields
            // stay grouped at the top.
            layout.Add(null);

            // Wraps the fields under a caption row inside a Frame of OptionsDialog.RIGHT_WIDTH,
            // the same wrapper the proxy page uses.
            return new DynamicLayout
            {
                Rows =
                {
                    new Caption(Options.Lang[L.ConnectOption], 25),
                    new Frame(layout, OptionsDialog.RIGHT_WIDTH)
                }
            };
        }
    }
}

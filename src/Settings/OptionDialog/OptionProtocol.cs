/*
 * Builds the Protocol page of the options dialog, with numeric steppers for connection timeout,
 * reconnection count and reconnection delay, and writes their values back to Options.Setting.
 * Generate creates the steppers from the current settings and Save reads them, so Generate has to
 * run before Save. The constructor nests the FTP options section under this page.
 */
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;
using Eto.Drawing;
using Orientation = Eto.Forms.Orientation;
using Eto.Forms;

namespace FTPRushDesktop.Settings.OptionDialog
{
    class OptionProtocol : Section
    {


        public OptionProtocol()
        {
            Add(new OptionFTP());
        }
        #region Save Setting
        /// <summary>
        /// The base section saves first, then each stepper value is copied into the settings; the
        /// cast to int drops any fraction of the stepper's double Value.
        /// </summary>
        public override void Save()
        {
            base.Save();

            Options.Setting.ConnectionTimeOut = (int)_timeout.Value;
            Options.Setting.ConnectionRetryNum = (int)_retries.Value;
            Options.Setting.ConnectionDelay = (int)_delay.Value;

        }
        #endregion
        #region Defind Base Setting
        public override string GetText()
        {
            return Options.Lang[L.Protocol];
        }

        public override Image GetImage()
        {
            return Bitmap.FromResource("FTPRushDesktop.Images.connect.png").WithSize(16, 16);
        }
        #endregion
        #region Ganarate Layout

        /// <summary>
        /// Created in Generate and read in Save; all three are null until Generate has run.
        /// </summary>
        private NumericStepper _timeout, _retries, _delay;



        public override Eto.Forms.Control Generate()
        {

            DynamicLayout layout = new DynamicLayout()
            {
                Spacing = new Eto.Drawing.Size(10, 10),
                Padding = new Eto.Drawing.Padding(10)
            };
            // The timeout range starts at 1 while retries and delay start at 0, so a timeout of
            // zero cannot be entered through the stepper.
            _timeout = new NumericStepper()
            {
                Height = 25,
                Width = 100,
                Value = Options.Setting.ConnectionTimeOut,
                MinValue = 1,
                MaxValue = 1000,
            };
            _retries = new NumericStepper()
            {
                Height = 25,
                Width = 100,
                Value = Options.Setting.ConnectionRetryNum,
                MinValue = 0,
                MaxValue = 1000,
            };
            _delay = new NumericStepper()
            {
                Height = 25,
                Width = 100,
                Value = Options.Setting.ConnectionDelay,
                MinValue = 0,
                MaxValue = 1000
            };

            layout.AddRow(new Label() { Text = Options.Lang[L.ConnectionTimeOut] + ":", Width = 300, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, _timeout);
            layout.AddRow(new Label() { Text = Options.Lang[L.ReconnectionTimes] + ":", Width = 300, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, _retries);
            layout.AddRow(new Label() { Text = Options.Lang[L.ReconnectionDelay] + ":", Width = 300, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }, _delay);

            // The null entry takes up the leftover height so the three rows stay together at the
            // top.
            layout.Add(null);


            return new DynamicLayout()
            {
                Rows = {

                        new Caption(Options.Lang[L.Protocol],25),

                        new Frame(layout, OptionsDialog.RIGHT_WIDTH),
                    }
            };
        }
        #endregion
    }
}

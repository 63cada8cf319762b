/*
 * Builds a modal about box showing the program version, a web link, credits for bundled libraries
 * and translators, and a live statistics panel. The constructor lays out an image on the left and
 * a column of headed sections on the right. It then starts a half-second System.Timers.Timer. The
 * timer's Elapsed handler marshals back to the UI thread and rebuilds the statistics text from the
 * site count, the start time kept on MainForm and the transfer counters on the TransferManager
 * singleton. The timer is disposed when the dialog closes, which ends the refreshes.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using FTPRushCore.Settings;
using FTPRushCore.Transfer;
using FTPRushDesktop.Controls;
using System;
using System.Timers;

namespace FTPRushDesktop
{
    class AboutDialog : Dialog
    {
        /// <summary>
        /// Holds the four-line statistics text; it is kept as a field so the timer callback can
        /// replace its Text after construction.
        /// </summary>
        private Label _statisticsArea;

        public AboutDialog()
        {
            Title = Options.Lang[L.About] + " FTP Rush";
            Width = 550;

            var link = new LinkButton { Text = "https://www.vendor.example" };
            // Hands the address to the platform through Application.Open rather than navigating
            // inside the dialog.
            link.Click += (s, e) => Eto.Forms.Application.Instance.Open("https://www.vendor.example");

            var versionLabel = new Label { Text = "FTP Rush " + Rush.GetFTPRushVersion() };
            StackLayout versionLayout = new StackLayout { Spacing = 3, Padding = new Padding(10, 0, 0, 10), Items = { versionLabel, link } };

            var librariesLabel = new Label { Text = "FluentFTP - Alex Harper\nSSH.Net - Sam Keller\nNewtonsoft.Json - Chris Lane", BackgroundColor = SystemColors.Control, Width = 340 };
            // Wrapping the label in a Drawable with a dark-gray background and 1-pixel padding
            // draws a thin border around the label's control-colored area; the contributors and
            // statistics boxes repeat the same pattern.
            var librariesFrame = new Drawable { Content = librariesLabel, BackgroundColor = Colors.DarkGray, Padding = new Padding(1, 1, 1, 1) };
            StackLayout librariesLayout = new StackLayout { Spacing = 0, Padding = new Padding(10, 0, 0, 10), Orientation = Orientation.Horizontal, Items = { librariesFrame }, VerticalContentAlignment = VerticalAlignment.Center };

            var contributorsLabel = new Label { Text = "German - Dana Frost\nDutch - Lee Morgan\nItalian - Pat Rivers and Kim Ellis", BackgroundColor = SystemColors.Control, Width = 340 };
            var contributorsFrame = new Drawable { Content = contributorsLabel, BackgroundColor = Colors.DarkGray, Padding = new Padding(1, 1, 1, 1) };
            StackLayout contributorsLayout = new StackLayout { Spacing = 0, Padding = new Padding(10, 0, 0, 10), Orientation = Orientation.Horizontal, Items = { contributorsFrame }, VerticalContentAlignment = VerticalAlignment.Center };

            _statisticsArea = new Label { BackgroundColor = SystemColors.Control, Width = 340 };
            // Filled once before the timer starts, so the panel has text on first show instead of
            // staying blank for the first 500 ms.
            SetStatisticsText();
            var statisticsFrame = new Drawable { Content = _statisticsArea, BackgroundColor = Colors.DarkGray, Padding = new Padding(1, 1, 1, 1) };
            StackLayout statisticsLayout = new StackLayout { Spacing = 0, Padding = new Padding(10, 0, 0, 10), Orientation = Orientation.Horizontal, Items = { statisticsFrame }, VerticalContentAlignment = VerticalAlignment.Center };


            DynamicLayout dynamicLayout = new DynamicLayout { Spacing = new Size(0, 5) };
            dynamicLayout.AddRow(new LabelLine(Options.Lang[L.Version]));
            dynamicLayout.AddRow(versionLayout);
            dynamicLayout.AddRow(new LabelLine(Options.Lang[L.OpenSourceLibraries]));
            dynamicLayout.AddRow(librariesLayout);
            dynamicLayout.AddRow(new LabelLine(Options.Lang[L.Contributors]));
            dynamicLayout.AddRow(contributorsLayout);
            dynamicLayout.AddRow(new LabelLine(Options.Lang[L.Statistics]));
            dynamicLayout.AddRow(statisticsLayout);
            // An empty final row takes up the leftover vertical space, so the sections above stay
            // packed at the top.
            dynamicLayout.AddRow();

            var aboutImageView = new ImageView { Image = Bitmap.FromResource("FTPRushDesktop.Images.about.png") };
            var drawable = new Drawable { Content = aboutImageView, BackgroundColor = Colors.DarkGray, Padding = 1 };
            Button okButton = new Button();
            okButton.Text = Options.Lang[L.OK];
            okButton.Image = ImageManager.Yes;
            okButton.Height = 32;
            okButton.Width = 98;
            okButton.BackgroundColor = Colors.Transparent;
            okButton.Flat = false;
            okButton.Click += (sender, e) => this.Close();


            var content = new DynamicLayout { Spacing = new Size(10, 10), Padding = new Padding(10) };
            {
                content.BeginVertical(spacing: new Size(10, 10));
                {
                    content.BeginHorizontal();
                    content.Add(drawable);
                    content.Add(dynamicLayout);
                    content.EndHorizontal();
                }
                content.EndVertical();

                content.BeginVertical();
                {
                    content.BeginHorizontal();
                    // A null control set to scale absorbs the row's spare width, pushing the OK
                    // button to the right edge.
                    content.Add(null, true);
                    content.Add(okButton);
                    content.EndHorizontal();
                }
                content.EndVertical();
            }

            this.Content = content;

            // Ticks every 500 ms on a thread-pool thread, not on the UI thread.
            System.Timers.Timer myTimer = new System.Timers.Timer(500);
            myTimer.Elapsed += OnUpdateTimerEvent;
            myTimer.Enabled = true;
            // Disposing on Closed stops the ticks, so no further label updates are queued once the
            // dialog is gone.
            Closed += (sender, e) => myTimer.Dispose();
        }

        private void OnUpdateTimerEvent(Object source, ElapsedEventArgs e)
        {
            // Elapsed runs off the UI thread, so the label update is queued onto the UI thread
            // with AsyncInvoke rather than set directly from the timer thread.
            Eto.Forms.Application.Instance.AsyncInvoke(() =>
            {
                SetStatisticsText();
            });
        }

        private void SetStatisticsText()
        {
            // Running time is the current time minus MainForm._startTime, formatted with escaped
            // colons; for example, a span of 1 h 5 min 9 s prints as 01:05:09.
            string statisticsLine1 = string.Format("{0}: {1}\t{2}: {3}", Options.Lang[L.Site_Number], SiteManager.SiteSetting.GetSiteCount(), Options.Lang[L.Running_time], (DateTime.Now - MainForm._startTime).ToString(@"hh\:mm\:ss"));
            // Each transfer line pairs a file count with a byte total rendered by FormatBytes,
            // both read from the TransferManager singleton; the three lines differ only in which
            // pair of counters they read.
            string statisticsLine2 = string.Format("{0} : {1}: {2}  {3}: {4}", Options.Lang[L.Local_to_Server], Options.Lang[L.Transfer_Successful], TransferManager.Instance().Server_Local_File, Options.Lang[L.Size], TransferManager.Instance().Server_Local_Size.FormatBytes());
            string statisticsLine3 = string.Format("{0} : {1}: {2}  {3}: {4}", Options.Lang[L.Server_to_Local], Options.Lang[L.Transfer_Successful], TransferManager.Instance().Local_Server_File, Options.Lang[L.Size], TransferManager.Instance().Local_Server_Size.FormatBytes());
            string statisticsLine4 = string.Format("{0} : {1}: {2}  {3}: {4}", Options.Lang[L.Server_to_Server], Options.Lang[L.Transfer_Successful], TransferManager.Instance().Server_Server_File, Options.Lang[L.Size], TransferManager.Instance().Server_Server_Size.FormatBytes());

            _statisticsArea.Text = statisticsLine1 + "\n" + statisticsLine2 + "\n" + statisticsLine3 + "\n" + statisticsLine4;
        }
    }
}

/*
 * Hosts the transfer panel: a tab control with its tabs at the bottom and four pages for queued,
 * successful, failed and skipped transfers, each page wrapping its own view. A 100 ms timer polls
 * the four lists of the TransferManager singleton. On the UI thread, it appends each list's count
 * to its tab title, or shows the bare title when the list is empty. SetLanguage, SetStyle and the
 * timer address the pages by index, so they rely on the pages staying in the order the constructor
 * adds them.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using FTPRushCore.Settings;
using FTPRushCore.Transfer;
using FTPRushDesktop.Settings;
using System.Timers;

namespace FTPRushDesktop
{
    public class BottomView : Panel
    {
        private QueuedFileView _queuedFileView;

        private FailedTransferView _failedTransferView;

        private SuccessfulTransferView _successfulTransferView;

        private SkippedTransferView _skippedTransferView;

        private TabControl tabControl;

        /// <summary>
        /// Polls ten times a second on a thread-pool thread; the constructor starts it.
        /// </summary>
        private System.Timers.Timer _tabCountTimer = new System.Timers.Timer(100);

        public BottomView()
        {
            tabControl = new TabControl();
            tabControl.TabPosition = DockPosition.Bottom;

            _queuedFileView = new QueuedFileView();
            _failedTransferView = new FailedTransferView();
            _successfulTransferView = new SuccessfulTransferView();
            _skippedTransferView = new SkippedTransferView();

            tabControl.Pages.Add(new TabPage() { Text = Options.Lang[L.Queued_Files], Content = _queuedFileView });
            tabControl.Pages.Add(new TabPage() { Text = Options.Lang[L.Successful_Transfers], Content = _successfulTransferView });
            tabControl.Pages.Add(new TabPage() { Text = Options.Lang[L.Failed_Transfers], Content = _failedTransferView });
            tabControl.Pages.Add(new TabPage() { Text = Options.Lang[L.Skipped_Files], Content = _skippedTransferView });

            Content = tabControl;

            // Must run after the pages are added, since it indexes Pages[0] through Pages[3].
            SetLanguage();
            SetStyle();

            _tabCountTimer.Elapsed += OnTimerEvent;
            _tabCountTimer.Enabled = true;
        }


        public void SetStyle()
        {
            // Picks the dark or blue resource folder from the theme setting; each icon is then
            // scaled to 16x16.
            var path = DesktopOptions.DesktopSettings.DarkTheme ? "FTPRushDesktop.Images.Dark." : "FTPRushDesktop.Images.Blue.";

            tabControl.Pages[0].Image = Bitmap.FromResource(path + "queue_transfer.png").WithSize(16, 16);
            tabControl.Pages[1].Image = Bitmap.FromResource(path + "queue_success.png").WithSize(16, 16);
            tabControl.Pages[2].Image = Bitmap.FromResource(path + "queue_fail.png").WithSize(16, 16);
            tabControl.Pages[3].Image = Bitmap.FromResource(path + "queue_skip.png").WithSize(16, 16);
        }

        private void OnTimerEvent(object source, ElapsedEventArgs e)
        {
            // Elapsed fires off the UI thread, so the tab text is changed inside AsyncInvoke.
            Eto.Forms.Application.Instance.AsyncInvoke(() =>
            {
                // Each list is fetched twice, once for the empty test and once for the count; for
                // example, three queued items give the localized queued title followed by " (3)".
                if (TransferManager.Instance().GetQueueItems().Count == 0)
                {
                    tabControl.Pages[0].Text = Options.Lang[L.Queued_Files];
                }
                else
                {
                    tabControl.Pages[0].Text = string.Format("{0} ({1})", Options.Lang[L.Queued_Files], TransferManager.Instance().GetQueueItems().Count);
                }

                if (TransferManager.Instance().GetSuccessfulItems().Count == 0)
                {
                    tabControl.Pages[1].Text = Options.Lang[L.Successful_Transfers];
                }
                else
                {
                    tabControl.Pages[1].Text = string.Format("{0} ({1})", Options.Lang[L.Successful_Transfers], TransferManager.Instance().GetSuccessfulItems().Count);
                }

                if (TransferManager.Instance().GetFailedItems().Count == 0)
                {
                    tabControl.Pages[2].Text = Options.Lang[L.Failed_Transfers];
                }
                else
                {
                    tabControl.Pages[2].Text = string.Format("{0} ({1})", Options.Lang[L.Failed_Transfers], TransferManager.Instance().GetFailedItems().Count);

                }
                if (TransferManager.Instance().GetSkippedItems().Count == 0)
                {
                    tabControl.Pages[3].Text = Options.Lang[L.Skipped_Files];
                }
                else
                {
                    tabControl.Pages[3].Text = string.Format("{0} ({1})", Options.Lang[L.Skipped_Files], TransferManager.Instance().GetSkippedItems().Count);
                }
            });
        }

        public void SetLanguage()
        {
            // Sets titles without counts; the next timer tick adds the counts back within about
            // 100 ms.
            tabControl.Pages[0].Text = Options.Lang[L.Queued_Files];
            tabControl.Pages[1].Text = Options.Lang[L.Successful_Transfers];
            tabControl.Pages[2].Text = Options.Lang[L.Failed_Transfers];
            tabControl.Pages[3].Text = Options.Lang[L.Skipped_Files];

            _queuedFileView.SetLanguage();
            _failedTransferView.SetLanguage();
            _successfulTransferView.SetLanguage();
            _skippedTransferView.SetLanguage();
        }

        public QueuedFileView GetQueuedFileView()
        {
            return _queuedFileView;
        }

        public void ResetQueueState()
        {
            _queuedFileView.ResetQueueState();
        }

        /// <summary>
        /// Re-fits the queued view's columns each time the panel is resized.
        /// </summary>
        protected override void OnSizeChanged(System.EventArgs e)
        {
            _queuedFileView.SetColumnWidth();
        }
    }

}

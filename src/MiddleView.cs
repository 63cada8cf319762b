/*
 * Shows two file panes side by side in a splitter. Each pane can list local or remote files. The
 * panes' connection, action, mode-switch and directory-change events are re-raised as this panel's
 * own events, so owners subscribe once per panel. The constructor builds both panes, wires their
 * events, copies the first pane's size from the main form's active middle view when one exists,
 * and stacks a thin separator above the splitter. Callers then log in on whichever pane is free,
 * query connection state, save column widths, and close both panes' view models in turn.
 */
using System;
using System.Threading.Tasks;
using Eto.Forms;
using Eto.Drawing;
using FTPRushCore;
using FTPRushCore.Models;
using FTPRushCore.Settings;

using Keys = Eto.Forms.Keys;

namespace FTPRushDesktop
{
    public class MiddleView : Panel
    {
        #region _
        /// <summary>
        /// 中间面板
        /// </summary>
        public Splitter splitter;

        /// <summary>
        /// 第一个窗口
        /// </summary>
        private FileView _firstView;

        /// <summary>
        /// The second pane sits in Panel2 of the splitter; the first pane sits in Panel1.
        /// </summary>
        private FileView _secondView;

        /// <summary>
        /// 分割线
        /// </summary>
        private Panel _separator;
        #endregion

        #region _events
        /// <summary>
        /// Raised with this panel as sender whenever either pane's remote view model connects or
        /// disconnects, so the pane that caused it is not passed on.
        /// </summary>
        public event EventHandler<bool> ConnectEvent;

        public event EventHandler<bool> ActionEvent;

        public event EventHandler<bool> SwitchModeEvent;

        public event EventHandler<string> DirChangedEvent;

        #endregion

        #region _init
        public MiddleView()
        {
            splitter = new Splitter();
            _firstView = new FileView(this, true);
            // Each pane's starting mode comes from its own setting, so both panes may start local
            // or both remote.
            this._firstView.SetLocalMode(Options.Setting.FirstIsLocal);
            splitter.Panel1 = _firstView;

            _secondView = new FileView(this, false);
            this._secondView.SetLocalMode(Options.Setting.SecondIsLocal);
            splitter.Panel2 = _secondView;
            // Fixing Panel2 means resizing the window changes the first pane's width while the
            // second keeps its size.
            splitter.FixedPanel = SplitterFixedPanel.Panel2;

            GetFirstView().GetRemoteViewModel().ConnectEvent += OnConnectEvent;
            GetSecondView().GetRemoteViewModel().ConnectEvent += OnConnectEvent;

            // A request from either pane to set the local path moves both panes' local view
            // models.
            GetFirstView().GetRemoteViewModel().SetLocalPathEvent += OnSetLocalPathEvent;
            GetSecondView().GetRemoteViewModel().SetLocalPathEvent += OnSetLocalPathEvent;

            GetFirstView().SwitchModeEvent += OnSwitchModeEvent;
            GetSecondView().SwitchModeEvent += OnSwitchModeEvent;

            GetFirstView().GetRemoteViewModel().ActionEvent += OnActionEvent;
            GetSecondView().GetRemoteViewModel().ActionEvent += OnActionEvent;

            // Directory changes from the local and remote models of both panes all feed the single
            // DirChangedEvent.
            GetFirstView().GetLocalViewModel().DirChangeEvent += OnDirChangedEvent;
            GetFirstView().GetRemoteViewModel().DirChangeEvent += OnDirChangedEvent;
            GetSecondView().GetLocalViewModel().DirChangeEvent += OnDirChangedEvent;
            GetSecondView().GetRemoteViewModel().DirChangeEvent += OnDirChangedEvent;

            // When no main form is set yet, the sizes keep their defaults. Otherwise the first
            // pane copies its width and height from the active middle view's first pane, and the
            // splitter is placed at that same width.
            MainForm mainForm = (MainForm)Eto.Forms.Application.Instance.MainForm;
            if (mainForm != null)
            {
                GetFirstView().Width = mainForm.GetActiveMiddleView().GetFirstView().Width;
                GetFirstView().Height = mainForm.GetActiveMiddleView().GetFirstView().Height;
                splitter.Position = mainForm.GetActiveMiddleView().GetFirstView().Width;
            }

            // The separator is a 3-pixel strip; its colour is set in SetStyle.
            this._separator = new Panel();
            this._separator.Height = 3;

            TableLayout tableLayout = new TableLayout();
            tableLayout.Rows.Add(
                new TableRow()
            {
                Cells =
                {
                    new TableCell(this._separator, false)
                }
            }
            );
            tableLayout.Rows.Add(
            new TableRow()
            {
                Cells =
                {
                    new TableCell(this.splitter,false)
                }
            }
            );
            // Separator first, then splitter, each in a non-scaling cell.
            Content = tableLayout;

            this.SetStyle();
        }

        /// <summary>
        /// Public so the look can be reapplied later: the separator becomes opaque light grey (0.8
        /// grayscale), then each pane restyles itself.
        /// </summary>
        public void SetStyle()
        {
            this._separator.BackgroundColor = Color.FromGrayscale(0.8f, 1);

            this._firstView.SetStyle();
            this._secondView.SetStyle();
        }
        #endregion

        #region _EventCallBack
        /// <summary>
        /// 设置主本地路径事件
        /// </summary>
        /// <param name="sender">触发源</param>
        /// <param name="localPath">目标路径</param>
        private void OnSetLocalPathEvent(object sender, string localPath)
        {
            // Both local models change even when only one pane raised the event, so their local
            // paths stay in step.
            _firstView.GetLocalViewModel().ChangeDir(localPath);
            _secondView.GetLocalViewModel().ChangeDir(localPath);
        }

        private void OnConnectEvent(object sender, bool connected)
        {
            // The null check skips raising when nobody has subscribed.
            if (ConnectEvent != null)
            {
                ConnectEvent(this, connected);
            }
        }

        private void OnSwitchModeEvent(object sender, bool isLocal)
        {
            if (SwitchModeEvent != null)
            {
                SwitchModeEvent(this, isLocal);
            }
        }

        private void OnActionEvent(object sender, bool action)
        {
            if (ActionEvent != null)
            {
                ActionEvent(this, action);
            }
        }

        private void OnDirChangedEvent(object sender, string dir)
        {
            if (DirChangedEvent != null)
            {
                DirChangedEvent(this, dir);
            }
        }
        #endregion

        #region _normal
        public FileView GetFirstView()
        {
            return _firstView;
        }

        public FileView GetSecondView()
        {
            return _secondView;
        }

        public FileView GetActiveView()
        {
            // If neither pane is flagged active, the second pane is returned.
            if (_firstView.Active)
            {
                return _firstView;
            }
            else
            {
                return _secondView;
            }
        }
        /// <summary>
        /// 保存双viewcolumn宽度
        /// </summary>
        public void SaveFileViewColumnWidth()
        {
            _firstView.SaveFileViewColumnWidth();
            _secondView.SaveFileViewColumnWidth();
        }

        /// <summary>
        /// 刷新双view
        /// </summary>
        public void UpdateBothView()
        {
            _firstView.Invalidate();
            _secondView.Invalidate();
        }

        /// <summary>
        /// 判断双view活跃链接状态（连接或者正在连接）
        /// </summary>
        /// <returns></returns>
        public bool BothViewConnected()
        {
            // A pane counts as busy when it is connected or mid-action, and both panes must be
            // busy for this to return true.
            return (_firstView.GetRemoteViewModel().IsConnected || _firstView.GetRemoteViewModel().IsActioning) && (_secondView.GetRemoteViewModel().IsConnected || _secondView.GetRemoteViewModel().IsActioning);
        }

        /// <summary>
        /// ActiveView连接服务器
        /// </summary>
        /// <param name="serverItem"></param>
        /// <returns></returns>
        public async Task Login(Server serverItem)
        {
            var currentFileView = GetActiveView();
            // The login goes to the active pane if it is idle (neither connected nor actioning).
            // Otherwise it goes to the other pane if that one is idle. If both are busy, nothing
            // happens.
            if (!currentFileView.GetRemoteViewModel().IsConnected && !currentFileView.GetRemoteViewModel().IsActioning)
            {
                currentFileView.SetLocalMode(false);
                await currentFileView.GetRemoteViewModel().Login(serverItem);
            }
            else if (!currentFileView.GetOtherView().GetRemoteViewModel().IsConnected && !currentFileView.GetOtherView().GetRemoteViewModel().IsActioning)
            {
                currentFileView.GetOtherView().SetLocalMode(false);
                // The other pane is made active before logging in, so later GetActiveView calls
                // return it.
                currentFileView.GetOtherView().SetCurrentActive();
                await currentFileView.GetOtherView().GetRemoteViewModel().Login(serverItem);
            }
        }

        public async Task Close()
        {
            // The awaits run in order, so the second pane closes only after the first finishes; an
            // exception from the first skips the second.
            await _firstView.GetViewModel().Close();
            await _secondView.GetViewModel().Close();
        }

        /// <summary>
        /// 获取本地当前路径
        /// </summary>
        /// <returns></returns>
        public string GetCurrentLocalDir()
        {
            // Always reads the first pane's view model, whatever mode that pane is in.
            return _firstView.GetViewModel().CurrentDir;
        }

        /// <summary>
        /// 获取服务器当前路径
        /// </summary>
        /// <returns></returns>
        public string GetCurrentRemoteDir()
        {
            // Always reads the second pane's view model, whatever mode that pane is in.
            return _secondView.GetViewModel().CurrentDir;
        }

        /// <summary>
        /// 获取服务器对象
        /// </summary>
        /// <returns></returns>
        public Server GetCurrentServer()
        {
            return _secondView.GetViewModel().Server;
        }

        /// <summary>
        /// 是否连接
        /// </summary>
        /// <returns></returns>
        public bool IsConnect()
        {
            // Returns true if either pane's remote model is connected; unlike BothViewConnected,
            // being mid-action does not count.
            if(!this.GetFirstView().GetRemoteViewModel().IsConnected && !this.GetSecondView().GetRemoteViewModel().IsConnected)
                return false;
            else
                return true;
        }
        #endregion
    }
}

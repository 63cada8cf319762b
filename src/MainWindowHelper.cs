/*
 * Implements IMainWindowHelper by forwarding each call to the application's main window, reached
 * on every call by casting Application.Instance.MainForm to MainForm rather than keeping a
 * reference. The view-model and mode methods go through the active middle view to its first or
 * second FileView, and the tab methods act on the form's tabControl. ResetQueueState is the only
 * method that tolerates a missing main form, and SwitchTab is the only one that checks its
 * argument.
 */
using FTPRushCore;
using FTPRushCore.ViewModels;
using FTPRushCore.Settings;
using System;
using System.Linq;


using Eto.Forms;

namespace FTPRushDesktop
{
    public class MainWindowHelper : IMainWindowHelper
    {
        /// <summary>
        /// First and second are the two FileViews inside the active middle view. The Remote
        /// variants ask the same FileView for GetRemoteViewModel instead of GetViewModel.
        /// </summary>
        public FileViewModel GetActiveFirstViewModel()
        {
            MiddleView middleView = ((MainForm)Application.Instance.MainForm).GetActiveMiddleView();
            FileView firstView = middleView.GetFirstView();
            return firstView.GetViewModel();
        }

        public FileViewModel GetActiveFirstRemoteViewModel()
        {
            MiddleView middleView = ((MainForm)Application.Instance.MainForm).GetActiveMiddleView();
            FileView firstView = middleView.GetFirstView();
            return firstView.GetRemoteViewModel();
        }

        public FileViewModel GetActiveSecondViewModel()
        {
            MiddleView middleView = ((MainForm)Application.Instance.MainForm).GetActiveMiddleView();
            FileView secondView = middleView.GetSecondView();
            return secondView.GetViewModel();
        }

        public FileViewModel GetActiveSecondRemoteViewModel()
        {
            MiddleView middleView = ((MainForm)Application.Instance.MainForm).GetActiveMiddleView();
            FileView secondView = middleView.GetSecondView();
            return secondView.GetRemoteViewModel();
        }

        /// <summary>
        /// The mode switches all call SetLocalMode on one pane: true selects local mode, and the
        /// Server variants pass false.
        /// </summary>
        public void FirstSwitchToLocal()
        {
            MiddleView middleView = ((MainForm)Application.Instance.MainForm).GetActiveMiddleView();
            FileView firstView = middleView.GetFirstView();
            firstView.SetLocalMode(true);
        }

        public void FirstSwitchToServer()
        {
            MiddleView middleView = ((MainForm)Application.Instance.MainForm).GetActiveMiddleView();
            FileView firstView = middleView.GetFirstView();
            firstView.SetLocalMode(false);
        }

        public void SecondSwitchToLocal()
        {
            MiddleView middleView = ((MainForm)Application.Instance.MainForm).GetActiveMiddleView();
            FileView secondView = middleView.GetSecondView();
            secondView.SetLocalMode(true);
        }

        public void SecondSwitchToServer()
        {
            MiddleView middleView = ((MainForm)Application.Instance.MainForm).GetActiveMiddleView();
            FileView secondView = middleView.GetSecondView();
            secondView.SetLocalMode(false);
        }

        /// <summary>
        /// Casting a null MainForm yields null rather than throwing, so this call does nothing when
        /// no main window exists.
        /// </summary>
        public void ResetQueueState()
        {
            MainForm form = (MainForm)Application.Instance.MainForm;
            if (form != null)
            {
                form.ResetQueueState();
            }
        }

        /// <summary>
        /// Unlike SwitchTab, this passes the index to the form without a range check.
        /// </summary>
        public void CloseTab(Int32 index)
        {
            MainForm form = (MainForm)Application.Instance.MainForm;
            form.CloseTab(index);
        }

        public void NewTab()
        {
            MainForm form = (MainForm)Application.Instance.MainForm;
            form.NewTab();
        }

        public void SwitchTab(Int32 index)
        {
            MainForm form = (MainForm)Application.Instance.MainForm;
            // Valid indexes run from 0 to Pages.Count - 1. With 3 tabs, an index of 3 or -1 is
            // logged as a UserInterface error and the selection is left unchanged.
            if (index < 0 || index >= form.tabControl.Pages.Count)
            {
                Rush.Log(LogFrom.UserInterface, LogLevel.Error, $"{Options.Lang[L.WrongIndex]}: {index}");
                return;
            }

            form.tabControl.SelectedIndex = index;
        }

        public void UpdateOption()
        {
            MainForm form = (MainForm)Application.Instance.MainForm;
            form.UpdateOption();
        }

        /// <summary>
        /// Reads the count straight from tabControl, so it matches the range that SwitchTab
        /// accepts.
        /// </summary>
        public Int32 GetTabCount()
        {
            return ((MainForm)Application.Instance.MainForm).tabControl.Pages.Count;
        }

        public Int32 GetActiveTabIndex()
        {
            return ((MainForm)Application.Instance.MainForm).tabControl.SelectedIndex;
        }

        /// <summary>
        /// Targets whichever pane of the active middle view is currently active, not a fixed first
        /// or second pane.
        /// </summary>
        public void SetSelectedRow(Int32 row)
        {
            MainForm form = (MainForm)Application.Instance.MainForm;
            form.GetActiveMiddleView().GetActiveView().SetSelectedRow(row);
        }
    }
}

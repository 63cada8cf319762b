using System.Threading.Tasks;
using FTPRushCore.Models;
using FTPRushCore.ViewModels;

namespace FTPRushCore
{
    /// <summary>
    /// What the core asks of the front end; the front end hands its implementation to
    /// Rush.Initialize at start.
    /// </summary>
    public interface IGuiHelper
    {
        void ShowToast(string msg);
        void Quit();
        int ColorFromRGB(int r, int g, int b);
        void ResizeImage(string filepath, float width, float height, RushFileInfo item);
        void ResetFileList(string dir, Server serverItem);
        void RefreshFileList(string dir, Server serverItem);
        string GetNewFileName(string oldname);
        Task ConnectServer(Server serverItem);
        Task<AskRet> AskFileExistAction(TransferFileInfo source, TransferFileInfo target);
        void OpenUrl(string url);
        string LoadSetting(string key);
        void SaveSetting(string key, string setting);
    }

    /// <summary>
    /// Lets scripts and other callers outside the UI reach the main window.
    /// </summary>
    public interface IMainWindowHelper
    {
        FileViewModel GetActiveFirstViewModel();
        FileViewModel GetActiveFirstRemoteViewModel();
        FileViewModel GetActiveSecondViewModel();
        FileViewModel GetActiveSecondRemoteViewModel();
        void FirstSwitchToLocal();
        void FirstSwitchToServer();
        void SecondSwitchToLocal();
        void SecondSwitchToServer();
        void ResetQueueState();
        void CloseTab(int index);
        void NewTab();
        void SwitchTab(int index);
        void UpdateOption();
        int GetTabCount();
        int GetActiveTabIndex();
        void SetSelectedRow(int row);
    }
}

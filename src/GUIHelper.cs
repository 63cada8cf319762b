/*
 * Implements the core library's GUI callback interface for an Eto.Forms desktop app. Requests go
 * to the application's main form, a modal dialog or the operating system. File-list and connection
 * calls cast the app's MainForm to MainForm and await its methods.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace FTPRushDesktop
{
	public class GUIHelper : FTPRushCore.IGuiHelper
	{

		public void ShowToast(string msg)
		{
		}

		public void Quit()
		{
			Eto.Forms.Application.Instance.Quit();
		}

		/// <summary>
		/// Alpha is left at Eto's default, so the packed int carries full opacity in the high byte.
		/// </summary>
		public int ColorFromRGB(int r, int g, int b)
		{
			return Eto.Drawing.Color.FromArgb(r, g, b).ToArgb();
		}

		public void ResizeImage(string filepath, float width, float height, FTPRushCore.Models.RushFileInfo item)
		{
		}

		/// <summary>
		/// Being async void, callers return before the reload finishes and cannot observe its
		/// exceptions.
		/// </summary>
		public async void ResetFileList(string dir, FTPRushCore.Models.Server serverItem)
		{
			var mainForm = (MainForm)Eto.Forms.Application.Instance.MainForm;
			await mainForm.ResetFileList(dir, serverItem);
		}

		public async void RefreshFileList(string dir, FTPRushCore.Models.Server serverItem)
		{
			var mainForm = (MainForm)Eto.Forms.Application.Instance.MainForm;
			await mainForm.RefreshFileList(dir, serverItem);
		}

		public string GetNewFileName(string oldname)
		{
			var mainForm = (MainForm)Eto.Forms.Application.Instance.MainForm;
			var dlg = new NewNameDialog(oldname);
			// ShowModal blocks until the dialog closes, so NewName is read only after the user
			// finishes.
			dlg.ShowModal(mainForm);
			return dlg.NewName;
		}

		public async Task ConnectServer(FTPRushCore.Models.Server serverItem)
		{
			var mainForm = (MainForm)Eto.Forms.Application.Instance.MainForm;
			await mainForm.ConnectServer(serverItem);
		}

		public async Task<FTPRushCore.AskRet> AskFileExistAction(FTPRushCore.Models.TransferFileInfo source, FTPRushCore.Models.TransferFileInfo target)
		{
			var ret = new FTPRushCore.AskRet();
			var mainForm = (MainForm)Eto.Forms.Application.Instance.MainForm;
			var dlg = new AskActionDialog(source, target);
			// Both choices are copied into AskRet only after the awaited dialog has closed.
			await dlg.ShowModalAsync(mainForm);
			ret.Always = dlg.AlwaysAction;
			ret.TaskExist = dlg.ExistAction;
			return ret;
		}

		public void OpenUrl(string url)
		{
			Process.Start(url);
		}

		/// <summary>
		/// Explicit implementation: callable only through an IGuiHelper reference.
		/// </summary>
		string FTPRushCore.IGuiHelper.LoadSetting(string key)
		{
			throw new NotImplementedException();
		}

		void FTPRushCore.IGuiHelper.SaveSetting(string key, string setting)
		{
			throw new NotImplementedException();
		}
	}
}

/*
 * Shows and edits the FTP connection settings held in Options.Setting: four check boxes for proxy,
 * SSL and FXP use, and drop-downs for list command, transfer mode, list parser and character
 * encoding. The constructor only creates empty controls. Generate fills them from the current
 * settings and lays them out. Save copies the chosen values back to the settings. Generate must
 * run before Save, because only Generate fills the drop-downs and sets their selections.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;
using System;
using System.Collections.Generic;

namespace FTPRushDesktop.Settings.OptionDialog
{
	class OptionFTP: Section
	{
		/// <summary>
		/// Code page numbers mapped to display names. Key 0 stands for automatic detection. The
		/// encoding drop-down shows the names in enumeration order, and the same order is used to
		/// turn a saved code page back into a selected index.
		/// </summary>
		static Dictionary<int, string> EncodingDict = new Dictionary<int, string>() 
			{
				{0, "Auto"},
				{949, "Korean(949)"},
				{936, "Chinese Simplified(936)"},
				{950, "Chinese Traditional(950)"},
				{932, "Japan JIS(932)"},
				{874, "Thai(874)"},
				{864, "Arabic(864)"},
				{862, "Hebrew(862)"},
				{869, "Greek(869)"},
				{866, "MS-Dos Russian(866)"},
				{865, "Nordic(865)"},
				{863, "Canadian French(863)"},
				{861, "Icelandic(861)"},
				{860, "Portuguese(860)"},
				{857, "Turkish(857)"},
				{855, "IBM Cyrillic;primarily Russian(855)"},
				{850, "WE/Latin 1(850)"},
			};

		CheckBox _checkSSLData, _checkProxyData, _checkFXP, _checkSSLFXP;
		DropDown _dropListCommand, _dropEncoding, _dropListParser, _dropDataTransferMode;

		public OptionFTP()
		{
			_checkSSLData = new CheckBox { Text = Options.Lang[L.SSLOnData], Height = OptionsDialog.CONTROL_HEIGHT };
			_checkProxyData = new CheckBox { Text = Options.Lang[L.ProxyOnData], Height = OptionsDialog.CONTROL_HEIGHT };
			_checkFXP = new CheckBox { Text = Options.Lang[L.FXP], Height = OptionsDialog.CONTROL_HEIGHT };
			_checkSSLFXP = new CheckBox { Text = Options.Lang[L.SSLOnFXP], Height = OptionsDialog.CONTROL_HEIGHT };
			_dropListCommand = new DropDown { Height = OptionsDialog.CONTROL_HEIGHT };
			_dropEncoding = new DropDown { Height = OptionsDialog.CONTROL_HEIGHT };
			_dropListParser = new DropDown { Height = OptionsDialog.CONTROL_HEIGHT };
			_dropDataTransferMode = new DropDown { Height = OptionsDialog.CONTROL_HEIGHT };
		}

		public override void Save()
		{
			base.Save();
			// Checked is a nullable bool, so .Value relies on Generate having set each box from a
			// stored setting.
			Options.Setting.ProxyOnData = _checkProxyData.Checked.Value;
			Options.Setting.SSLOnData = _checkSSLData.Checked.Value;
			Options.Setting.DirectFXP = _checkFXP.Checked.Value;
			Options.Setting.SSLOnFXP = _checkSSLFXP.Checked.Value;
			// The stored value is the raw index: 0 Auto, 1 LIST, 2 STAT, 3 NLST, in the order
			// Generate adds them.
			Options.Setting.FTPListCommand = _dropListCommand.SelectedIndex;
			// Undoes the +1 shift applied in Generate, so a stored value of -1 corresponds to the
			// first parser entry.
			Options.Setting.FTPListParser = _dropListParser.SelectedIndex - 1;
			Options.Setting.FTPDataTransferMode = _dropDataTransferMode.SelectedIndex;
			// Looks up the code page by matching each display name against the selected key. If
			// nothing matches, FTPCharset keeps its old value.
			foreach (var v in EncodingDict)
			{
				if (v.Value == _dropEncoding.SelectedKey)
					Options.Setting.FTPCharset = v.Key;
			}
		}

		public override string GetText()
		{
			return "FTP " + Options.Lang[L.Setting];
		}

		public override Image GetImage()
		{
			return ImageManager.GetImage_Small(FTPRushCore.Models.ServerProtocol.Ftp);
		}

		public override Control Generate()
		{
			DynamicLayout dl = new DynamicLayout
			{
				Spacing = new Size(10, 10),
				Padding = new Padding(10)
			};
			_checkProxyData.Checked = Options.Setting.ProxyOnData;
			_checkSSLData.Checked = Options.Setting.SSLOnData;
			_checkFXP.Checked = Options.Setting.DirectFXP;
			_checkSSLFXP.Checked = Options.Setting.SSLOnFXP;
			_dropListCommand.Items.Add("Auto");
			_dropListCommand.Items.Add("LIST");
			_dropListCommand.Items.Add("STAT");
			_dropListCommand.Items.Add("NLST");
			// Restores the stored index directly, so the item order above must stay in step with
			// Save.
			_dropListCommand.SelectedIndex = Options.Setting.FTPListCommand;

			foreach (FtpParser p in Enum.GetValues(typeof(FtpParser)))
			{
				_dropListParser.Items.Add(p.ToString());
			}
			// Parser items follow the order of Enum.GetValues. Stored values are one lower than
			// their index, so a stored 2 selects item 3.
			_dropListParser.SelectedIndex = Options.Setting.FTPListParser + 1;

			int i = 0;
			foreach (var v in EncodingDict)
			{
				_dropEncoding.Items.Add(v.Value);
				if (v.Key == Options.Setting.FTPCharset)
				{
					// i counts entries in the same enumeration that adds the items, so it equals
					// the item's index. An unknown code page leaves nothing selected.
					_dropEncoding.SelectedIndex = i;
				}
				i++;
			}
			_dropDataTransferMode.Items.Add("Auto");
			_dropDataTransferMode.Items.Add("PASV");
			_dropDataTransferMode.Items.Add("PORT");
			// Index 0 is Auto, 1 is PASV and 2 is PORT, matching what Save writes back.
			_dropDataTransferMode.SelectedIndex = Options.Setting.FTPDataTransferMode;

			dl.AddRow(_checkProxyData);
			dl.AddRow(_checkSSLData);
			dl.AddRow(_checkFXP);
			dl.AddRow(_checkSSLFXP);
			dl.AddSeparateRow(new Label { Text = Options.Lang[L.FTPDataTransferMode] + ":", Width = 300, VerticalAlignment = VerticalAlignment.Center }, _dropDataTransferMode);
			dl.AddSeparateRow(new Label { Text = Options.Lang[L.FTPListCommand] + ":", Width = 300, VerticalAlignment = VerticalAlignment.Center }, _dropListCommand);
			dl.AddSeparateRow(new Label { Text = Options.Lang[L.FTPListParser] + ":", Width = 300, VerticalAlignment = VerticalAlignment.Center }, _dropListParser);
			dl.AddSeparateRow(new Label { Text = Options.Lang[L.FTPEncoding] + ":", Width = 300, VerticalAlignment = VerticalAlignment.Center }, _dropEncoding);
			// An empty trailing row keeps the controls above packed at the top.
			dl.Add();

			return new DynamicLayout
			{
				Rows = {
					new Caption("FTP " + Options.Lang[L.Setting], 25),
					new Frame(dl, OptionsDialog.RIGHT_WIDTH)
				}
			};
		}
	}
}

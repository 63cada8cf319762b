/*
 * Edits the ordered list of file filters, each a mask paired with a background color. Generate
 * copies the stored filters into a local list, binds that list to a grid, and wires buttons to
 * add, edit, remove and reorder entries. Every change edits the list in place and then reassigns
 * it as the grid's DataStore, so the grid redraws, since a plain List raises no change
 * notifications. Save hands that same list object to Options.Setting.FileFilters.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;
using System;
using System.Collections.Generic;

namespace FTPRushDesktop.Settings.OptionDialog
{
	class OptionFileFilter: Section
	{
		/// <summary>
		/// Working copy holding references to the stored filters. Its index order is the order
		/// shown in the grid and the order saved.
		/// </summary>
		List<RushFileFilter> _fileFilterList = new List<RushFileFilter>();
		GridView gridView;

		public override Control Generate()
		{
			// When no filters are stored, the dialog starts with an empty list.
			if (Options.Setting.FileFilters != null)
			{
				foreach (var v in Options.Setting.FileFilters)
					_fileFilterList.Add(v);
			}

			gridView = new GridView();
			gridView.Columns.Add(
				new GridColumn
				{
					HeaderText = Options.Lang[L.FromMask],
					DataCell = new TextBoxCell("Mask"),
					Sortable = true
				});


			DrawableCell drawcell = new DrawableCell();
			// Paints the color column as a solid block using the filter's stored ARGB integer.
			// Rows that are not RushFileFilter objects stay blank.
			drawcell.Paint += (sender, e) =>
			{
				RushFileFilter ffilter = e.Item as RushFileFilter;
				if (ffilter != null)
				{
					e.Graphics.FillRectangle(Color.FromArgb(ffilter.Color), e.ClipRectangle);
				}
			};

			gridView.Columns.Add(
				new GridColumn
				{
					HeaderText = Options.Lang[L.BackgroundColor],
					DataCell = drawcell
				});

			gridView.Columns[0].Width = 230;
			gridView.Columns[1].Width = 230;
			gridView.DataStore = _fileFilterList;
			// Double-clicking a row does the same as the Edit button.
			gridView.MouseDoubleClick += (obj, e) => EditSelectedRow();

			DynamicLayout dl = new DynamicLayout
			{
				Padding = new Padding(10),
				DefaultSpacing = new Size(10, 10)
			};
			Label lbl = new Label() { Text = Options.Lang[L.FileFilter] + ":", VerticalAlignment = VerticalAlignment.Center };
			#region Button
			Button cmdAdd = new Button
			{
				ToolTip = Options.Lang[L.Add],
				Image = Bitmap.FromResource("FTPRushDesktop.Images.button_add.png").WithSize(24, 24),
				Width = 30,
				Height = 30,
				BackgroundColor = Colors.Transparent
			};
			cmdAdd.Click += (sender, e) =>
			{
				AddFileFilterDialog dialog = new AddFileFilterDialog();
				dialog.Title = Options.Lang[L.New] + " " + Options.Lang[L.FileFilter];
				dialog.Icon = Icon.FromResource("FTPRushDesktop.Images.add.ico");
				dialog.ShowModal(OptionsDialog.OptionsWindow);
				// The new filter is appended only when the dialog reports OK, so it ends up last
				// in the list.
				if (dialog.ResultOK)
				{
					_fileFilterList.Add(dialog.RushFileFilter);
					gridView.DataStore = _fileFilterList;
				}
			};

			Button cmdEdit = new Button
			{
				ToolTip = Options.Lang[L.Edit],
				Image = Bitmap.FromResource("FTPRushDesktop.Images.button_edit.png").WithSize(24, 24),
				Width = 30,
				Height = 30,
				BackgroundColor = Colors.Transparent
			};
			cmdEdit.Click += (sender, e) => EditSelectedRow();

			Button cmdRemove = new Button
			{
				ToolTip = Options.Lang[L.Remove],
				Image = Bitmap.FromResource("FTPRushDesktop.Images.button_delete.png").WithSize(24, 24),
				Width = 30,
				Height = 30,
				BackgroundColor = Colors.Transparent
			};
			cmdRemove.Click += (sender, e) =>
			{
				int selRow = gridView.SelectedRow;
				// SelectedRow is -1 when no row is selected, and in that case the click does
				// nothing.
				if (selRow != -1)
				{
					_fileFilterList.RemoveAt(selRow);
					gridView.DataStore = _fileFilterList;
				}
			};

			Button cmdUp = new Button
			{
				ToolTip = Options.Lang[L.Up],
				Image = Bitmap.FromResource("FTPRushDesktop.Images.button_up.png").WithSize(24, 24),
				Width = 30,
				Height = 30,
				BackgroundColor = Colors.Transparent
			};
			cmdUp.Click += (sender, e) =>
			{
				int selRow = gridView.SelectedRow;
				// Row 0 cannot move up. Otherwise the item swaps with the one above it: selecting
				// row 2 moves its item to index 1 and the old index-1 item to index 2.
				if (selRow != -1 && selRow != 0 && selRow < _fileFilterList.Count)
				{
					RushFileFilter item = _fileFilterList[selRow];
					_fileFilterList.RemoveAt(selRow);
					_fileFilterList.Insert(selRow - 1, item);
					gridView.DataStore = _fileFilterList;
				}
			};

			Button cmdDown = new Button
			{
				ToolTip = Options.Lang[L.Down],
				Image = Bitmap.FromResource("FTPRushDesktop.Images.button_down.png").WithSize(24, 24),
				Width = 30,
				Height = 30,
				BackgroundColor = Colors.Transparent
			};
			cmdDown.Click += (sender, e) =>
			{
				int selRow = gridView.SelectedRow;
				// The last row cannot move down. With three filters, rows 0 and 1 can move, and
				// row 2 stays where it is.
				if (selRow != -1 && selRow < _fileFilterList.Count - 1)
				{
					RushFileFilter item = _fileFilterList[selRow];
					_fileFilterList.RemoveAt(selRow);
					_fileFilterList.Insert(selRow + 1, item);
					gridView.DataStore = _fileFilterList;
				}
			};
			#endregion
			StackLayout stk = new StackLayout() { Orientation = Orientation.Horizontal };
			stk.Items.Add(cmdAdd);
			stk.Items.Add(cmdEdit);
			stk.Items.Add(cmdRemove);
			stk.Items.Add(cmdUp);
			stk.Items.Add(cmdDown);
			// The final true lets this vertical section, and the grid added with the same flag,
			// take the remaining height.
			dl.BeginVertical(null, new Size(0, 0), null, true);
			dl.AddSeparateRow(lbl, null, stk);
			dl.Add(gridView, null, true);
			dl.EndBeginVertical();

			return new DynamicLayout
			{
				Rows = {
					new Caption(Options.Lang[L.FileFilter], 25),
					new Frame(dl, OptionsDialog.RIGHT_WIDTH)
				}
			};
		}

		void EditSelectedRow()
		{
			int selRow = gridView.SelectedRow;
			if (selRow != -1)
			{
				var item = _fileFilterList[selRow];
				// The dialog starts from the selected filter. On OK, its result replaces the entry
				// at the same index, so the filter keeps its position.
				AddFileFilterDialog dialog = new AddFileFilterDialog { RushFileFilter = item };
				dialog.Title = Options.Lang[L.Modify] + " " + Options.Lang[L.FileFilter];
				dialog.Icon = Icon.FromResource("FTPRushDesktop.Images.edit.ico");
				dialog.ShowModal(OptionsDialog.OptionsWindow);
				if (dialog.ResultOK)
				{
					_fileFilterList[selRow] = dialog.RushFileFilter;
					gridView.DataStore = _fileFilterList;
				}
			}
		}

		public override void Save()
		{
			// The settings now point at the working list itself, so later edits to it are also
			// seen through Options.Setting.
			Options.Setting.FileFilters = this._fileFilterList;

			base.Save();
		}

		public override Image GetImage()
		{
			return Bitmap.FromResource("FTPRushDesktop.Images.filter.png").WithSize(16, 16);
		}

		public override string GetText()
		{
			return Options.Lang[L.FileFilter];
		}
	}
}

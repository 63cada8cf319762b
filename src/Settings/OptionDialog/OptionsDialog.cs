/*
 * Hosts the modal options dialog. A tree on the left lists the sections under RootSection, and the
 * right pane shows the selected section's panel. Before the selection moves to another section,
 * the current one must pass its Check. OK checks the current page, saves the section tree, writes
 * Options and DesktopOptions to storage and notifies the main form. Cancel just closes without
 * saving.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using FTPRushCore.Settings;
using FTPRushDesktop.Settings;
using System;

namespace FTPRushDesktop.Settings.OptionDialog
{
	internal class OptionsDialog : Dialog
	{
		public const int BUTTON_HEIGHT = 32;
		public const int BUTTON_WIDTH = 98;
		public const int SPACE = 10;

		public const int LEFTVIEW_HEIGHT = 500;
		public const int LEFTVIEW_ROWHEIGHT = 30;
		public const int LEFTVIEW_WIDTH = 206;
		/// <summary>
		/// The right pane's width reuses the left view's height value, 500.
		/// </summary>
		public const int RIGHT_WIDTH = LEFTVIEW_HEIGHT;

		/// <summary>
		/// Set at the end of the constructor and cleared in OnClosed, so sections can use it as the
		/// owner window for their message boxes.
		/// </summary>
		public static OptionsDialog OptionsWindow = null;
		/// <summary>
		/// Set to 25 on non-Mac systems before RootSection is built, because section constructors
		/// such as OptionProxy read it.
		/// </summary>
		public static int CONTROL_HEIGHT = 30;
		private RootSection rootSection;
		private ITreeGridItem _lastSelectedItem;
		private TreeGridView leftview;
		public bool ResultOK { get; set; }

		public OptionsDialog()
		{
			if (Rush.DeviceOS != DeviceOS.Mac)
			{
				CONTROL_HEIGHT = 25;
			}

			rootSection = new RootSection();

			GenerateContent();

			Resizable = false;

			OptionsWindow = this;
		}

		protected override void OnClosed(EventArgs e)
		{
			OptionsWindow = null;
			base.OnClosed(e);
		}

		/// <summary>
		/// Selects by a fixed row index, so the page it opens depends on the order in which
		/// sections appear in the tree.
		/// </summary>
		public void SelectShortPage()
		{
			leftview.SelectRow(5);
		}

		/// <summary>
		/// Validates only the page currently shown. It returns true when nothing has been selected
		/// yet.
		/// </summary>
		private bool Check()
		{
			if (_lastSelectedItem == null)
			{
				return true;
			}

			return (_lastSelectedItem as SectionTreeItem).Section.Check();
		}

		public void GenerateContent()
		{
			this.Title = Options.Lang[L.FTPSetting];
			
			if (DesktopOptions.DesktopSettings.DarkTheme)
			{
				Icon = Icon.FromResource("FTPRushDesktop.Images.Dark.setting.ico");
			}
			else
			{
				Icon = Icon.FromResource("FTPRushDesktop.Images.Blue.setting.ico");
			}

			Splitter splitter = new Splitter();

			leftview = new TreeGridView();

			leftview.ShowHeader = false;
			leftview.Columns.Add(new GridColumn
			{
				DataCell = new ImageTextCell
				{
					ImageBinding = Binding.Property((SectionTreeItem r) => r.Image),
					TextBinding = Binding.Delegate((SectionTreeItem r) => r.Text)
				}
			});
			leftview.Height = LEFTVIEW_HEIGHT;

			leftview.Width = LEFTVIEW_WIDTH;

			Panel panel = new Panel();
			panel.Content = leftview;
			panel.Width = LEFTVIEW_WIDTH;
			splitter.Panel1 = panel;
			splitter.Panel1MinimumSize = 103;
			splitter.Panel2MinimumSize = LEFTVIEW_WIDTH;

			// When the user moves to a different section and the current one fails Check, the old
			// selection is put back. That re-raises this event, but the selected item then equals
			// _lastSelectedItem, so Check is skipped and the old panel simply stays shown.
			leftview.SelectionChanged += (sender, e) =>
			{
				if (_lastSelectedItem != null && leftview.SelectedRow != -1)
				{
					if (leftview.SelectedItem != _lastSelectedItem)
					{
						if (!Check())
						{
							leftview.SelectedItem = _lastSelectedItem;
							return;
						}
					}
				}

				var item = leftview.SelectedItem as SectionTreeItem;
				// A null item, such as when the selection is cleared, leaves the right pane and
				// _lastSelectedItem as they were.
				if (item != null)
				{
					splitter.Panel2 = item.Panel;
					_lastSelectedItem = leftview.SelectedItem;
				}
			};

			leftview.DataStore = new SectionTreeItem(rootSection);
			leftview.SelectedRow = 0;

			// Sets the first page's panel directly as well, so the right pane is filled even if
			// setting SelectedRow did not run the handler.
			splitter.Panel2 = (leftview.SelectedItem as SectionTreeItem).Panel;

			Button ok = new Button
			{
				Text = Options.Lang[L.OK],
				Image = ImageManager.Yes,
				Height = BUTTON_HEIGHT,
				Width = BUTTON_WIDTH,
				BackgroundColor = Colors.Transparent,
				Flat = false
			};

			Button cancel = new Button
			{
				Text = Options.Lang[L.Cancel],
				Image = ImageManager.No,
				Height = BUTTON_HEIGHT,
				Width = BUTTON_WIDTH,
				BackgroundColor = Colors.Transparent,
				Flat = false
			};

			cancel.Click += (b, e) =>
			{
				ResultOK = false;
				Close();
			};

			ok.Click += (b, e) =>
			{
				// If the shown page fails Check, the dialog stays open with nothing saved.
				if (Check())
				{
					ResultOK = true;
					rootSection.Save();
					Options.Save();
					DesktopOptions.SaveOption();
                    ((MainForm)Application.Instance.MainForm).UpdateOption();
					Close();
				}
			};

			var layout = new DynamicLayout
			{
				Spacing = new Size(SPACE, SPACE),
				Padding = new Padding(SPACE)
			};

			layout.BeginVertical(null, new Size(SPACE, SPACE), null,null);

			layout.Add(splitter, true);

			layout.EndVertical();

			layout.BeginVertical(null, new Size(SPACE, SPACE), null, null);

			layout.BeginHorizontal();
			// The scaling null cell pushes OK and Cancel to the right edge.
			layout.Add(null, true);
			layout.Add(ok, false, false);
			layout.Add(cancel, false, false);
			layout.EndHorizontal();

			layout.EndVertical();

			Content = layout;

            this.SetWindowLocation(706, 532);
        }
	}
}

/*
 * Collects a bookmark name and a path, and reports through ResultOK whether the user confirmed.
 * Callers can set Name and Path before showing the dialog to edit an existing bookmark, then read
 * them back after it closes. Both properties read and write the two text boxes directly. The
 * constructor flag bLocal picks the path label, the message shown for an empty path, and whether a
 * folder browse button appears.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using FTPRushCore.Settings;

namespace FTPRushDesktop.Settings.OptionDialog
{
    /// <summary>
    /// 添加和编辑书签对话框
    /// </summary>
    public class AddBookmarkDialog : Dialog
    {
        /// <summary>
        /// 返回是否按了确定按钮
        /// </summary>
        public bool ResultOK { get; set; }

        /// <summary>
        /// 获取或设置书签名称
        /// </summary>
        public string Name
        {
            // Reads the text box live, so it reflects any edits made while the dialog is open.
            get
            {
                return _textName.Text;
            }
            set
            {
                _textName.Text = value;
            }
        }

        /// <summary>
        /// 获取或者设置书签路径
        /// </summary>
        public string Path
        {
            get
            {
                return _textPath.Text;
            }
            set
            {
                _textPath.Text = value;
            }
        }

        /// <summary>
        /// Created by a field initialiser, which runs before the constructor body, so the Name and
        /// Path setters work as soon as the object exists.
        /// </summary>
        private TextBox _textName = new TextBox()
        {
            Height = OptionsDialog.CONTROL_HEIGHT,
            Width = 200
        };

        private TextBox _textPath = new TextBox()
        {
            Height = OptionsDialog.CONTROL_HEIGHT,
            Width = 200
        };

        /// <summary>
        /// 当前对话框, 范本服务器还是本地电脑
        /// </summary>
        /// <param name="bLocal">true 本地电脑, false 服务器</param>
        public AddBookmarkDialog(bool bLocal = true)
        {
            DynamicLayout layout = new DynamicLayout()
            {
                DefaultSpacing = new Size(10, 20),
                Padding = new Padding(20)
            };

            // The browse button is always built but is only placed into the layout when bLocal is
            // true, so its click handler can only fire for local bookmarks.
            Button buttonImage = new Button()
            {
                Image = Bitmap.FromResource("FTPRushDesktop.Images.folder.png").WithSize(24, 24),
                Width = 30,
                Height = OptionsDialog.CONTROL_HEIGHT,
                BackgroundColor = SystemColors.ControlBackground,
                ImagePosition = ButtonImagePosition.Overlay
            };
            buttonImage.Click += (sender, e) =>
            {
                SelectFolderDialog selectFolderDialog = new SelectFolderDialog();
                if (selectFolderDialog.ShowDialog(null) == DialogResult.Ok)
                {
                    // The chosen folder goes through Rush.FormatDir, the same step the OK handler
                    // applies to a typed path, so both kinds of input end up formatted the same
                    // way.
                    _textPath.Text = Rush.FormatDir(selectFolderDialog.Directory);
                }
            };

            DynamicLayout pathLayout = new DynamicLayout()
            {
                DefaultSpacing = new Size(-1, 0)
            };
            // 本地有选择文件夹按钮
            pathLayout.BeginHorizontal();
            pathLayout.Add(_textPath, true);
            if (bLocal)
            {
                pathLayout.Add(buttonImage, false);
            }
            pathLayout.EndHorizontal();

            layout.AddSeparateRow(new Label()
            {
                Text = Options.Lang[L.BookmarkName] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 100
            }, _textName);
            // The label wording switches between local path and server path on bLocal.
            layout.AddSeparateRow(new Label()
            {
                Text = (bLocal ? Options.Lang[L.LocalPath] : Options.Lang[L.ServerPath]) + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 100
            }, pathLayout);

            Button buttonOK = new Button()
            {
                Text = Options.Lang[L.OK],
                Height = OptionsDialog.BUTTON_HEIGHT,
                Width = OptionsDialog.BUTTON_WIDTH,
                Image = ImageManager.Yes,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            Button buttonCancel = new Button()
            {
                Text = Options.Lang[L.Cancel],
                Height = OptionsDialog.BUTTON_HEIGHT,
                Width = OptionsDialog.BUTTON_WIDTH,
                Image = ImageManager.No,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            buttonOK.Click += (b, e) =>
            {
                // Validation stops at the first empty field and leaves the dialog open; only text
                // equal to string.Empty is rejected here.
                if (this.Name == string.Empty)
                {
                    MessageBox.Show(this, Options.Lang[L.BookmarkNameEmpty], MessageBoxType.Information);
                    return;
                }
                if (this.Path == string.Empty)
                {
                    MessageBox.Show(this, bLocal ? Options.Lang[L.LocalPathEmpty] : Options.Lang[L.ServerPathEmpty], MessageBoxType.Information);
                    return;
                }

                // Path is formatted before ResultOK is set, so a caller reading Path after a
                // confirmed close gets the formatted value.
                this.Path = Rush.FormatDir(this.Path);
                ResultOK = true;
                this.Close();
            };
            buttonCancel.Click += (b, e) =>
            {
                // ResultOK starts false and is only set true by OK, so a caller can test it after
                // the dialog closes however it was closed.
                ResultOK = false;
                this.Close();
            };

            // The null entries on each side act as stretching spacers that centre the two buttons
            // in the row.
            layout.AddSeparateRow(null, buttonOK, buttonCancel, null);

            this.Content = layout;
            this.SetWindowLocation(400, 200);
        }
    }
}

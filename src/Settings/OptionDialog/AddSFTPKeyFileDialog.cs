/*
 * Collects a key file path and its password. The Path and Password properties read and write the
 * two text boxes directly. The constructor builds the whole form, including a folder button that
 * fills the path from a file chooser. The OK handler refuses an empty path with a localized
 * message; otherwise it sets ResultOK to true and closes. Cancel sets ResultOK to false and
 * closes. A caller reads ResultOK, then Path and Password, after the dialog has closed; closing
 * the window any other way leaves ResultOK as it was, which is false on a fresh instance.
 */
using System;
using Eto.Forms;

using Eto.Drawing;

namespace FTPRushDesktop.Settings.OptionDialog
{
    public class AddSFTPKeyFileDialog : Dialog
    {
        /// <summary>
        /// Only the two buttons set this, so it stays at its previous value when the dialog is
        /// dismissed without either.
        /// </summary>
        public bool ResultOK { get; set; }

        private PasswordBox _textPassword = new PasswordBox() { Height = OptionsDialog.CONTROL_HEIGHT, Width = 200 };
        /// <summary>
        /// Passes straight through to the password box, so setting it before the dialog is shown
        /// pre-fills the field, and reading it afterwards returns whatever is typed there.
        /// </summary>
        public string Password
        {
            get
            {
                return _textPassword.Text;
            }
            set
            {
                _textPassword.Text = value;
            }
        }


        private TextBox _textPath = new TextBox() { Height = OptionsDialog.CONTROL_HEIGHT, Width = 200 };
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

        public AddSFTPKeyFileDialog()
        {
            DynamicLayout layout = new DynamicLayout()
            {
                DefaultSpacing = new Size(10, 20),
                Padding = new Padding(20)
            };

            Button btnOpenFile = new Button()
            {
                Image = Bitmap.FromResource("FTPRushDesktop.Images.folder.png").WithSize(24, 24),
                Width = 30,
                Height = OptionsDialog.CONTROL_HEIGHT,
                BackgroundColor = SystemColors.ControlBackground,
                ImagePosition = ButtonImagePosition.Overlay
            };
            // The chosen file name overwrites the path only when the chooser returns Ok;
            // cancelling the chooser keeps whatever was already typed.
            btnOpenFile.Click += (object sender, EventArgs e) =>
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog(null) == DialogResult.Ok)
                {
                    _textPath.Text = openFileDialog.FileName;
                }
            };

            DynamicLayout pathLayout = new DynamicLayout()
            {
                DefaultSpacing = new Size(-1, 0)
            };
            pathLayout.BeginHorizontal();
            pathLayout.Add(_textPath, true);
            pathLayout.Add(btnOpenFile, false);
            pathLayout.EndHorizontal();

            layout.AddSeparateRow
                (
                    new Label()
                    {
                        Text = FTPRushCore.Settings.Options.Lang[FTPRushCore.Settings.L.txt_key_path] + ":",
                        TextAlignment = TextAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Width = 120
                    },
                    pathLayout
                );

            layout.AddSeparateRow
                (
                    new Label()
                    {
                        Text = FTPRushCore.Settings.Options.Lang[FTPRushCore.Settings.L.txt_key_pass] + ":",
                        TextAlignment = TextAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Width = 120
                    },
                    _textPassword
                );

            Button btnYes = new Button()
            {
                Text = FTPRushCore.Settings.Options.Lang[FTPRushCore.Settings.L.btn_ok],
                Height = OptionsDialog.BUTTON_HEIGHT,
                Width = OptionsDialog.BUTTON_WIDTH,
                Image = ImageManager.Yes,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };

            Button btnNo = new Button()
            {
                Text = FTPRushCore.Settings.Options.Lang[FTPRushCore.Settings.L.btn_cancel],
                Height = OptionsDialog.BUTTON_HEIGHT,
                Width = OptionsDialog.BUTTON_WIDTH,
                Image = ImageManager.No,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            btnYes.Click += (object b, EventArgs e) =>
            {
                // Only an exact empty string is rejected, so a path made of spaces passes and
                // ResultOK becomes true. The early return keeps the dialog open so the user can
                // correct the path.
                if (Path == string.Empty)
                {
                    MessageBox.Show(this, FTPRushCore.Settings.Options.Lang[FTPRushCore.Settings.L.msg_key_path_require], MessageBoxType.Information);
                    return;
                }
                ResultOK = true;
                Close();
            };

            btnNo.Click += (object b, EventArgs e) =>
            {
                ResultOK = false;
                Close();
            };

            // The null cells on either side take the spare width, which keeps the two buttons
            // centred in the row.
            layout.AddSeparateRow(null, btnYes, btnNo, null);

            Content = layout;

            this.SetWindowLocation(400, 200);
        }
    }
}

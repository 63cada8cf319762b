/*
 * Shows a modal prompt where the user types a single command. The text area is bound to the
 * Command property, so the typed text ends up there. OK sets ResultOK to true and Cancel sets it
 * to false before closing, letting the caller tell a confirmed command from an abandoned one.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;

namespace FTPRushDesktop
{
    public class CommandDialog : Dialog
    {
        public string Command { get; set; }

        /// <summary>
        /// Stays false if the window is closed without pressing OK, since a bool defaults to false.
        /// </summary>
        public bool ResultOK { get; set; }

        public CommandDialog() : base()
        {
            this.Title = Options.Lang[L.Command];

            // Starts empty so the bound text area opens blank.
            Command = string.Empty;

            var layout = new DynamicLayout { Spacing = new Size(10, 10), DefaultSpacing = new Size(15, 15), Padding = new Padding(10) };

            var commandTextArea = new TextArea { Width = 200 };
            // Binds the text area's text to this dialog's Command property, so edits are written
            // back to it.
            commandTextArea.TextBinding.Bind(this, c => c.Command);

            layout.AddRow(new Control[] { new Label { Text = Options.Lang[L.Command] + ":", VerticalAlignment = VerticalAlignment.Center } });
            layout.AddRow(new Control[] { commandTextArea });

            Button buttonOK = new Button();
            buttonOK.Text = Options.Lang[L.OK];
            buttonOK.Height = 30;
            buttonOK.Image = ImageManager.Yes;
            buttonOK.BackgroundColor = Colors.Transparent;
            buttonOK.Flat = false;
            Button buttonCancle = new Button();
            buttonCancle.Text = Options.Lang[L.Cancel];
            buttonCancle.Height = 30;
            buttonCancle.Image = ImageManager.No;
            buttonCancle.BackgroundColor = Colors.Transparent;
            buttonCancle.Flat = false;
            buttonOK.Click += (b, e) =>
            {
                this.ResultOK = true;
                this.Close();
            };

            buttonCancle.Click += (b, e) =>
            {
                this.ResultOK = false;
                this.Close();
            };

            layout.AddSeparateRow(null, buttonOK, buttonCancle, null);

            this.Content = layout;

            this.SetWindowLocation(300, 200);
        }
    }
}

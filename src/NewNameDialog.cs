/*
 * Asks for a new name for a path. It shows the full target path and a text box pre-filled with the
 * path's last part. The chosen name is left in NewName for the caller once the dialog closes. Yes
 * is refused while the name is unchanged, and No clears NewName.
 */
using Eto.Drawing;
using Eto.Forms;

using FTPRushCore;
using FTPRushCore.Settings;

using FTPRushDesktop;

namespace FTPRushDesktop
{
    /// <summary>
    /// new name dialog.
    /// </summary>
    public class NewNameDialog : Dialog
    {

        /// <summary>
        /// Starts as the last part of the target path, tracks the text box while open, and is set
        /// to null by the No button.
        /// </summary>
        public string NewName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FTPRushDesktop.NewNameDialog"/> class.
        /// </summary>
        public NewNameDialog(string targetname)
        {
            this.Title = Options.Lang[L.Rename];
            NewName = Rush.GetPathLastPart(targetname);

            DynamicLayout dynamicLayout = new DynamicLayout
            {
                Spacing = new Size(40, 10),
                DefaultSpacing = new Size(15, 15),
                Padding = new Padding(20)
            };

            dynamicLayout.AddRow(
                new Control[]
                {
                        new Label()
                        {
                            Text = $"{Options.Lang[L.WantRenameA]}:{targetname}, {Options.Lang[L.Rename]}"
                        }
                }
            );
            var textBox = new TextBox();
            // The two-way binding updates NewName as the user types, so the Yes handler checks
            // NewName without reading the text box.
            textBox.TextBinding.Bind(this, c => c.NewName);
            dynamicLayout.AddRow(textBox);



            Button btyes = new Button
            {
                Text = Options.Lang[L.Yes],
                Height = 30,
                Image = ImageManager.Yes,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            Button bno = new Button
            {
                Text = Options.Lang[L.No],
                Height = 30,
                Image = ImageManager.No,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            btyes.Click += (b, e) =>
            {
                // An unchanged name only shows a message and leaves the dialog open for another
                // try.
                if (NewName == Rush.GetPathLastPart(targetname))
                {
                    MessageBox.Show(Options.Lang[L.Rename], MessageBoxType.Information);
                    return;
                }
                this.Close();
            };
            bno.Click += (b, e) =>
            {
                this.Close();
                NewName = null;
            };
            // The null spacers on both sides centre the two buttons in their row.
            dynamicLayout.AddSeparateRow(
                        new Control[]
                        {
                            null,
                            btyes,
                            bno,
                            null
                        }
                );

            this.Content = dynamicLayout;

            // Centres the dialog on its screen as if it were 300x200.
            WindowExtension.SetWindowLocation(this, 300, 200);
        }

    }
}

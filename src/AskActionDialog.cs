/*
 * Asks the user what to do when a transfer target already exists. It shows the icon, name, size
 * and date of both the source and the target. It offers overwrite, resume, save-as and skip as one
 * radio group plus an Always check box. The choice is reported through ExistAction and
 * AlwaysAction once the dialog closes: OK maps the checked radio button to a TargetExist value,
 * and Cancel records Skip.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using FTPRushCore.Models;
using FTPRushCore.Settings;

namespace FTPRushDesktop
{
    class AskActionDialog : Dialog
    {
        /// <summary>
        /// Result read after the dialog closes; only the OK and Cancel handlers set it, so closing
        /// the window any other way leaves it at its prior value.
        /// </summary>
        public TargetExist ExistAction { get; set; }

        /// <summary>
        /// Becomes true only when OK is pressed with Always ticked; Cancel does not touch it.
        /// </summary>
        public bool AlwaysAction { get; set; }

        private RadioButton Overwrite;

        private RadioButton Resume;

        private RadioButton Rename;

        private RadioButton Skip;

        private CheckBox Always;

        public AskActionDialog(TransferFileInfo source, TransferFileInfo target)
        {
            var layout = new DynamicLayout { Spacing = new Size(40, 10), DefaultSpacing = new Size(15, 15), Padding = new Padding(20) };
            {
                layout.AddRow(new Label() { Text = Options.Lang[L.Ask_Overwrite] + "," + Options.Lang[L.Choose_Action], Width = 400 });
                layout.AddRow(new Label() { Text = Options.Lang[L.Source_file] });
                layout.AddSeparateRow(ImageManager.GetImage(source), new Label() { Text = source.Name });
                layout.AddSeparateRow(new Label() { Text = source.Size.FormatBytes() }, new Label() { Text = source.Date });
                layout.AddRow(null);
                layout.AddRow(new Label() { Text = Options.Lang[L.Target_file] });
                layout.AddSeparateRow(ImageManager.GetImage(target), new Label() { Text = target.Name });
                layout.AddSeparateRow(new Label() { Text = target.Size.FormatBytes() }, new Label() { Text = target.Date });
                layout.AddRow(null);

                Overwrite = new RadioButton() { Text = Options.Lang[L.Overwrite] };
                Overwrite.Checked = true;
                // Passing Overwrite as the controller puts all four buttons in one exclusive
                // group, so only one is checked at a time, starting with Overwrite.
                Resume = new RadioButton(Overwrite) { Text = Options.Lang[L.Resume] };
                Rename = new RadioButton(Overwrite) { Text = Options.Lang[L.Save_as] };
                Skip = new RadioButton(Overwrite) { Text = Options.Lang[L.Skip] };
                Always = new CheckBox() { Text = Options.Lang[L.Always] };

                layout.AddRow(Overwrite);
                // Resume is shown only when the target allows appending; otherwise the button
                // still belongs to the group but is never displayed, and because Overwrite starts
                // checked, Resume cannot become selected.
                if (!target.NoAppend)
                {
                    layout.AddRow(Resume);
                }

                layout.AddRow(Rename);
                layout.AddRow(Skip);
                layout.AddRow(Always);

                Button buttonOK = new Button();
                buttonOK.Text = Options.Lang[L.OK];
                buttonOK.Height = 32;
                buttonOK.Width = 98;
                buttonOK.Image = ImageManager.Yes;
                buttonOK.BackgroundColor = Colors.Transparent;
                buttonOK.Flat = false;

                Button buttonCancle = new Button();
                buttonCancle.Text = Options.Lang[L.Cancel];
                buttonCancle.Height = 32;
                buttonCancle.Width = 98;
                buttonCancle.Image = ImageManager.No;
                buttonCancle.BackgroundColor = Colors.Transparent;
                buttonCancle.Flat = false;

                buttonOK.Click += (b, e) =>
                {
                    // Tested in the order Overwrite, Resume, Rename; anything else, including no
                    // selection, falls through to Skip.
                    if (Overwrite.Checked)
                    {
                        ExistAction = TargetExist.Overwrite;
                    }
                    else if (Resume.Checked)
                    {
                        ExistAction = TargetExist.Resume;
                    }
                    else if (Rename.Checked)
                    {
                        ExistAction = TargetExist.Rename;
                    }
                    else
                    {
                        ExistAction = TargetExist.Skip;
                    }

                    // CheckBox.Checked is nullable to support a third state; a null value counts
                    // as false.
                    AlwaysAction = Always.Checked.HasValue ? Always.Checked.Value : false;

                    Close();
                };

                buttonCancle.Click += (b, e) =>
                {
                    // Cancel means skipping this file; AlwaysAction keeps whatever value it
                    // already had.
                    ExistAction = TargetExist.Skip;
                    Close();
                 };

                layout.AddSeparateRow(null, buttonOK, buttonCancle, null);

            }

            Title = Options.Lang[L.Choose_Action];
            Content = layout;

            this.SetWindowLocation(500, 400);
        }
    }
}

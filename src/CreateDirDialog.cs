/*
 * Asks the user for a new folder name. A text box is two-way bound to DirName, and the OK and
 * Cancel buttons set ResultOK and close the dialog. A caller reads both properties once the dialog
 * has closed; closing it any other way leaves ResultOK at its default of false.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using FTPRushCore.Settings;
using System;

namespace FTPRushDesktop
{
    public class CreateDirDialog : Dialog
    {
        public String DirName { get; set; }
        public Boolean ResultOK { get; set; }
        public CreateDirDialog()
        {
            Title = Options.Lang[L.CreateNewFolder];
            DirName = String.Empty;

            DynamicLayout layout = new DynamicLayout()
            {
                Spacing = new Size(10, 10),
                DefaultSpacing = new Size(15, 15),
                Padding = new Padding(10)
            };

            TextBox nameTxt = new TextBox()
            {
                Width = 200,
            };
            // The two-way binding writes typed text straight into DirName, so the OK handler needs
            // no copy step and Cancel does not clear what was typed.
            nameTxt.TextBinding.Bind(this, c => c.DirName, DualBindingMode.TwoWay);


            layout.AddRow(new Control[]
           {
                new Label()
                {
                    Text = Options.Lang[L.Name]+":",
                     VerticalAlignment = VerticalAlignment.Center,
                }
           });
            layout.AddRow(new Control[] { nameTxt });


            Button okBtn = new Button()
            {
                Text = Options.Lang[L.Ok],
                Height = 30,
                Image = ImageManager.Yes,
                BackgroundColor = Colors.Transparent,
                Flat = false,
            };

            Button cancelBtn = new Button()
            {
                Text = Options.Lang[L.Cancel],
                Height = 30,
                Image = ImageManager.No,
                BackgroundColor = Colors.Transparent,
                Flat = false,
            };

            okBtn.Click += (b, e) =>
            {
                ResultOK = true;
                Close();
            };

            cancelBtn.Click += (b, e) =>
            {
                ResultOK = false;
                Close();
            };


            // The null entries become stretchable space on both sides, which keeps the two buttons
            // centred in their own row.
            layout.AddSeparateRow(null, okBtn, cancelBtn, null);

         

            Content = layout;

            // Centres a 300 by 100 box on the dialog's screen; WindowExtension describes when this
            // is skipped and the dialog keeps its default place.
            this.SetWindowLocation(300, 100);
        }
    }
}

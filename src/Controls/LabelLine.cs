/*
 * Shows a label followed by a horizontal divider made of a 1-pixel dark line over a 1-pixel light
 * line, giving an engraved look.
 */
using Eto.Drawing;
using Eto.Forms;

namespace FTPRushDesktop.Controls
{
    class LabelLine : Panel
    {
        public LabelLine(string text)
        {
            Label label = new Label { Text = text };
            Drawable darkLine = new Drawable { Height = 1, BackgroundColor = Colors.DarkGray };
            Drawable lightLine = new Drawable { Height = 1, BackgroundColor = SystemColors.ControlBackground };
            StackLayout divider = new StackLayout { Spacing = 0, Padding = 0, Items = { darkLine, lightLine }, VerticalContentAlignment = VerticalAlignment.Center };
            // Vertical centering lines the 2-pixel divider up with the middle of the label text.
            Content = new StackLayout { Spacing = 1, Orientation = Orientation.Horizontal, VerticalContentAlignment = VerticalAlignment.Center, Items = { label, divider } };
        }
    }
}

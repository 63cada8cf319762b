/*
 * Wraps a control in a panel with the system control background; the dark gray outer background
 * shows through the 1-pixel padding as a border.
 */
using Eto.Drawing;
using Eto.Forms;

namespace FTPRushDesktop.Controls
{
    class Frame : Drawable
    {        
        public Frame(Control content, int width = 0)
        {
            Panel panel = new Panel { Content = content, BackgroundColor = SystemColors.ControlBackground };
            // A width of 0 leaves the panel's width to the layout.
            if(width != 0)
            {
                panel.Width = width;
            }
            Content = panel;
            BackgroundColor = Colors.DarkGray;
            Padding = new Padding(1, 1, 1, 1);
        }        
    }
}

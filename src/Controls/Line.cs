/*
 * Draws a 1-pixel-high dark gray horizontal rule.
 */
using Eto.Drawing;
using Eto.Forms;

namespace FTPRushDesktop.Controls
{
    class Line : Drawable
    {
        public Line()
        {
            Height = 1;
            BackgroundColor = Colors.DarkGray;
        } 
    }
}

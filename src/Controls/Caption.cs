/*
 * Draws a titled header strip: a label sits in an inner drawable padded 10 pixels from the left,
 * and that sits in a dark gray outer control whose 1-pixel padding forms a border. On non-Windows
 * systems the inner drawable paints a vertical gradient from c1 at the top to c2 at the bottom. On
 * Windows no paint handler is attached, so Color1 changes the outer background instead. The theme
 * setting is read only in the constructor.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using static FTPRushDesktop.Settings.DesktopOptions;

namespace FTPRushDesktop.Controls
{
    public class Caption : Drawable
    {
        Label label;
        Color c1 = Color.FromGrayscale(0.4f);
        Color c2 = Color.FromGrayscale(0.8f);

        public Caption(string text, int height = 25)            
        {
            // Both branches give c2 the same gray, so only c1 depends on the theme.
            if (DesktopSettings.DarkTheme)
            {
                c1 = Color.FromGrayscale(0.4f);
                c2 = Color.FromGrayscale(0.8f);
            }
            else
            {
                c1 = SystemColors.Highlight;
                c2 = Color.FromGrayscale(0.8f);
            }



            label = new Label { Text = text, VerticalAlignment = VerticalAlignment.Center, Height = height, TextColor = Colors.White };
            // An empty caption keeps the default label font; any other text gets 13-point bold in
            // the default system family.
            if(text != "")
            {
                label.Font = new Font(SystemFonts.Default().Family, 13, FontStyle.Bold);
            }
            Drawable groupbox = new Drawable();
            groupbox.Content = label;
            if (Rush.DeviceOS != DeviceOS.Windows)
            {
                groupbox.Paint += (s, pe) =>
                {
                    int width = groupbox.Width;
                    int boxHeight = groupbox.Height;
                    using (LinearGradientBrush brush = new LinearGradientBrush(c1, c2, new PointF(1, 0), new PointF(1, boxHeight)))
                    {
                        pe.Graphics.FillRectangle(brush, 1, 0, width - 2, boxHeight);
                    }
                    // The 1-pixel side lines use c1 on the left and c2 on the right, framing the
                    // gradient drawn from column 1 to width - 2.
                    pe.Graphics.DrawLine(c1, 0, 0, 0, boxHeight);
                    pe.Graphics.DrawLine(c2, width - 1, 0, width - 1, boxHeight);
                };
            }
            groupbox.Padding = new Padding(10, 0, 0, 0);
            Content = groupbox;
            BackgroundColor = Colors.DarkGray;
            Padding = 1;
        }
        public string Text { get { return label.Text; } set { label.Text = value; } }
        public Color Color1 { set {
                if (Rush.DeviceOS != DeviceOS.Windows)
                {
                    c1 = value;
                }else
                {
                    BackgroundColor = value;
                }
                Invalidate(); } }
        /// <summary>
        /// c2 is read only by the non-Windows paint handler, so on Windows this setter has no
        /// visible effect.
        /// </summary>
        public Color Color2 { set { c2 = value; Invalidate(); } }
        public Font Font { set { label.Font = value; Invalidate(); } }
        public Color TextColor { set { label.TextColor = value; Invalidate(); } }
    }
}

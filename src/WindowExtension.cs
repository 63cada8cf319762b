/*
 * Centres a window of the given size on its screen, but only when it has a screen and the main
 * form starts left of that screen's width and ends past x = 100.
 */
using Eto.Forms;
using FTPRushDesktop.Settings;
using System;

namespace FTPRushDesktop
{
    public static class WindowExtension
    {
        public static void SetWindowLocation(this Eto.Forms.Window window, Int32 width, Int32 height)
        {
            MainForm mainForm = (MainForm)Application.Instance.MainForm;
            if (window.Screen != null)
            {
                if (mainForm.Location.X < window.Screen.Bounds.Width)
                {
                    if (mainForm.Width + mainForm.Location.X > 100)
                    {
                        // A screen at 0,0 sized 1920x1080 with a 300x100 size gives x 810 and y
                        // 490.
                        Int32 x = (Int32)(window.Screen.Bounds.X + (window.Screen.Bounds.Width - width) / 2);
                        Int32 y = (Int32)(window.Screen.Bounds.Y + (window.Screen.Bounds.Height - height) / 2);
                        window.Location = new Eto.Drawing.Point(x, y);
                    }
                }
            }
        }
    }
}

// Stand-in for an Eto platform (headless, no window is drawn): fonts with sizes and a rough
// MeasureString, bitmaps and icons whose size is read from the PNG or ICO header, one 1920x1080
// screen, fixed system colours, and an in-memory clipboard and data objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Headless
{
    static class Drawing
    {
        static Screen primary;
        static readonly Dictionary<string, object> clipboard = new Dictionary<string, object>();

        internal static bool Try(State s, MethodInfo m, object[] a, out object r)
        {
            r = null;
            var d = m.DeclaringType;
            var name = m.Name;
            if (d == typeof(IDataObject) || name.StartsWith("Try") && (s.Is<Clipboard.IHandler>() || s.Is<DataObject.IHandler>()))
                return Data(s, m, a, out r);
            if (d == typeof(DataFormats.IHandler) && name.StartsWith("get_")) { r = name.Substring(4); return true; }
            if (d == typeof(SystemColors.IHandler)) { r = SystemColor(name.Substring(4)); return true; }
            switch (name)
            {
                case "Create" when s.Is<Font.IHandler>(): CreateFont(s, a); return true;
                case "get_Family" when s.Is<Font.IHandler>():
                    r = s.Values.TryGetValue("Family", out var family) ? family : s.Values["Family"] = new FontFamily(s.Get<string>("FamilyName"));
                    return true;
                // Unlike Eto, which measures real glyphs, this stub estimates: width is the
                // longest line's character count times Size times 0.75, and height is the line
                // count times LineHeight. For example, "ab\ncde" at 9 pt gives 3 × 9 × 0.75 =
                // 20.25 by 2 × 14.4 = 28.8.
                case "MeasureString" when s.Is<Font.IHandler>():
                    var lines = ((string)a[0] ?? "").Split('\n');
                    r = new SizeF(lines.Max(l => l.Length) * s.Get<float>("Size") * 0.75f, lines.Length * s.Get<float>("LineHeight"));
                    return true;
                case "Create" when s.Is<FontFamily.IHandler>() && a[0] is string:
                    s.Values["Name"] = s.Values["LocalizedName"] = a[0];
                    return true;
                // Every family counts as installed here, while Eto checks the system's fonts.
                case "FontFamilyAvailable": r = true; return true;

                // Only a PNG or ICO header's size is read and no pixels are decoded, so any other
                // format gets an empty size, where Eto loads the image.
                case "Create" when s.Is<Bitmap.IHandler>():
                    if (a[0] is Stream stream) s.Values["Size"] = Sizes(stream).LastOrDefault();
                    else if (a[0] is string file) using (var f = File.OpenRead(file)) s.Values["Size"] = Sizes(f).LastOrDefault();
                    else if (a[0] is int) s.Values["Size"] = new Size((int)a[0], (int)a[1]);
                    else s.Values["Size"] = new Size((int)a[1], (int)a[2]);
                    return true;
                // Gives a blank bitmap of the requested size instead of copying pixels as Eto
                // does.
                case "Clone" when s.Is<Bitmap.IHandler>():
                    var size = ((Rectangle?)a[0])?.Size ?? s.Get<Size>("Size");
                    r = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppRgba);
                    return true;
                case "Create" when s.Is<Icon.IHandler>():
                    List<IconFrame> frames;
                    if (a[0] is Stream icon) frames = Sizes(icon).Select(x => IconFrame.FromControlObject(1, x)).ToList();
                    else if (a[0] is string path) using (var f = File.OpenRead(path)) frames = Sizes(f).Select(x => IconFrame.FromControlObject(1, x)).ToList();
                    else frames = ((IEnumerable<IconFrame>)a[0]).ToList();
                    s.Values["Frames"] = frames;
                    s.Values["Size"] = frames.Select(x => x.Size).OrderBy(x => x.Width * x.Height).LastOrDefault();
                    return true;
                case "Create" when s.Is<IconFrame.IHandler>():
                    if (a[1] is Func<Stream> load) using (var f = load()) r = Sizes(f).LastOrDefault();
                    else r = a[1] is Stream frame ? Sizes(frame).LastOrDefault() : a[1];
                    return true;
                case "GetPixelSize" when s.Is<IconFrame.IHandler>():
                    var control = ((IconFrame)a[0]).ControlObject;
                    r = control is Size pixels ? pixels : (control as Bitmap)?.Size ?? Size.Empty;
                    return true;
                case "GetBitmap" when s.Is<IconFrame.IHandler>():
                    var px = ((IconFrame)a[0]).PixelSize;
                    r = ((IconFrame)a[0]).ControlObject as Bitmap ?? new Bitmap(px.Width, px.Height, PixelFormat.Format32bppRgba);
                    return true;

                // One fixed 1920x1080 screen, where Eto reports the real displays.
                case "get_PrimaryScreen": r = primary ?? (primary = new Screen()); return true;
                case "get_Screens": r = new[] { primary ?? (primary = new Screen()) }; return true;
                case "get_Bounds" when s.Is<Screen.IHandler>(): r = new RectangleF(0, 0, 1920, 1080); return true;
                case "get_WorkingArea" when s.Is<Screen.IHandler>(): r = new RectangleF(0, 0, 1920, 1040); return true;
                case "get_BitsPerPixel": r = 32; return true;
            }
            return false;
        }

        /// <summary>Family, size (9 pt when unset), style and decoration, and metrics derived from the size.</summary>
        static void CreateFont(State s, object[] a)
        {
            float size = 9;
            s.Values["FamilyName"] = "Sans";
            foreach (var arg in a)
                switch (arg)
                {
                    case FontFamily family: s.Values["Family"] = family; s.Values["FamilyName"] = family.Name; break;
                    case FontTypeface face: s.Values["Typeface"] = face; s.Values["FamilyName"] = face.Family?.Name ?? "Sans"; s.Values["FontStyle"] = face.FontStyle; break;
                    case float f: size = f; break;
                    case FontStyle style: s.Values["FontStyle"] = style; break;
                    case FontDecoration decoration: s.Values["FontDecoration"] = decoration; break;
                    case SystemFont system when system == SystemFont.Bold: s.Values["FontStyle"] = FontStyle.Bold; break;
                }
            var pixels = size * 4 / 3;
            s.Values["Size"] = size;
            s.Values["LineHeight"] = pixels * 1.2f;
            s.Values["Ascent"] = s.Values["Baseline"] = pixels * 0.9f;
            s.Values["Descent"] = pixels * 0.3f;
            s.Values["XHeight"] = pixels * 0.5f;
        }

        /// <summary>The frame sizes in a PNG (one) or ICO (one per entry) image; none for other data.</summary>
        static List<Size> Sizes(Stream stream)
        {
            var sizes = new List<Size>();
            if (stream == null) return sizes;
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            var b = bytes.ToArray();
            int BigEndian(int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                sizes.Add(new Size(BigEndian(16), BigEndian(20)));
            else if (b.Length >= 6 && b[0] == 0 && b[1] == 0 && b[2] == 1 && b[3] == 0)
                for (int i = 0, n = b[4] | b[5] << 8; i < n && 6 + 16 * i + 1 < b.Length; i++)
                    sizes.Add(new Size(b[6 + 16 * i] == 0 ? 256 : b[6 + 16 * i], b[7 + 16 * i] == 0 ? 256 : b[7 + 16 * i]));
            return sizes.OrderBy(x => x.Width * x.Height).ToList();
        }

        /// <summary>
        /// Fixed colours, where Eto reads them from the system theme.
        /// </summary>
        static Color SystemColor(string name)
        {
            switch (name)
            {
                case "Control": return Color.FromRgb(0xF0F0F0);
                case "ControlText": return Colors.Black;
                case "Highlight":
                case "Selection": return Color.FromRgb(0x0078D7);
                case "DisabledText": return Colors.Gray;
                case "LinkText": return Colors.Blue;
                case "HighlightText":
                case "SelectionText": return Colors.White;
                default: return Colors.White; // ControlBackground, WindowBackground
            }
        }

        /// <summary>
        /// IDataObject on the clipboard (one store for the process) and on each DataObject: Text,
        /// Html, Image and Uris are kept under those names, which DataFormats also answers with.
        /// </summary>
        static bool Data(State s, MethodInfo m, object[] a, out object r)
        {
            r = null;
            // The clipboard is a dictionary shared within this process only, not the system
            // clipboard that Eto uses.
            var data = s.Is<Clipboard.IHandler>() ? clipboard
                : (Dictionary<string, object>)(s.Values.TryGetValue("_data", out var own) ? own : s.Values["_data"] = new Dictionary<string, object>());
            var name = m.Name;
            object value;
            lock (data)
            {
                if (name.StartsWith("get_Contains")) r = data.ContainsKey(name.Substring(12));
                else if (name == "get_Types") r = data.Keys.ToArray();
                else if (name.StartsWith("get_")) r = data.TryGetValue(name.Substring(4), out value) ? value : null;
                else if (name.StartsWith("set_")) data[name.Substring(4)] = a[0];
                else if (name.StartsWith("Set") || name == "TrySetObject") { data[(string)a[1]] = a[0]; r = true; }
                else if (name == "Contains") r = data.ContainsKey((string)a[0]);
                else if (name == "Clear") data.Clear();
                else if (name == "TryGetObject") { r = data.TryGetValue((string)a[0], out value); a[2] = value; }
                else
                {
                    data.TryGetValue((string)a[0], out value);
                    var type = a.Length > 1 ? (Type)a[1] : m.ReturnType;
                    r = type.IsInstanceOfType(value) ? value : type.IsValueType ? Activator.CreateInstance(type) : null;
                }
            }
            if (m.ReturnType == typeof(void)) r = null;
            return true;
        }
    }
}

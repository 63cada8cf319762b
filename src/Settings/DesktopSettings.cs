/*
 * Defines the persisted desktop appearance and layout settings, plus the tree types used to show
 * option sections. DesktopSettings is filled with defaults by its constructor and then overwritten
 * by Json.NET for each property present in the file. Two serialization callbacks keep the
 * background and status colors following the system palette when they were left at it. Section is
 * a node that is also the list of its child sections, and SectionTreeItem mirrors a Section tree
 * as items a tree grid can display.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FTPRushDesktop.Settings
{
    public class DesktopSettings
    {
        public Color CommandColor { get; set; }
        public Color ResponseColor { get; set; }
        public Color StatusColor { get; set; }
        public Color ErrorColor { get; set; }
        public Color BackgroundColor { get; set; }

        public string FontFamily { get; set; }
        public float FontSize { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontDecoration FontDecoration { get; set; }

        public Point MainFormLocaltion { get; set; }
        public Size MainFormSize { get; set; }

        public bool MainFormMaximized { get; set; }

        public int LogWindowHeight { get; set; }

        public int FileViewHeight { get; set; }

        public int LocalFileViewWidth { get; set; }

        public int FirstViewNameWidth { get; set; }
        public int FirstViewSizeWidth { get; set; }
        public int FirstViewModifyWidth { get; set; }

        public int SecondViewNameWidth { get; set; }
        public int SecondViewSizeWidth { get; set; }
        public int SecondViewModifyWidth { get; set; }

        public int LastSelectedServer { get; set; }

        public bool ShowLogWindow { get; set; }
        public bool ShowTransferWindow { get; set; }

        public bool ShowToolbar { get; set; }

        public bool DefaultBackgroundColor { get; set; }
        public bool DefaultStatusColor { get; set; }

        public bool DarkTheme { get; set; }

        /// <summary>
        /// Values set here remain for any property absent from a loaded file, because Json.NET
        /// calls this constructor before populating properties.
        /// </summary>
        public DesktopSettings()
        {
            ResponseColor = Color.FromArgb(0, 200, 0, 255);
            StatusColor = SystemColors.ControlText;
            CommandColor = Color.FromArgb(0, 0, 255, 255);
            ErrorColor = Color.FromArgb(255, 0, 0, 255);
            BackgroundColor = SystemColors.ControlBackground;

            // Each font field is read from the platform default font requested with size 12.
            FontFamily = SystemFonts.Default(12).FamilyName;
            FontSize = SystemFonts.Default(12).Size;
            FontStyle = SystemFonts.Default(12).FontStyle;
            FontDecoration = SystemFonts.Default(12).FontDecoration;

            MainFormLocaltion = new Point(0, 0);
            MainFormSize = new Size(800, 800);

            LogWindowHeight = 0;
            FileViewHeight = 0;

            LocalFileViewWidth = 0;

            FirstViewNameWidth = 0;
            FirstViewSizeWidth = 0;
            FirstViewModifyWidth = 0;

            SecondViewNameWidth = 0;
            SecondViewSizeWidth = 0;
            SecondViewModifyWidth = 0;

            // Maximized starts true on every platform except Mac, where it stays false.
            if (Rush.DeviceOS != DeviceOS.Mac)
                MainFormMaximized = true;

            LastSelectedServer = -1;

            ShowLogWindow = true;
            ShowTransferWindow = true;
            ShowToolbar = true;

            DefaultBackgroundColor = false;
            DefaultStatusColor = false;
            DarkTheme = true;
        }

        /// <summary>
        /// Before writing, records whether each of these two colors equals the current system
        /// color, so the file marks them as following the system. Both flags are cleared first so a
        /// stale true is not kept after a custom color was chosen.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            DefaultBackgroundColor = false;
            DefaultStatusColor = false;
            try
            {
                if (BackgroundColor == SystemColors.ControlBackground)
                    DefaultBackgroundColor = true;
                if (StatusColor == SystemColors.ControlText)
                    DefaultStatusColor = true;
            }
            catch (Exception)
            {
            }
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            try
            {
                // A flag set at save time replaces the stored color with this run's system color,
                // so a changed system theme is picked up on load.
                if (DefaultBackgroundColor)
                {
                    BackgroundColor = SystemColors.ControlBackground;
                }

                if (DefaultStatusColor)
                {
                    StatusColor = SystemColors.ControlText;
                }

            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Options tree node that is itself the list of its children. The base Save visits every child
    /// depth-first, so an override must call base.Save to keep nested sections saved.
    /// </summary>
    internal abstract class Section : List<Section>
    {
        public abstract string GetText();
        public abstract Control Generate();
        public virtual void Save()
        {
            foreach (var section in this)
            {
                section.Save();
            }
        }
        public virtual void SetText(string text)
        {
        }
        public virtual bool Check()
        {
            return true;
        }

        public virtual Image GetImage()
        {
            // Sections without their own icon get this embedded image at 16x16.
            return Bitmap.FromResource("FTPRushDesktop.Images.defaultfile.png").WithSize(16,16);
        }
    }

    internal class SectionTreeItem : List<SectionTreeItem>, ITreeGridItem<SectionTreeItem>
    {
        Section _section;
        Image _image;
        /// <summary>
        /// Text reads and writes through the section; SetText does nothing unless the section
        /// overrides it.
        /// </summary>
        public string Text { get => _section.GetText(); set => _section.SetText(value); }
        public Section Section => _section;
        public Image Image { get => _image; set => _image = value; }

        public bool Expanded { get; set; }

        public bool Expandable => Count > 0;

        public ITreeGridItem Parent { get; set; }

        public Control Panel { get; set; }

        /// <summary>
        /// Builds the whole item tree recursively at construction, calling Generate once per
        /// section so each panel exists before display. Every item starts expanded and each child's
        /// Parent is the item that created it.
        /// </summary>
        public SectionTreeItem(Section section)
        {
            _section = section;
            _image = section.GetImage();
            Panel = _section.Generate();
            Expanded = true;
            foreach (var child in _section)
            {
                var item = new SectionTreeItem(child);
                item.Parent = this;
                base.Add(item);
            }
        }
    }
}

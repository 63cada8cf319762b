using System;
using System.IO;
using System.Text;
using Eto.Drawing;
using Eto.Forms;

namespace FTPRushDesktop
{
    // The program was written for a customised Eto. These classes add the members it uses that
    // Eto 2.13 lacks; being in namespace FTPRushDesktop, they stand for Eto's own in every file of
    // the program. They only hold what they are given: drawing them is the platform's work.

    public class Button : Eto.Forms.Button
    {
        public bool Flat { get; set; }
    }

    public class ToggleButton : Eto.Forms.ToggleButton
    {
        public bool Flat { get; set; }
    }

    /// <summary>
    /// A tab holding two panes: Text and Image name the first pane's site, Text2 and Image2 the
    /// second's, and ImageCenter shows which way a transfer may go.
    /// </summary>
    public class DocumentPage : Eto.Forms.DocumentPage
    {
        public string Text2 { get; set; }
        public Image Image2 { get; set; }
        public Image ImageCenter { get; set; }

        public void Update()
        {
            Invalidate();
        }
    }

    public class DocumentPageEventArgs : Eto.Forms.DocumentPageEventArgs
    {
        /// <summary>
        /// Which half of the tab was double-clicked: 0 the first pane, 1 the second.
        /// </summary>
        public int Index { get; }

        public DocumentPageEventArgs(Eto.Forms.DocumentPage page, int index = -1) : base(page)
        {
            Index = index;
        }
    }

    public class DocumentControl : Eto.Forms.DocumentControl
    {
        /// <summary>
        /// The menu a right click on a tab opens: the control's context menu.
        /// </summary>
        public ContextMenu TabMenu
        {
            get { return ContextMenu; }
            set { ContextMenu = value; }
        }

        /// <summary>
        /// Draws the tab strip in the dark theme's colours.
        /// </summary>
        public bool Gray { get; set; }

        public new event EventHandler<DocumentPageEventArgs> PageClosed;
        public event EventHandler<DocumentPageEventArgs> PageDoubleClicked;
        public event EventHandler<EventArgs> AddPageClicked;

        public new DocumentPage SelectedPage => (DocumentPage)base.SelectedPage;

        public DocumentControl()
        {
            base.PageClosed += (sender, e) => PageClosed?.Invoke(this, e as DocumentPageEventArgs ?? new DocumentPageEventArgs(e.Page));
        }

        static readonly object callback = new Callback();

        protected override object GetCallback() => callback;

        /// <summary>
        /// Raises PageDoubleClicked: a double-click on half a tab, e.Index.
        /// </summary>
        protected virtual void OnPageDoubleClicked(DocumentPageEventArgs e) => PageDoubleClicked?.Invoke(this, e);

        /// <summary>
        /// Raises AddPageClicked: a click on the tab strip's "+".
        /// </summary>
        protected virtual void OnAddPageClicked(EventArgs e) => AddPageClicked?.Invoke(this, e);

        /// <summary>
        /// The calls a platform makes: Eto's own, and the two above.
        /// </summary>
        protected new class Callback : Eto.Forms.DocumentControl.Callback
        {
            public void OnPageDoubleClicked(DocumentControl widget, DocumentPageEventArgs e) => widget.OnPageDoubleClicked(e);

            public void OnAddPageClicked(DocumentControl widget, EventArgs e) => widget.OnAddPageClicked(e);
        }

        /// <summary>
        /// Closes the page as its close button does.
        /// </summary>
        public void ClosePage(int index)
        {
            var page = Pages[index];
            Pages.RemoveAt(index);
            OnPageClosed(new DocumentPageEventArgs(page));
        }
    }

    public static class EtoExtensions
    {
        /// <summary>
        /// Appends text in a colour.
        /// </summary>
        public static void Add(this ITextBuffer buffer, string text, Color color)
        {
            var stream = new MemoryStream();
            buffer.Save(stream, RichTextAreaFormat.PlainText);
            int start = Encoding.UTF8.GetString(stream.ToArray()).Length;
            buffer.Insert(start, text);
            buffer.SetForeground(new Range<int>(start, start + text.Length - 1), color);
        }

        /// <summary>
        /// Adds an empty cell that takes the room left over.
        /// </summary>
        public static void Add(this DynamicLayout layout)
        {
            layout.Add(null);
        }
    }
}

// Stand-in for an Eto platform (headless, no window is drawn): the driver for programs and tests.
using System;
using System.Collections.Concurrent;
using Eto.Forms;

namespace Eto.Headless
{
    /// <summary>
    /// Drives the headless platform. A test usually runs the program on a thread of its own:
    /// <code>
    /// var ui = new Thread(() => new RushApplication("Eto.Headless.HeadlessPlatform, Eto.Headless").Run(new MainForm(args)));
    /// Headless.WindowOpened += w => { if (w is MainForm) shown.Set(); };
    /// ui.Start(); shown.Wait();
    /// Application.Instance.Invoke(() => ...);   // from the test thread: marshals and waits
    /// </code>
    /// <list type="bullet">
    /// <item>WindowOpened runs on the UI thread, from its queue, after Form.Show, Dialog.ShowModal or
    /// ShowModalAsync; it may set control values, PerformClick buttons and Close the window. While a
    /// dialog is modal a nested pump runs, so Invoke and AsyncInvoke from other threads still work
    /// (Invoke waits for its action: open a dialog you mean to drive from another thread with AsyncInvoke).</item>
    /// <item>A modal dialog still open after ModalTimeout is closed, and a TimeoutException goes to Errors.</item>
    /// <item>MenuShown runs on the UI thread when a ContextMenu is shown (after its Opening event).</item>
    /// <item>MessageBox.Show records its text in Messages and returns the next MessageBoxAnswers entry,
    /// else the default button (the given one, else the first: OK or Yes).</item>
    /// <item>Open and save file dialogs take the next FileAnswers entry as the file name, folder dialogs
    /// the next FolderAnswers entry as the directory; null or an empty queue is Cancel.</item>
    /// <item>Errors holds exceptions that escaped actions run by the UI queue (also raised as
    /// Application.UnhandledException) and modal timeouts.</item>
    /// <item>Raise calls a widget's callback, e.g. Raise(grid, "OnMouseDoubleClick", new MouseEventArgs(...)),
    /// to stand in for user input. GetCellAt and GetDragInfo put row i at y = i * RowHeight (20 when
    /// unset) and columns left to right by Width (100 when unset).</item>
    /// <item>Invoke from another thread throws TimeoutException if the UI thread has not run it within InvokeTimeout.</item>
    /// <item>Closing the main form quits the application (raising Terminating), as on Windows and Linux.</item>
    /// </list>
    /// Application.Instance caches its platform per thread: a thread that saw an earlier application keeps it.
    /// </summary>
    public static class Headless
    {
        public static event Action<Window> WindowOpened;
        public static event Action<ContextMenu> MenuShown;
        public static TimeSpan ModalTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public static TimeSpan InvokeTimeout { get; set; } = TimeSpan.FromSeconds(60);
        public static readonly ConcurrentQueue<DialogResult> MessageBoxAnswers = new ConcurrentQueue<DialogResult>();
        public static readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<string> FileAnswers = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<string> FolderAnswers = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();

        /// <summary>Calls the widget's callback method (e.g. "OnMouseDown") with the widget and <paramref name="e"/>.</summary>
        public static void Raise(Widget widget, string callbackMethod, EventArgs e) => Handler.Of(widget)?.Raise(callbackMethod, e);

        /// <summary>Clears the hooks, queues and records and restores the timeouts.</summary>
        public static void Reset()
        {
            WindowOpened = null;
            MenuShown = null;
            ModalTimeout = TimeSpan.FromSeconds(10);
            InvokeTimeout = TimeSpan.FromSeconds(60);
            while (MessageBoxAnswers.TryDequeue(out _)) { }
            while (Messages.TryDequeue(out _)) { }
            while (FileAnswers.TryDequeue(out _)) { }
            while (FolderAnswers.TryDequeue(out _)) { }
            while (Errors.TryDequeue(out _)) { }
        }

        internal static void RaiseWindowOpened(Window window) => WindowOpened?.Invoke(window);

        internal static void RaiseMenuShown(ContextMenu menu) => MenuShown?.Invoke(menu);
    }
}

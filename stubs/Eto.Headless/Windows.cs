// Stand-in for an Eto platform (headless, no window is drawn): windows, modal dialogs, message
// boxes, file and folder dialogs and context menus. Nothing is displayed; a driver answers
// through the Headless class.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;

namespace Eto.Headless
{
    static class Windows
    {
        internal static bool Try(State s, MethodInfo m, object[] a, out object r)
        {
            r = null;
            switch (m.Name)
            {
                case "Show" when s.Is<Form.IHandler>(): Open(s, false); return true;
                case "ShowModal" when s.Is<Dialog.IHandler>(): ShowModal(s); return true;
                case "ShowModalAsync" when s.Is<Dialog.IHandler>(): r = Open(s, true); return true;
                case "Close" when s.Is<Window.IHandler>(): Close(s); return true;
                case "ShowDialog" when s.Is<MessageBox.IHandler>(): r = Message(s); return true;
                case "ShowDialog" when s.Is<CommonDialog.IHandler>(): r = Common(s); return true;
                case "get_Filenames" when s.Is<OpenFileDialog.IHandler>():
                    var file = s.Get<string>("FileName");
                    r = string.IsNullOrEmpty(file) ? new string[0] : new[] { file };
                    return true;
                case "Show" when s.Is<ContextMenu.IHandler>():
                    s.Raise("OnOpening", EventArgs.Empty);
                    try { Headless.RaiseMenuShown((ContextMenu)s.Widget); } catch (Exception x) { Loop.Report(x); }
                    return true;
            }
            return false;
        }

        /// <summary>Shows a window; the driver's WindowOpened runs from the UI queue. The task ends at Close.</summary>
        static Task Open(State s, bool modalAsync)
        {
            var w = (Window)s.Widget;
            if (s.Values.TryGetValue("_done", out var d) && !((TaskCompletionSource<bool>)d).Task.IsCompleted)
                return ((TaskCompletionSource<bool>)d).Task; // already open
            var done = new TaskCompletionSource<bool>();
            s.Values["_done"] = done;
            s.Values["_closed"] = false;
            s.Values["Visible"] = true;
            Controls.RaiseShown(w);
            if (!s.Get<Eto.Drawing.Size>("Size").IsEmpty) s.Raise("OnSizeChanged", EventArgs.Empty);
            Loop.Post(() =>
            {
                if (done.Task.IsCompleted) return;
                try { Headless.RaiseWindowOpened(w); }
                catch (Exception x) { Loop.Report(x); if (w is Dialog) Close(s); }
            });
            if (modalAsync)
            {
                var timer = new Timer(_ => Loop.Post(() => { if (!done.Task.IsCompleted) TimedOut(s); }),
                    null, Headless.ModalTimeout, Timeout.InfiniteTimeSpan);
                done.Task.ContinueWith(t => timer.Dispose());
            }
            return done.Task;
        }

        /// <summary>Blocks in a nested pump (Invoke and AsyncInvoke still run) until Close, Quit or the timeout.</summary>
        static void ShowModal(State s)
        {
            var done = Open(s, false);
            if (!Loop.Pump(() => done.IsCompleted || Loop.Quitting, Headless.ModalTimeout)) TimedOut(s);
        }

        static void TimedOut(State s)
        {
            Loop.Report(new TimeoutException("Eto.Headless: dialog '" + ((Window)s.Widget).Title
                + "' was still open after " + Headless.ModalTimeout + " and was closed"));
            Close(s);
            Finish(s);
        }

        /// <summary>Closing (cancellable), then Closed; closing the main form quits, as on Windows and Linux.</summary>
        internal static void Close(State s)
        {
            if (s.Get<bool>("_closed")) return;
            var e = new CancelEventArgs();
            s.Raise("OnClosing", e);
            if (e.Cancel) return;
            s.Values["_closed"] = true;
            s.Values["Visible"] = false;
            s.Raise("OnClosed", EventArgs.Empty);
            Finish(s);
            if (s.Widget == (Loop.App?.Widget as Application)?.MainForm) Loop.Quit();
        }

        static void Finish(State s)
        {
            if (s.Values.TryGetValue("_done", out var d)) ((TaskCompletionSource<bool>)d).TrySetResult(true);
        }

        /// <summary>The next queued answer, else the default button: No or Cancel when asked for, else OK or Yes.</summary>
        static DialogResult Message(State s)
        {
            Headless.Messages.Enqueue(s.Get<string>("Text"));
            if (Headless.MessageBoxAnswers.TryDequeue(out var answer)) return answer;
            var preferred = s.Get<MessageBoxDefaultButton>("DefaultButton"); // OK and Yes share a value
            if (preferred == MessageBoxDefaultButton.No) return DialogResult.No;
            if (preferred == MessageBoxDefaultButton.Cancel) return DialogResult.Cancel;
            var buttons = s.Get<MessageBoxButtons>("Buttons");
            return buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel ? DialogResult.Yes : DialogResult.Ok;
        }

        /// <summary>File and folder dialogs take the next queued answer; none, or null, is Cancel.</summary>
        static DialogResult Common(State s)
        {
            string answer = null;
            if (s.Is<FileDialog.IHandler>()) Headless.FileAnswers.TryDequeue(out answer);
            else if (s.Is<SelectFolderDialog.IHandler>()) Headless.FolderAnswers.TryDequeue(out answer);
            if (answer == null) return DialogResult.Cancel;
            s.Values[s.Is<FileDialog.IHandler>() ? "FileName" : "Directory"] = answer;
            return DialogResult.Ok;
        }
    }
}

// Stand-in for an Eto platform (headless, no window is drawn): the UI thread's run loop.
// Application.Run pumps a queue of actions on its own thread until Quit; modal dialogs pump the
// same queue in a nested loop, and a SynchronizationContext brings `await` back to that thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Eto.Headless
{
    static class Loop
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static Thread ui;
        internal static State App;
        internal static bool Quitting;

        internal static bool OnUiThread => ui == null || ui == Thread.CurrentThread;

        static readonly UiContext context = new UiContext();

        /// <summary>
        /// The Application's handler was made: its thread is the UI thread until Run says otherwise,
        /// and, as on a real platform, `await` there comes back to the loop from now on.
        /// </summary>
        internal static void Attach(State app)
        {
            App = app;
            ui = Thread.CurrentThread;
            Quitting = false;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        internal static void Run()
        {
            ui = Thread.CurrentThread;
            Quitting = false;
            SynchronizationContext.SetSynchronizationContext(context);
            App.Raise("OnInitialized", EventArgs.Empty);
            Pump(() => Quitting, null);
        }

        /// <summary>Raises Terminating on the UI thread; unless cancelled, every pump returns.</summary>
        internal static void Quit()
        {
            if (!OnUiThread) { Send(Quit); return; }
            if (Quitting) return;
            var e = new CancelEventArgs();
            App.Raise("OnTerminating", e);
            if (e.Cancel) return;
            Quitting = true;
            // As on Windows, quitting closes the main form: it gets Closing and Closed.
            var main = Handler.Of((App.Widget as Eto.Forms.Application)?.MainForm);
            if (main != null) Windows.Close(main);
            lock (gate) Monitor.PulseAll(gate);
        }

        internal static void Post(Action action)
        {
            lock (gate) { queue.Enqueue(action); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs inline on the UI thread, else queues and waits, passing back any exception.</summary>
        internal static void Send(Action action)
        {
            if (OnUiThread) { action(); return; }
            Exception error = null;
            var done = new ManualResetEventSlim();
            Post(() => { try { action(); } catch (Exception x) { error = x; } finally { done.Set(); } });
            if (!done.Wait(Headless.InvokeTimeout))
                throw new TimeoutException("Eto.Headless: the UI thread did not run an Invoke within " + Headless.InvokeTimeout);
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Runs queued actions until <paramref name="done"/>; false when the timeout passed first.</summary>
        internal static bool Pump(Func<bool> done, TimeSpan? timeout)
        {
            var end = timeout.HasValue ? DateTime.UtcNow + timeout.Value : DateTime.MaxValue;
            while (!done())
            {
                if (DateTime.UtcNow >= end) return false;
                Action action = null;
                lock (gate)
                {
                    if (queue.Count == 0) Monitor.Wait(gate, 50);
                    if (queue.Count > 0) action = queue.Dequeue();
                }
                if (action != null) RunSafely(action);
            }
            return true;
        }

        /// <summary>Runs the actions queued so far (Application.RunIteration).</summary>
        internal static void RunIteration()
        {
            int count;
            lock (gate) count = queue.Count;
            while (count-- > 0)
            {
                Action action;
                lock (gate) action = queue.Count > 0 ? queue.Dequeue() : null;
                if (action != null) RunSafely(action);
            }
        }

        static void RunSafely(Action action)
        {
            try { action(); }
            catch (Exception x) { Report(x); }
        }

        /// <summary>An exception nobody caught on the UI thread: kept in Headless.Errors and raised as UnhandledException.</summary>
        internal static void Report(Exception x)
        {
            Headless.Errors.Enqueue(x);
            Console.Error.WriteLine("Eto.Headless: " + x);
            try { App?.Raise("OnUnhandledException", new UnhandledExceptionEventArgs(x, false)); }
            catch (Exception inner) { Headless.Errors.Enqueue(inner); }
        }

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Loop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Loop.Send(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

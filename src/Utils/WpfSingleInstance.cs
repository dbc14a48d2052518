/*
 * Uses a named event as a signal between processes. If an event with that name already exists,
 * this process sets it and shuts its application down. Otherwise it creates the event and
 * registers a thread-pool wait; whenever the event is set, the wait hands work to the
 * application's dispatcher, which restores the main window and activates it.
 */
using System;
using System.Threading;
using System.Windows;
using MediaController.ViewUtils;

namespace MediaController.Utils
{
    /// <summary>
    /// Keeps one instance running: a second launch signals the first one's named event, which
    /// brings the first one's main window forward, and shuts itself down.
    /// </summary>
    public static class WpfSingleInstance
    {
        private static EventWaitHandle _event;

        public static void Make(string name, Application app)
        {
            IntPtr handle = UnsafeNativeMethods.OpenEvent(OpenEventFlags.EVENT_ALL_ACCESS, false, name);
            if (handle != IntPtr.Zero)
            {
                // The native handle only tests whether the event exists, so it is closed before
                // the managed handle opens the same event.
                UnsafeNativeMethods.CloseHandle(handle);
                using (EventWaitHandle existing = EventWaitHandle.OpenExisting(name))
                    existing.Set();
                app.Shutdown();
                return;
            }

            _event = new EventWaitHandle(false, EventResetMode.AutoReset, name);
            // With executeOnlyOnce false the wait stays registered, and auto-reset lets every
            // later launch trigger it again.
            ThreadPool.RegisterWaitForSingleObject(_event, (state, timedOut) =>
                app.Dispatcher.BeginInvoke(new Action(() => BringToFront(app))), null, Timeout.Infinite, false);
        }

        private static void BringToFront(Application app)
        {
            Window window = app.MainWindow;
            if (window == null)
                return;
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
        }
    }
}

// Stand-in for the missing WelraTra library: only the members this program calls.
using System;
using System.Windows;
using System.Windows.Threading;

namespace WelraTra.Helper
{
    /// <summary>
    /// Runs actions on the UI thread: through the dispatcher of the WPF application, or directly
    /// when there is no application (or dispatcher) or the caller already is on its thread.
    /// </summary>
    public static class UIAction
    {
        /// <summary>
        /// Runs the action on the UI thread and returns when it has run.
        /// </summary>
        public static void Invoke(Action action)
        {
            if (action == null)
                return;

            Dispatcher dispatcher = GetDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Queues the action on the UI thread and returns at once; on the UI thread itself (or
        /// without an application) the action runs directly.
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            if (action == null)
                return;

            Dispatcher dispatcher = GetDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        private static Dispatcher GetDispatcher()
        {
            Application application = Application.Current;
            return application?.Dispatcher;
        }
    }
}

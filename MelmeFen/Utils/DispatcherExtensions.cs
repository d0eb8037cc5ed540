using System;
using System.Windows.Threading;

namespace MelmeFen.Utils
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the action at once on the dispatcher's thread, otherwise queues it there.
        /// </summary>
        public static void BeginInvokeIfRequired(this Dispatcher dispatcher, Action action)
        {
            BeginInvokeIfRequired(dispatcher, action, DispatcherPriority.Normal);
        }

        public static void BeginInvokeIfRequired(this Dispatcher dispatcher, Action action, DispatcherPriority priority)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(priority, action);
        }
    }
}

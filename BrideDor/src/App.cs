/*
 * The WPF application object of the add-in. Inside Word or Outlook no Application exists until the
 * first window needs one; EnsureApp creates it once, kept alive until explicit shutdown, so that
 * Application.Current, its dispatcher and application-level resources are there for every view.
 */
using System.Windows;

namespace BrideDor
{
    public class App : Application
    {
        private static readonly object _lock = new object();

        public static void EnsureApp()
        {
            if (Current != null) return;
            lock (_lock)
            {
                if (Current == null)
                    new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            }
        }
    }
}

/*
 * Throttler limits how often an action runs. A call that arrives sooner than interval milliseconds
 * after the last run is deferred on a one-shot timer to the end of that window, and it replaces
 * any pending deferred call; a later call runs right away on a task. WebBrowserHelper reaches the
 * ActiveX browser behind a WPF WebBrowser through a COM service query on its document.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace BrideDor.Utils
{
    internal class Throttler
    {
        /// <summary>
        /// Starts a year in the past, so the first Throttle call always takes the run-now branch,
        /// since even int.MaxValue milliseconds is under a month.
        /// </summary>
        private DateTime _timerStarted { get; set; } = DateTime.UtcNow.AddYears(-1);

        private System.Timers.Timer _timer;

        // note the action do not gets executed on main thread
        public void Throttle(int interval, Action<object> action, object param = null)
        {
            // Drops any pending deferred call, so within one window only the most recent action
            // and param run.
            _timer?.Stop();
            _timer = null;

            var now = DateTime.UtcNow;
            if (now.Subtract(_timerStarted).TotalMilliseconds < interval)
            {
                // execute in interval after last delay
                interval = interval - (int)now.Subtract(_timerStarted).TotalMilliseconds;
                // Example: with an interval of 500 and a last run 200 ms ago, the timer gets 300
                // ms, so the action fires 500 ms after the last run.
                var timer = new System.Timers.Timer(interval);
                _timer = timer;
                _timer.Elapsed += (s, e) =>
                {
                    // A timer that a later call has replaced may still raise Elapsed; comparing it
                    // against the field discards that stale callback.
                    if (_timer != timer)
                        return;
                    _timer?.Stop();
                    _timer = null;
                    action(param);
                    _timerStarted = DateTime.UtcNow;
                };
                _timer.AutoReset = false;
                _timer.Start();
            }
            else
            {
                // execute now
                Task.Factory.StartNew(() =>
                {
                    action(param);
                });
                _timerStarted = DateTime.UtcNow;
            }
        }
    }

    /// <summary>
    /// Helper class to use the Active X Webbrowser from WebBrowser WPF
    /// Original source: http://stackoverflow.com/questions/2051331/how-to-get-hold-of-a-wpf-webbrowser-controls-reference-to-its-activex-interface
    ///</summary>
    public static class WebBrowserHelper
    {
        public static SHDocVw.WebBrowser GetActiveXInstance(this System.Windows.Controls.WebBrowser wb)
        {
            var serv = wb.Document as IServiceProvider;
            if (serv != null)
            {
                var sid = new Guid("0002DF05-0000-0000-C000-000000000046");
                var iid = typeof(SHDocVw.WebBrowser).GUID;
                return serv.QueryService(ref sid, ref iid) as SHDocVw.WebBrowser;
            }

            return null;
        }

        [ComImport]
        [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IServiceProvider
        {
            [return: MarshalAs(UnmanagedType.IUnknown)]
            object QueryService(ref Guid guidService, ref Guid riid);
        }
    }
}

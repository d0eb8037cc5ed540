/*
 * Wraps Windows thread DPI awareness in one lazily created, process-wide instance.
 * SetThreadContext switches the calling thread's context and returns the previous one, which
 * DpiContextBlock restores on dispose. Once user32 lacks an entry point, a flag turns every later
 * switch into a no-op that returns zero. GetDpiScaleForControl reads the window's DPI while the
 * thread is per-monitor aware, and otherwise falls back to the control's graphics DPI.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelmeFen.Dpi
{
    /// <summary>
    /// Thread DPI awareness: the awareness-context handles of Windows and the DPI scale of a control's window.
    /// </summary>
    public class DpiContext
    {
        /// <summary>
        /// Pseudo-handle values Windows defines for the awareness contexts; they are passed to
        /// user32 unchanged.
        /// </summary>
        public static readonly IntPtr DPI_AWARENESS_CONTEXT_UNAWARE = new IntPtr(-1);
        public static readonly IntPtr DPI_AWARENESS_CONTEXT_SYSTEM_AWARE = new IntPtr(-2);
        public static readonly IntPtr DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = new IntPtr(-3);
        public static readonly IntPtr DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = new IntPtr(-4);

        private static readonly Lazy<DpiContext> _instance = new Lazy<DpiContext>(() => new DpiContext());
        /// <summary>
        /// Cleared once a missing user32 export or DLL is seen, so later calls skip the P/Invoke
        /// and use the fallbacks.
        /// </summary>
        private bool _threadContextSupported = true;

        private DpiContext()
        {
        }

        public static DpiContext Singleton() => _instance.Value;

        [DllImport("user32.dll")]
        private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);

        /// <summary>
        /// Sets the calling thread's awareness context and returns the one it replaces
        /// (zero when Windows has no per-thread awareness).
        /// </summary>
        public IntPtr SetThreadContext(IntPtr context)
        {
            // Zero means "no previous context" to callers. DpiContextBlock therefore restores
            // nothing when this returns zero.
            if (!_threadContextSupported || context == IntPtr.Zero)
                return IntPtr.Zero;
            try
            {
                return SetThreadDpiAwarenessContext(context);
            }
            catch (Exception e) when (e is EntryPointNotFoundException || e is DllNotFoundException)
            {
                _threadContextSupported = false;
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// The control's DPI divided by 96, read per monitor.
        /// </summary>
        public double GetDpiScaleForControl(Control control)
        {
            if (_threadContextSupported)
            {
                try
                {
                    // Leaving the block restores the previous context, even when returning from
                    // inside it.
                    using (new DpiContextBlock(DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE))
                    {
                        var dpi = GetDpiForWindow(control.Handle);
                        // GetDpiForWindow returns 0 on failure, and then the graphics fallback
                        // below is used. E.g. 144 DPI gives a scale of 1.5.
                        if (dpi > 0)
                            return dpi / 96.0;
                    }
                }
                catch (Exception e) when (e is EntryPointNotFoundException || e is DllNotFoundException)
                {
                    _threadContextSupported = false;
                }
            }
            // Reached when per-thread awareness is unavailable or the window DPI read was 0; only
            // the horizontal DPI is used.
            using (var graphics = control.CreateGraphics())
            {
                return graphics.DpiX / 96.0;
            }
        }
    }
}

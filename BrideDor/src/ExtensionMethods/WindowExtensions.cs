/*
 * Helpers around the Win32 handle of a WPF window, read through WindowInteropHelper, plus
 * centering and modal display done inside a per-monitor DPI awareness block that is undone when
 * the using block ends.
 */
using System.Windows;
using System.Windows.Interop;
using Windows.Win32;
using Windows.Win32.Foundation;
using MelmeFen.Dpi;
using MelmeFen.Utils;

namespace BrideDor.ExtensionMethods
{
    public static class WindowExtensions
    {
        /// <summary>
        /// The handle is 0 until the window's native window has been created.
        /// </summary>
        public static nint GetHwnd(this Window window)
        {
            var helper = new WindowInteropHelper(window);
            return helper.Handle;
        }

        public static void CenterOnOwner(this Window window)
        {
            window.CenterOn(window.GetOwner());
        }

        /// <summary>
        /// Does nothing when the target handle is 0, as with a window that has no owner, or when
        /// the target is minimized, so a window is never centered on an iconic window.
        /// </summary>
        public static void CenterOn(this Window window, nint target)
        {
            if (target != 0)
            {
                if (!PInvoke.IsIconic(new HWND(target)))
                {
                    using (new DpiContextBlock(DpiContext.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE))
                    {
                        WindowsApi.CenterWindowOnOwner(window.GetHwnd(), target);
                    }
                }
            }
        }

        public static nint GetOwner(this Window window)
        {
            var helper = new WindowInteropHelper(window);
            return helper.Owner;
        }

        public static void SetOwner(this Window window, nint owner)
        {
            var helper = new WindowInteropHelper(window);
            helper.Owner = owner;
        }

        public static bool? ShowDialogDpiAware(this Window window)
        {
            using (new DpiContextBlock(DpiContext.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE))
            {
                return window.ShowDialog();
            }
        }
    }
}

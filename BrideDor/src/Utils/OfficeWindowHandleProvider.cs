/*
 * Finds the window handle of the hosting Office application. GetOfficeWindowHandle first asks the
 * subclass through GetOfficeWindowHandleCore. It then falls back to the current process's main
 * window, which it accepts only if the window's class name equals OfficeWindowClassName. All
 * errors are swallowed, and IntPtr.Zero means no handle was found. Current is a shared instance
 * that stays null until something assigns it.
 */
using System;
using System.Diagnostics;
using System.Text;
using MelmeFen.Utils;

namespace BrideDor.Utils
{
    public abstract class OfficeWindowHandleProvider
    {
        public static OfficeWindowHandleProvider Current { get; set; }

        public IntPtr GetOfficeWindowHandle()
        {
            try
            {
                IntPtr result;
                try
                {
                    result = GetOfficeWindowHandleCore();
                    if (result != IntPtr.Zero)
                        return result;
                }
                catch
                {
                }

                result = Process.GetCurrentProcess().MainWindowHandle;
                if (result != IntPtr.Zero && IsOfficeWindow(result))
                    return result;
            }
            catch
            {
            }
            return IntPtr.Zero;
        }

        private bool IsOfficeWindow(IntPtr hWnd)
        {
            if (hWnd != IntPtr.Zero)
            {
                var className = new StringBuilder();
                // The count allows for the expected name plus its terminating null.
                if ((WindowsApi.GetClassName(hWnd, className, OfficeWindowClassName.Length + 1) > 0)
                    && (className.ToString() == OfficeWindowClassName))
                {
                    return true;
                }
            }
            return false;
        }

        protected abstract IntPtr GetOfficeWindowHandleCore();

        protected abstract string OfficeWindowClassName { get; }
    }
}

/*
 * Picks the window that should own a dialog. A subclass supplies the active window handle and its
 * main window class name. A visible active window wins; otherwise top-level windows are enumerated
 * for the first visible one belonging to this process whose class is the main class or
 * "MsoSplash". Errors are logged and yield IntPtr.Zero.
 */
using System;
using System.Diagnostics;
using Windows.Win32;
using PRITENOOfficeMonitor;

namespace BrideDor.Utils
{
    public abstract unsafe class OfficeDialogOwnerProvider : IDialogOwnerProvider
    {
        protected OfficeDialogOwnerProvider()
        {
        }

        #region IDialogOwner interface

        public IntPtr GetDialogOwner()
        {
            try
            {
                // Check current foreground window first.
                try
                {
                    // A failure here is logged but not fatal; the search falls back to
                    // enumeration.
                    var fgwHandle = GetActiveWindowHandle();
                    if (fgwHandle != IntPtr.Zero && PInvoke.IsWindowVisible(new(fgwHandle)))
                    {
                        return fgwHandle;
                    }
                }
                catch (Exception e)
                {
                    GlobalExceptionHandler.LogError(e);
                }

                // Process id used to keep only this process's own windows.
                var pid = (uint)Process.GetCurrentProcess().Id;
                var mainWindowHandle = new global::Windows.Win32.Foundation.HWND();

                PInvoke.EnumWindows((e, f) =>
                {
                    uint currentPid;
                    PInvoke.GetWindowThreadProcessId(e, &currentPid);
                    if (currentPid == pid)
                    {
                        if (IsMainOrSplashWindow(e) && PInvoke.IsWindowVisible(e))
                        {
                            mainWindowHandle = e;
                            // Returning false stops EnumWindows at the first match.
                            return false;
                        }
                    }

                    return true;
                }, default);
                // Stays the default zero handle when no window matched.
                return mainWindowHandle;
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
                return IntPtr.Zero;
            }
        }

        private bool IsMainOrSplashWindow(global::Windows.Win32.Foundation.HWND hWnd)
        {
            // A null handle is never a candidate.
            if (hWnd == default)
            {
                return false;
            }
            string className = PInvoke.GetClassName(hWnd, 256);

            return className == MainWindowClassName || className == "MsoSplash";
        }

        protected abstract IntPtr GetActiveWindowHandle();

        protected abstract string MainWindowClassName { get; }
        #endregion
    }
}

using System;
using System.Drawing;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace BrideDor.Rephrase
{
    /// <summary>
    /// Handles installing windows hooks and raising mouse event on callback.
    /// </summary>
    /// <remarks>
    /// We are using thread-specific hook (as SetWindowsHookEx called with NULL hmod and non-zero thread id),
    /// as global hook (with NULL hmod and zero dwThreadId) may cause injecting dll into other processes,
    /// which we are not supporting currently (e.g. requires cleanup after dll unload, possible
    /// restrictions for apps that run as administrator, etc.).
    /// </remarks>
    internal class MouseHookManager : IMouseListener, IDisposable
    {
        private readonly HOOKPROC _hookProc;
        private UnhookWindowsHookExSafeHandle? _hook;
        private int _enabledLevel;

        private MouseHookManager()
        {
            this._hookProc = this.HookProc;
        }

        public static MouseHookManager Current { get; private set; } = new MouseHookManager();

        public event EventHandler<Point>? MouseDown;

        public event EventHandler<Point>? MouseMove;

        public bool IsDisposed { get; private set; }

        public void Start()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            this._enabledLevel++;

            if (this._hook == null)
            {
                this._hook = PInvoke.SetWindowsHookEx(WINDOWS_HOOK_ID.WH_MOUSE, this._hookProc, null, PInvoke.GetCurrentThreadId());
            }
        }

        public void Stop()
        {
            this._enabledLevel--;
            if (this._enabledLevel <= 0)
            {
                this._hook?.Dispose();
                this._hook = null;
            }
        }

        public void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            this._enabledLevel = 0;

            this.Stop();

            this.IsDisposed = true;
        }

        private LRESULT HookProc(int code, WPARAM wParam, LPARAM lParam)
        {
            var wParamVal = (ulong)wParam.Value;

            const uint WM_MOUSEFIRST = 0x200;

            if (code == 0)
            {
                if (wParamVal >= WM_MOUSEFIRST && wParamVal <= WM_MOUSEFIRST + 4)
                {
                    uint message = (uint)(wParamVal - WM_MOUSEFIRST);
                    
                    switch (message)
                    {
                        case 0:
                            {
                                this.RaiseEvent(this.MouseMove);
                                break;
                            }

                        case 1:
                        case 4:
                            this.RaiseEvent(this.MouseDown);
                            break;
                    }
                }
            }

            return PInvoke.CallNextHookEx(this._hook, code, wParam, lParam);
        }

        private void RaiseEvent(EventHandler<Point>? handler)
        {
            if (handler == null || !PInvoke.GetCursorPos(out var mousePos))
            {
                return;
            }
            try
            {
                handler(this, mousePos);
            }
            catch (Exception)
            {
                // Silently ignore
            }
        }
    }
}

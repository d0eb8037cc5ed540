/*
 * Installs a Win32 keyboard hook for the calling thread and passes each keystroke to a chain of
 * KeyboardHook delegates that callers add and remove at any time. Initialzie must run before any
 * delegate sees a key, and Dispose removes the Windows hook. A delegate that sets handled stops
 * the chain and supplies the hook's return value; otherwise the message continues to the next hook
 * in Windows.
 */
using PRITENOOfficeMonitor;
using System;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace BrideDor
{
    public class KeyboardMonitor : IDisposable, IKeyboardMonitor
    {
        public static KeyboardMonitor Instance { get; } = new KeyboardMonitor();

        /// <summary>
        /// Kept in a field so the delegate handed to SetWindowsHookEx stays reachable and is not
        /// collected while Windows still calls it.
        /// </summary>
        private readonly HOOKPROC _keyboardHookProc;
        private HHOOK _keyboardHookId;
        private KeyboardHook? _hooks;

        private KeyboardMonitor()
        {
            _keyboardHookProc = KeyboardHookProc;
        }

        public void Initialzie()
        {
            _keyboardHookId = PInvoke.SetWindowsHookEx(WINDOWS_HOOK_ID.WH_KEYBOARD, _keyboardHookProc, default, PInvoke.GetCurrentThreadId());
        }

        public void AddHook(KeyboardHook hook) => _hooks += hook;

        public void RemoveHook(KeyboardHook hook) => _hooks -= hook;

        public void Dispose()
        {
            if (!_keyboardHookId.IsNull)
            {
                PInvoke.UnhookWindowsHookEx(_keyboardHookId);
                _keyboardHookId = default;
            }
        }

        private LRESULT KeyboardHookProc(int code, WPARAM wParam, LPARAM lParam)
        {
            try
            {
                if (code == 0 && _hooks is { } hooksChain)
                {
                    var handled = false;
                    var list = hooksChain.GetInvocationList();
                    var count = list.Length;
                    // Walks from the last-added delegate back to the first, so the newest
                    // subscriber gets the first chance at the key.
                    for (var i = count - 1; i >= 0; --i)
                    {
                        var result = ((KeyboardHook)list[i]).Invoke(code, wParam, lParam, ref handled);
                        if (handled)
                            return result;
                    }
                }
            }
            catch (Exception exception)
            {
                GlobalExceptionHandler.LogError(exception);
            }

            return PInvoke.CallNextHookEx(_keyboardHookId, code, wParam, lParam);
        }
    }
}

/*
 * Routes the current thread's keystrokes to one shortcut handler at a time through two Windows
 * hooks. While the document editor has focus, WM_CHAR messages either start the first registered
 * handler whose shortcut matches or go to the active handler. The keyboard hook lets the active
 * handler swallow keys, or ends it. The handler's OnEnd event clears the active handler so another
 * shortcut can start.
 */
using MelmeFen.HighlightsOverlay;
using PRITENOUtils.Priteno;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using HOOKPROC = PRITENOUtils.Priteno.Win32Api.HookProc;

namespace BrideDor.InlineAssistant
{
    public static class KeyboardHooker
    {
        private const int PmNoRemove = 0;
        /// <summary>
        /// GetKeyState sets the high-order bit while the key is down.
        /// </summary>
        private const int KeyDownMask = 0x8000;

        /// <summary>
        /// A nonzero return from a keyboard hook keeps the key from reaching the window, so
        /// returning this swallows it.
        /// </summary>
        private static readonly IntPtr SwallowKeyPtr = (IntPtr) 1;
        private static IntPtr _keyboardHookId = IntPtr.Zero;
        private static IntPtr _getMessageHookId = IntPtr.Zero;

        /// <summary>
        /// Delegates are kept in static fields so they stay reachable while Windows holds the
        /// native hook pointers and are not garbage-collected.
        /// </summary>
        private static readonly HOOKPROC _keyboardHookProc = KeyboardHookCallback;
        private static readonly HOOKPROC _getMessageHookProc = GetMessageHookCallback;
        private static readonly List<IKeyboardShortcutHandler> _handlers = new List<IKeyboardShortcutHandler>();

        private static Func<IOverlaidWindow> GetActiveWindowFunc;

        private static IKeyboardShortcutHandler _activeHandler;

        /// <summary>
        /// Each hook is installed only once, for the calling thread (no module handle, current
        /// thread id). Repeated calls only replace the window function.
        /// </summary>
        public static void BeginHook(Func<IOverlaidWindow> getActiveWindowFunc)
        {
            GetActiveWindowFunc = getActiveWindowFunc;
            if (_keyboardHookId == IntPtr.Zero)
            {
                _keyboardHookId = Win32Api.SetWindowsHookEx(Win32Api.WH_KEYBOARD, _keyboardHookProc, IntPtr.Zero, Win32Api.GetCurrentThreadId());
            }

            if (_getMessageHookId == IntPtr.Zero)
            {
                _getMessageHookId = Win32Api.SetWindowsHookEx(Win32Api.WH_GETMESSAGE, _getMessageHookProc, IntPtr.Zero, Win32Api.GetCurrentThreadId());
            }
        }

        public static void AddHandler(IKeyboardShortcutHandler handler)
        {
            // At most one handler is kept per concrete type, and a second one of the same type is
            // ignored. The handler receives the window function stored at this moment, so handlers
            // added before BeginHook get none.
            if (!_handlers.Any(h => h.GetType() == handler.GetType()))
            {
                handler.GetActiveWindowFunc = GetActiveWindowFunc;
                _handlers.Add(handler);
            }
        }

        public static void ClearAllHandlers()
        {
            _handlers.Clear();
        }

        /// <summary>
        /// Removes only the first handler with this feature name. An unknown name does nothing.
        /// </summary>
        public static void RemoveHandler(string featureName)
        {
            var handler = _handlers.FirstOrDefault(h => h.FeatureName == featureName);
            if (handler != null)
            {
                _handlers.Remove(handler);
            }
        }

        public static void EndHook()
        {
            Unhook(ref _keyboardHookId);
            Unhook(ref _getMessageHookId);
        }
        
        /// <summary>
        /// wParam carries the virtual-key code. An allowed key that the handler consumes is
        /// swallowed. A key the handler does not allow ends the handler and still reaches the
        /// editor.
        /// </summary>
        private static IntPtr KeyboardHookCallback(int code, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                int keyValue = (int) wParam;
                if (code == Win32Api.HC_ACTION &&
                    _activeHandler != null &&
                    ((long) lParam & 0x80000000L) == 0 &&
                    IsFocusInDocumentTextEditor())
                {

                    if (_activeHandler.IsKeyAllowedWhenPopupOpen(keyValue))
                    {
                        if (_activeHandler.HandleKey(keyValue))
                        {
                            return SwallowKeyPtr;
                        }
                    }
                    else
                    {
                        _activeHandler.End();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged, and the key falls through to the next hook.
                PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(e);
            }

            return Win32Api.CallNextHookEx(_keyboardHookId, code, wParam, lParam);
        }

        private static IntPtr GetMessageHookCallback(int code, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                // Only messages reported as removed are examined. Messages only peeked with the
                // no-remove flag (0) pass straight on.
                if (code == Win32Api.HC_ACTION && (int) wParam != PmNoRemove)
                {
                    MSG m = (MSG) Marshal.PtrToStructure(lParam, typeof(MSG));
                    if (m.message == (int) Win32Api.Message.WM_CHAR && IsFocusInDocumentTextEditor())
                    {
                        char character = (char) (int) m.wParam;

                        if (_activeHandler != null)
                        {
                            _activeHandler.HandleCharacter(character);
                        }
                        else
                        {
                            // The first match in registration order wins. The character that
                            // starts a handler goes to Begin, not to HandleCharacter.
                            _activeHandler = _handlers.FirstOrDefault(x => x.IsMyShortcut(character.ToString()));
                            if (_activeHandler != null)
                            {
                                // Removing before adding keeps a reused handler from being
                                // subscribed twice.
                                _activeHandler.OnEnd -= OnHandlerEnd;
                                _activeHandler.OnEnd += OnHandlerEnd;
                                _activeHandler.Begin(character);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(e);
            }

            return Win32Api.CallNextHookEx(_getMessageHookId, code, wParam, lParam);
        }

        public static bool IsKeyDown(int key)
        {
            return (Win32Api.GetKeyState(key) & KeyDownMask) == KeyDownMask;
        }

        private static bool IsFocusInDocumentTextEditor()
        {
            var overlaidWindow = GetActiveWindowFunc();
            if (overlaidWindow == null)
            {
                return false;
            }

            int hWndWithFocus = Win32Api.GetFocus();
            int hWndOfTextEditor = (int)overlaidWindow.GetTextEditorHwnd();
            // This is false when focus is on any window other than the current editor window, for
            // example the popup itself.
            return (hWndWithFocus == hWndOfTextEditor);
        }

        private static void OnHandlerEnd(object sender, EventArgs e)
        {
            // Clearing the active handler lets the next shortcut character choose a handler again.
            if (_activeHandler != null)
            {
                _activeHandler.OnEnd -= OnHandlerEnd;
                _activeHandler = null;
            }
        }

        internal static void Unhook(ref IntPtr hookId)
        {
            // Zeroing the id makes repeated EndHook calls do nothing and lets BeginHook install
            // the hook again.
            if (hookId != IntPtr.Zero)
            {
                Win32Api.UnhookWindowsHookEx(hookId);
                hookId = IntPtr.Zero;
            }
        }
    }
}

/*
 * Routes typed shortcuts in the document editor to pluggable shortcut handlers by installing two
 * hooks on the calling thread. The get-message hook watches WM_CHAR messages. While no handler is
 * active, it starts the first registered handler whose shortcut matches the typed character. While
 * a handler is active, every character goes to that handler. The keyboard hook sends key-downs to
 * the active handler, swallowing a key when the handler consumes it and ending the session on keys
 * the handler does not allow. A handler's OnEnd event clears the active slot, and all routing
 * happens only while the editor text box has focus.
 */
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;
using Windows.Win32;

using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using Windows.Win32.UI.Input.KeyboardAndMouse;
using MelmeFen.HighlightsOverlay;

using PRITENOOfficeMonitor;

using Debug = System.Diagnostics.Debug;

namespace BrideDor.InlineAssistant
{
	public static class KeyboardHooker
	{
		// see https://learn.microsoft.com/en-us/windows/win32/winmsg/about-hooks#hook-procedures
		private static HHOOK _keyboardHookId;
		private static HHOOK _getMessageHookId;
		/// <summary>
		/// The delegates live in static fields so they stay reachable while native code holds
		/// pointers to them; a temporary delegate could be collected and the hook would then call
		/// into freed memory.
		/// </summary>
		private static readonly HOOKPROC _keyboardHookProc = KeyboardHookCallback;
		private static readonly HOOKPROC _getMessageHookProc = GetMessageHookCallback;

		/// <summary>
		/// AddHandler keeps at most one handler per concrete type.
		/// </summary>
		private static readonly List<IKeyboardShortcutHandler> _handlers = new();

		/// <summary>
		/// AddHandler copies this into each handler, so BeginHook must run before handlers are
		/// added or they get the earlier value.
		/// </summary>
		private static Func<IOverlaidWindow> GetActiveWindowFunc;

		/// <summary>
		/// Handler whose shortcut session is running; null when none is.
		/// </summary>
		private static IKeyboardShortcutHandler? _activeHandler;

		/// <summary>
		/// A non-zero result from a keyboard hook keeps the key from reaching the window.
		/// </summary>
		private static readonly IntPtr SwallowKeyPtr = new(1);

		public static void BeginHook(Func<IOverlaidWindow> getActiveWindowFunc)
		{
			GetActiveWindowFunc = getActiveWindowFunc;
			// Repeated BeginHook calls only replace the window function; each hook is installed
			// once until EndHook clears it.
			if (_keyboardHookId.IsNull)
			{
				_keyboardHookId =
					PInvoke.SetWindowsHookEx(WINDOWS_HOOK_ID.WH_KEYBOARD, _keyboardHookProc, default, PInvoke.GetCurrentThreadId());
			}
			if (_getMessageHookId.IsNull)
			{
				_getMessageHookId =
					PInvoke.SetWindowsHookEx(WINDOWS_HOOK_ID.WH_GETMESSAGE, _getMessageHookProc, default, PInvoke.GetCurrentThreadId());
			}
		}

		public static void AddHandler(IKeyboardShortcutHandler handler)
		{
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

		private static LRESULT KeyboardHookCallback(int code, WPARAM wParam, LPARAM lParam)
		{
			try
			{
				// For WH_KEYBOARD, wParam is the virtual-key code and bit 31 of lParam is the
				// transition state, which is 0 on press; for example, lParam 0xC0000001 is a
				// release.
				int key = (int)wParam.Value;
				bool isKeyDown = ((long)lParam.Value & 0x80000000L) == 0;
				// Code 0 is HC_ACTION; any other code is only passed on.
				if (code == 0 && _activeHandler != null && isKeyDown && IsFocusInDocumentTextEditor())
				{
					if (_activeHandler.IsKeyAllowedWhenPopupOpen(key))
					{
						if (_activeHandler.HandleKey(key))
						{
							return (LRESULT)SwallowKeyPtr;
						}
					}
					else
					{
						// A disallowed key ends the session but still falls through to the next
						// hook, so the editor receives it.
						_activeHandler.End();
					}
				}
			}
			catch (Exception ex)
			{
				GlobalExceptionHandler.LogError(ex);
			}

			return PInvoke.CallNextHookEx(_keyboardHookId, code, wParam, lParam);
		}

		private static LRESULT GetMessageHookCallback(int code, WPARAM wParam, LPARAM lParam)
		{
			try
			{
				// don't understand how wParam is a pointer. It's just a value!
				if (code == 0 && (uint)wParam.Value == 1u)
				{
					// wParam 1 is PM_REMOVE, so only messages taken off the queue are handled and
					// peeked copies are not counted twice.
					var msg = (MSG)Marshal.PtrToStructure(lParam, typeof(MSG))!;
					if (msg.message == PInvoke.WM_CHAR && IsFocusInDocumentTextEditor())
					{
						char character = (char)msg.wParam.Value;
						if (_activeHandler != null)
						{
							_activeHandler.HandleCharacter(character);
						}
						else
						{
							// Handlers are tried in registration order and the first match wins;
							// the trigger character also continues to the editor.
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
			catch (Exception ex)
			{
				GlobalExceptionHandler.LogError(ex);
			}

			return PInvoke.CallNextHookEx(_getMessageHookId, code, wParam, lParam);
		}

		internal static void Unhook(ref HHOOK hookId)
		{
			if (!hookId.IsNull)
			{
				PInvoke.UnhookWindowsHookEx(hookId);
				// Resetting to a null handle lets BeginHook install the hook again.
				hookId = new HHOOK();
			}
		}

		public static bool IsKeyDown(int key)
		{
			return (PInvoke.GetKeyState(key) & 0x8000) == 0x8000;
		}

		private static bool IsFocusInDocumentTextEditor()
		{
			var w = GetActiveWindowFunc.Invoke();
			if (w == null)
			{
				return false;
			}

			var editor = w.TextEditor;
			return editor.IsFocused;
		}

		/// <summary>
		/// Clears the active handler whichever handler raised the event.
		/// </summary>
		private static void OnHandlerEnd(object? sender, EventArgs e)
		{
			if (_activeHandler != null)
			{
				_activeHandler.OnEnd -= OnHandlerEnd;
				_activeHandler = null;
			}
		}
	}
}

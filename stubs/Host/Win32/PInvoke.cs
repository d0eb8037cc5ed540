// Stand-in for the host: the Win32 functions the add-in imports through Windows.Win32.PInvoke (user32, gdi32,
// kernel32, winhttp). Declarations only; on this machine the code never reaches them.
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;
using Windows.Win32.Networking.WinHttp;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32
{
    public static unsafe partial class PInvoke
    {
        public const uint WM_CHAR = 0x0102;

        /// <summary>The high-order word of a 32-bit value (a macro in the Windows headers).</summary>
        public static ushort HIWORD(int value) => (ushort)((value >> 16) & 0xFFFF);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        public static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern HHOOK SetWindowsHookEx(WINDOWS_HOOK_ID idHook, HOOKPROC lpfn, HINSTANCE hmod, uint dwThreadId);

        /// <summary>The overload that hands back an owning handle (the code passes null for hmod). The last
        /// parameter only keeps a call with <c>default</c> for hmod bound to the HINSTANCE overload.</summary>
        public static UnhookWindowsHookExSafeHandle SetWindowsHookEx(WINDOWS_HOOK_ID idHook, HOOKPROC lpfn, SafeHandle hmod, uint dwThreadId, bool ownsHook = true)
        {
            var module = hmod?.DangerousGetHandle() ?? IntPtr.Zero;
            // The hook handle returned owns the hook unless ownsHook is false, where the library's
            // overload always returns an owning handle; a failed call gives a zero, invalid handle
            // that is never unhooked.
            return new UnhookWindowsHookExSafeHandle(SetWindowsHookEx(idHook, lpfn, new HINSTANCE(module), dwThreadId).Value, ownsHook);
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern BOOL UnhookWindowsHookEx(HHOOK hhk);

        [DllImport("user32.dll")]
        public static extern LRESULT CallNextHookEx(HHOOK hhk, int nCode, WPARAM wParam, LPARAM lParam);

        public static LRESULT CallNextHookEx(SafeHandle hhk, int nCode, WPARAM wParam, LPARAM lParam) =>
            CallNextHookEx(new HHOOK(hhk?.DangerousGetHandle() ?? IntPtr.Zero), nCode, wParam, lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern BOOL SetWindowPos(HWND hWnd, HWND hWndInsertAfter, int X, int Y, int cx, int cy, SET_WINDOW_POS_FLAGS uFlags);

        [DllImport("user32.dll")]
        public static extern int SetWindowRgn(HWND hWnd, HRGN hRgn, BOOL bRedraw);

        [DllImport("gdi32.dll")]
        public static extern HRGN CreateRectRgn(int x1, int y1, int x2, int y2);

        [DllImport("gdi32.dll")]
        public static extern HRGN CreateRoundRectRgn(int x1, int y1, int x2, int y2, int w, int h);

        [DllImport("user32.dll")]
        public static extern uint GetDpiForWindow(HWND hwnd);

        [DllImport("user32.dll")]
        public static extern uint GetDpiForSystem();

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SYSTEM_METRICS_INDEX nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern BOOL GetCursorPos(out System.Drawing.Point lpPoint);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern BOOL EnumWindows(WNDENUMPROC lpEnumFunc, LPARAM lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(HWND hWnd, uint* lpdwProcessId);

        [DllImport("user32.dll", EntryPoint = "GetClassNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetClassName(HWND hWnd, char* lpClassName, int nMaxCount);

        /// <summary>
        /// Returns the name itself, unlike the Win32 function, which fills a caller's buffer and
        /// returns a count; the name holds at most nMaxCount - 1 characters, and a failed call (0)
        /// gives an empty string.
        /// </summary>
        public static string GetClassName(HWND hWnd, int nMaxCount)
        {
            var buffer = stackalloc char[nMaxCount];
            var length = GetClassName(hWnd, buffer, nMaxCount);
            return new string(buffer, 0, length);
        }

        [DllImport("user32.dll")]
        public static extern BOOL IsIconic(HWND hWnd);

        [DllImport("user32.dll")]
        public static extern BOOL IsWindowVisible(HWND hWnd);

        [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void* WinHttpOpen(string pszAgentW, WINHTTP_ACCESS_TYPE dwAccessType, string pszProxyW, string pszProxyBypassW, uint dwFlags);

        [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern BOOL WinHttpGetProxyForUrl(void* hSession, string lpcwszUrl, ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions, ref WINHTTP_PROXY_INFO pProxyInfo);

        [DllImport("winhttp.dll", SetLastError = true)]
        public static extern BOOL WinHttpCloseHandle(void* hInternet);
    }
}

// Stand-in for the host: the Win32 handle types, structs and enums the add-in imports from Windows.Win32
// (names as a CsWin32-generated interop layer spells them). Declarations only: nothing here runs off Windows.
using System;
using System.Runtime.InteropServices;

namespace Windows.Win32.Foundation
{
    public readonly struct HWND : IEquatable<HWND>
    {
        public readonly nint Value;
        public HWND(nint value) => Value = value;
        public static HWND Null => default;
        public bool IsNull => Value == IntPtr.Zero;
        public static implicit operator nint(HWND value) => value.Value;
        public static explicit operator HWND(nint value) => new HWND(value);
        public static bool operator ==(HWND left, HWND right) => left.Value == right.Value;
        public static bool operator !=(HWND left, HWND right) => !(left == right);
        public bool Equals(HWND other) => Value == other.Value;
        public override bool Equals(object obj) => obj is HWND other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
    }

    public readonly struct HINSTANCE
    {
        public readonly nint Value;
        public HINSTANCE(nint value) => Value = value;
        public static implicit operator nint(HINSTANCE value) => value.Value;
        public static explicit operator HINSTANCE(nint value) => new HINSTANCE(value);
    }

    public readonly struct BOOL
    {
        public readonly int Value;
        public BOOL(bool value) => Value = value ? 1 : 0;
        public BOOL(int value) => Value = value;
        public static implicit operator bool(BOOL value) => value.Value != 0;
        public static implicit operator BOOL(bool value) => new BOOL(value);
    }

    public readonly struct WPARAM
    {
        public readonly nuint Value;
        public WPARAM(nuint value) => Value = value;
        public static implicit operator nuint(WPARAM value) => value.Value;
        public static implicit operator WPARAM(nuint value) => new WPARAM(value);
    }

    public readonly struct LPARAM
    {
        public readonly nint Value;
        public LPARAM(nint value) => Value = value;
        public static implicit operator nint(LPARAM value) => value.Value;
        public static implicit operator LPARAM(nint value) => new LPARAM(value);
    }

    public readonly struct LRESULT
    {
        public readonly nint Value;
        public LRESULT(nint value) => Value = value;
        public static implicit operator nint(LRESULT value) => value.Value;
        public static explicit operator LRESULT(nint value) => new LRESULT(value);
    }

    /// <summary>
    /// Only carries the pointer: CsWin32's PWSTR can also read the characters (ToString, Length),
    /// which this stub cannot, so code reading lpszProxy gets just the raw Value.
    /// </summary>
    public unsafe readonly struct PWSTR
    {
        public readonly char* Value;
        public PWSTR(char* value) => Value = value;
    }
}

namespace Windows.Win32.Graphics.Gdi
{
    public readonly struct HRGN
    {
        public readonly nint Value;
        public HRGN(nint value) => Value = value;
        public static HRGN Null => default;
        public static implicit operator nint(HRGN value) => value.Value;
    }
}

namespace Windows.Win32.UI.WindowsAndMessaging
{
    using Windows.Win32.Foundation;

    public readonly struct HHOOK
    {
        public readonly nint Value;
        public HHOOK(nint value) => Value = value;
        public bool IsNull => Value == IntPtr.Zero;
        public static implicit operator nint(HHOOK value) => value.Value;
        public static explicit operator HHOOK(nint value) => new HHOOK(value);
    }

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate LRESULT HOOKPROC(int code, WPARAM wParam, LPARAM lParam);

    public delegate BOOL WNDENUMPROC(HWND param0, LPARAM param1);

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public HWND hwnd;
        public uint message;
        public WPARAM wParam;
        public LPARAM lParam;
        public uint time;
        public System.Drawing.Point pt;
    }

    /// <summary>
    /// Only three hook ids are declared, with their Windows values; others, such as WH_CBT or
    /// WH_KEYBOARD_LL, do not exist in this stub.
    /// </summary>
    public enum WINDOWS_HOOK_ID { WH_KEYBOARD = 2, WH_GETMESSAGE = 3, WH_MOUSE = 7 }

    [Flags]
    public enum SET_WINDOW_POS_FLAGS : uint { SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_NOZORDER = 0x4, SWP_NOACTIVATE = 0x10 }

    /// <summary>
    /// Only SM_CMONITORS, the count of display monitors, is declared, while GetSystemMetrics takes
    /// many more indices.
    /// </summary>
    public enum SYSTEM_METRICS_INDEX { SM_CMONITORS = 80 }

    [Flags]
    public enum WINDOW_EX_STYLE : uint { WS_EX_TRANSPARENT = 0x20 }

    /// <summary>A hook handle that unhooks when disposed.</summary>
    public class UnhookWindowsHookExSafeHandle : SafeHandle
    {
        public UnhookWindowsHookExSafeHandle() : base(IntPtr.Zero, true) { }
        public UnhookWindowsHookExSafeHandle(nint preexistingHandle, bool ownsHandle = true) : base(IntPtr.Zero, ownsHandle) => SetHandle(preexistingHandle);
        public override bool IsInvalid => handle == IntPtr.Zero;
        protected override bool ReleaseHandle() => PInvoke.UnhookWindowsHookEx(new HHOOK(handle));
    }
}

namespace Windows.Win32.UI.Input.KeyboardAndMouse
{
    public enum VIRTUAL_KEY : ushort { VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12, VK_K = 0x4B }
}

namespace Windows.Win32.Networking.WinHttp
{
    using Windows.Win32.Foundation;

    public enum WINHTTP_ACCESS_TYPE : uint { WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0, WINHTTP_ACCESS_TYPE_NO_PROXY = 1 }

    [Flags]
    public enum WINHTTP_AUTOPROXY_FLAGS : uint { WINHTTP_AUTOPROXY_AUTO_DETECT = 1, WINHTTP_AUTOPROXY_CONFIG_URL = 2 }

    [Flags]
    public enum WINHTTP_AUTO_DETECT_TYPE_FLAGS : uint { WINHTTP_AUTO_DETECT_TYPE_DHCP = 1, WINHTTP_AUTO_DETECT_TYPE_DNS_A = 2 }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct WINHTTP_AUTOPROXY_OPTIONS
    {
        public WINHTTP_AUTOPROXY_FLAGS dwFlags;
        public WINHTTP_AUTO_DETECT_TYPE_FLAGS dwAutoDetectFlags;
        public char* lpszAutoConfigUrl;
        public void* lpvReserved;
        public uint dwReserved;
        public BOOL fAutoLogonIfChallenged;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINHTTP_PROXY_INFO
    {
        public WINHTTP_ACCESS_TYPE dwAccessType;
        public PWSTR lpszProxy;
        public PWSTR lpszProxyBypass;
    }
}

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Microsoft.Win32;

namespace PRITENO.UI;

/// <summary>
/// Where a popup goes relative to its target. Center* modes center the popup on that side of the
/// target; Top and Bottom put it above or below, left edges aligned; RightTop and RightBottom put
/// its top-left corner at the target's top-right or bottom-right corner.
/// </summary>
public enum PopupPlacementMode
{
    Top,
    Bottom,
    CenterTop,
    CenterBottom,
    CenterRight,
    RightTop,
    RightBottom,
}

public static class PopupPlacementHelper
{
    public static CustomPopupPlacement CalculatePopupPlacement(PopupPlacementMode mode, Size popupSize, Size targetSize)
    {
        return CalculatePopupPlacement(mode, popupSize, targetSize, new Point());
    }

    /// <summary>
    /// The popup's top-left corner relative to the target's top-left corner, moved by offset. The
    /// primary axis is the one along which WPF may slide the popup to keep it on screen.
    /// </summary>
    public static CustomPopupPlacement CalculatePopupPlacement(PopupPlacementMode mode, Size popupSize, Size targetSize, Point offset)
    {
        Point point;
        PopupPrimaryAxis axis;
        switch (mode)
        {
            case PopupPlacementMode.Top:
                point = new Point(0, -popupSize.Height);
                axis = PopupPrimaryAxis.Horizontal;
                break;
            case PopupPlacementMode.Bottom:
                point = new Point(0, targetSize.Height);
                axis = PopupPrimaryAxis.Horizontal;
                break;
            case PopupPlacementMode.CenterTop:
                point = new Point((targetSize.Width - popupSize.Width) / 2, -popupSize.Height);
                axis = PopupPrimaryAxis.Horizontal;
                break;
            case PopupPlacementMode.CenterBottom:
                point = new Point((targetSize.Width - popupSize.Width) / 2, targetSize.Height);
                axis = PopupPrimaryAxis.Horizontal;
                break;
            case PopupPlacementMode.CenterRight:
                point = new Point(targetSize.Width, (targetSize.Height - popupSize.Height) / 2);
                axis = PopupPrimaryAxis.Vertical;
                break;
            case PopupPlacementMode.RightTop:
                point = new Point(targetSize.Width, 0);
                axis = PopupPrimaryAxis.Vertical;
                break;
            case PopupPlacementMode.RightBottom:
                point = new Point(targetSize.Width, targetSize.Height);
                axis = PopupPrimaryAxis.Vertical;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(mode));
        }

        return new CustomPopupPlacement(new Point(point.X + offset.X, point.Y + offset.Y), axis);
    }
}

public static class PopupHelper
{
    /// <summary>
    /// The window handle of an open popup, or zero while it has none.
    /// </summary>
    public static IntPtr GetHandle(Popup popup)
    {
        if (popup.Child == null)
            return IntPtr.Zero;
        return PresentationSource.FromVisual(popup.Child) is HwndSource source ? source.Handle : IntPtr.Zero;
    }

    /// <summary>
    /// Whether the popup is open and its window is the active one.
    /// </summary>
    public static bool IsActive(Popup popup)
    {
        if (!popup.IsOpen)
            return false;
        var handle = GetHandle(popup);
        return handle != IntPtr.Zero && NativeMethods.GetActiveWindow() == handle;
    }
}

public static class SharedHelpers
{
    /// <summary>
    /// Makes the window not take activation (and the focus) from the application when clicked.
    /// </summary>
    public static void DisableActivationOnClick(Window window)
    {
        window.ShowActivated = false;
        var helper = new WindowInteropHelper(window);
        if (helper.Handle != IntPtr.Zero)
            SetNoActivate(helper.Handle);
        else
            window.SourceInitialized += (s, e) => SetNoActivate(new WindowInteropHelper(window).Handle);
    }

    private static void SetNoActivate(IntPtr hwnd)
    {
        var style = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
        NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE, style | NativeMethods.WS_EX_NOACTIVATE);
    }
}

public static class OsVersion
{
    private static readonly Lazy<bool> _isRedstoneOneOrNewer = new Lazy<bool>(() => GetBuildNumber() >= 14393);

    /// <summary>
    /// Windows 10 version 1607 (build 14393) or newer, which has the per-monitor DPI functions.
    /// </summary>
    public static bool IsRedstoneOneOrNewer => _isRedstoneOneOrNewer.Value;

    private static int GetBuildNumber()
    {
        // Environment.OSVersion reports 6.2 to applications without a Windows 10 manifest, so the
        // build number is read from the registry.
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            return int.TryParse(key?.GetValue("CurrentBuildNumber") as string, out var build) ? build : 0;
        }
        catch (Exception)
        {
            return 0;
        }
    }
}

internal static class NativeMethods
{
    public const int GWL_EXSTYLE = -20;
    public const int WS_EX_NOACTIVATE = 0x08000000;

    [DllImport("user32.dll")]
    public static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
}

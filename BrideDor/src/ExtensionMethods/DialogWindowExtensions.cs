/*
 * Helpers of the sign-in dialogs: size a window and center it on its owner, the height of a title
 * bar, and a close reason that a window records so that whoever showed it can read it afterwards.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace BrideDor.ExtensionMethods
{
    public static class DialogWindowExtensions
    {
        private static readonly ConditionalWeakTable<Window, string> _closeReasons = new ConditionalWeakTable<Window, string>();

        public static void CenteredOwner(this Window window, double width = double.NaN, double height = double.NaN)
        {
            if (!double.IsNaN(width)) window.Width = width;
            if (!double.IsNaN(height)) window.Height = height;
            window.CenterOnOwner();
        }

        public static int GetTitleBarHeight(this Window window)
        {
            return (int)(SystemParameters.WindowCaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight);
        }

        public static void SetCloseReason(this Window window, string reason)
        {
            _closeReasons.Remove(window);
            if (reason != null)
                _closeReasons.Add(window, reason);
        }

        public static string GetCloseReason(this Window window)
        {
            return _closeReasons.TryGetValue(window, out var reason) ? reason : null;
        }
    }
}

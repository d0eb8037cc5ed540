using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using BrideDor.Utils;
using MelmeFen.Utils;

namespace BrideDor.ExtensionMethods
{
    public static class WebBrowserExtensions
    {
        /// <summary>
        /// Supresses cookie persisting for this application.
        /// Cookies will only be stored in memory.
        /// </summary>
        /// <returns></returns>
        public static bool SupressCookiePersist()
        {
            return SetInternetOption((int) InternetOption.SuppressBehavior, (int) Suppress.CookiesPersistentStorage);
        }

        /// <summary>
        /// Ends the current internet connection session.
        /// Use it to end the session for all applications using the WinINet Api
        /// </summary>
        /// <returns></returns>
        public static bool EndBrowserSession()
        {
            return SetInternetOption((int) InternetOption.EndBrowserSession, null);
        }

        private static bool SetInternetOption(int settingCode, int? option)
        {
            IntPtr optionPtr = IntPtr.Zero;
            int size = 0;

            if (option.HasValue)
            {
                size = 4;
                optionPtr = Marshal.AllocCoTaskMem(size);
                Marshal.WriteInt32(optionPtr, option.Value);
            }

            bool changed = WindowsApi.InternetSetOption(0, settingCode, optionPtr, size);
            if (optionPtr != IntPtr.Zero) Marshal.FreeCoTaskMem(optionPtr);
            return changed;
        }  

        public static void DisableJavaScriptErrorWarning(this WebBrowser webBrowser)
        {
            var activeXInstance = WebBrowserHelper.GetActiveXInstance(webBrowser);
            activeXInstance.Silent = true;
        }
    }
}

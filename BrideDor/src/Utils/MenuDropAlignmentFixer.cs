/*
 * Keeps WPF menus and popups left-aligned regardless of the system menu alignment setting. It
 * overwrites the private cached _menuDropAlignment field of SystemParameters through reflection,
 * once when the class is first used and again whenever that setting is reported as changed.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace BrideDor.Utils
{
    public static class MenuDropAlignmentFixer
    {
        #region Internals

        private static readonly FieldInfo _menuDropAlignmentField;

        #endregion
        static MenuDropAlignmentFixer()
        {
            try
            {
                #region Get Reflection Info
                _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
                #endregion
            }
            catch (Exception) {}

            // If reflection found no field, the class does nothing here and no handler is
            // attached.
            if (_menuDropAlignmentField != null)
            {
                EnsureStandardPopupAlignment();
                SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
            }
        }

        public static void EnsureStandardPopupAlignment()
        {
            // Writes only when the cached value is true, meaning right-aligned drop-downs.
            if (SystemParameters.MenuDropAlignment)
            {
                try
                {
                    _menuDropAlignmentField.SetValue(null, false);
                }
                catch (Exception) {}
            }
        }

        static void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MenuDropAlignment")
            {
                EnsureStandardPopupAlignment();
            }
        }
    }
}

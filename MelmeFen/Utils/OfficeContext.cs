using System;
using System.Threading;
using Microsoft.Win32;

namespace MelmeFen.Utils
{
    /// <summary>
    /// Office UI themes, as the "UI Theme" value of Office's Common registry key.
    /// </summary>
    public enum ThemeId
    {
        Colorful = 0,
        DarkGray = 3,
        Dark = 4,
        White = 5,
        System = 6
    }

    /// <summary>
    /// Follows the Office UI theme; <see cref="ThemeChanged"/> is raised, on a pool thread, when it changes.
    /// </summary>
    public static class OfficeContext
    {
        private const string CommonKey = @"Software\Microsoft\Office\16.0\Common";
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private static readonly object _sync = new object();
        private static EventHandler _themeChanged;
        private static Timer _watch;
        private static ThemeId _lastTheme;

        public static ThemeId ThemeId => ReadTheme();

        public static event EventHandler ThemeChanged
        {
            add
            {
                lock (_sync)
                {
                    _themeChanged += value;
                    if (_watch == null)
                    {
                        _lastTheme = ReadTheme();
                        _watch = new Timer(_ => CheckTheme(), null, 2000, 2000);
                    }
                }
            }
            remove
            {
                lock (_sync)
                {
                    _themeChanged -= value;
                    if (_themeChanged == null)
                    {
                        _watch?.Dispose();
                        _watch = null;
                    }
                }
            }
        }

        private static void CheckTheme()
        {
            EventHandler handler;
            lock (_sync)
            {
                var theme = ReadTheme();
                if (theme == _lastTheme)
                    return;
                _lastTheme = theme;
                handler = _themeChanged;
            }
            handler?.Invoke(null, EventArgs.Empty);
        }

        private static ThemeId ReadTheme()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(CommonKey))
                {
                    var theme = (ThemeId)Convert.ToInt32(key?.GetValue("UI Theme") ?? 0);
                    if (theme != ThemeId.System)
                        return theme;
                }
                using (var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
                {
                    return Convert.ToInt32(key?.GetValue("AppsUseLightTheme") ?? 1) == 0 ? ThemeId.Dark : ThemeId.White;
                }
            }
            catch (Exception)
            {
                return ThemeId.Colorful;
            }
        }
    }
}

/*
 * Window showing a help article (its HTML, or its page when only a URL is known) beside the given screen rectangle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelmeFen.ViewModels;
using BrideDor.Views.Controls;

namespace BrideDor.Views.AACommon
{
    public class HelpPopupWindow : PwaWindow
    {
        /// <summary>
        /// The one popup open at a time: Popup closes it before opening another, and the window's
        /// Closed handler clears it.
        /// </summary>
        private static HelpPopupWindow _current;

        private HelpPopupWindow(HelpPageViewModel help)
        {
            Title = help.Title;
            Width = 420;
            Height = 480;
            WindowStartupLocation = WindowStartupLocation.Manual;
            var browser = new WebBrowser();
            Content = browser;
            // Inline HTML wins over the URL; with neither set, the browser stays blank.
            if (!string.IsNullOrEmpty(help.Html))
                browser.NavigateToString(help.Html);
            else if (!string.IsNullOrEmpty(help.Url))
                browser.Navigate(new Uri(help.Url));
        }

        public static void Popup(HelpPageViewModel help, Rect location)
        {
            if (help == null) return;
            _current?.Close();
            // Opens just right of the given rectangle with the top edges aligned, so location must
            // be in the units that Left and Top use.
            _current = new HelpPopupWindow(help) { Left = location.Right, Top = location.Top };
            // Forgets the window once it closes, so a later Popup does not close it again.
            _current.Closed += (s, e) => _current = null;
            _current.Show();
        }
    }
}

/*
 * Attached Html property for WebView2. Each new value is loaded into the browser as a document
 * through NavigateToString.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Windows;

namespace BrideDor.Views.AAUtils
{
    public static class BrowserBehavior
    {
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached(
            "Html", typeof(string), typeof(BrowserBehavior), new FrameworkPropertyMetadata(OnHtmlChanged));

        public static string GetHtml(WebView2 d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebView2 d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The if has no braces, so it governs the whole try/catch. A browser already disposed
            // when the value changes is skipped silently.
            if (d is WebView2 browser)

                try
                {
                    if (browser.CoreWebView2 == null)
                    {
                        EventHandler<CoreWebView2InitializationCompletedEventArgs> handler = null;
                        handler = (s, a) =>
                        {
                            browser.CoreWebView2InitializationCompleted -= handler;
                            if (a.IsSuccess)
                                browser.NavigateToString(GetHtml(browser));
                        };
                        browser.CoreWebView2InitializationCompleted += handler;
                    }
                    else
                        browser.NavigateToString(e.NewValue as string);
                }
                catch (ObjectDisposedException)
                {

                }
        }
    }
}

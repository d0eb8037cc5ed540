/*
 * Connects a WebView2 summary page to the host. Page script gets a "Bridge" object that returns
 * the current content state as JSON, an embedded script runs on each new document, and new-window
 * requests are handled here. PrepareWebView needs CoreWebView2 already initialized.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using BrideDor.dll.Resourcer;

namespace BrideDor.Views.PritenoReports.Summary
{
    /// <summary>
    /// WebView2 host objects passed to AddHostObjectToScript must be COM visible.
    /// </summary>
    [ComVisible(true)]
    public class HtmlReportBridge
    {
        private readonly Func<JObject> _getContentState;

        public HtmlReportBridge(Func<JObject> getContentState)
        {
            _getContentState = getContentState ?? throw new ArgumentNullException(nameof(getContentState));
        }

        public string GetContentState()
        {
            // A null JObject from the callback yields the empty object "{}".
            return _getContentState.Invoke()?.ToString() ?? "{}";
        }
    }

    public static class HtmlReportHelper
    {
        public static void PrepareWebView(WebView2 webView, Func<JObject> getContentState)
        {
            webView.CoreWebView2.AddHostObjectToScript("Bridge", new HtmlReportBridge(getContentState));
            webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(ResourceHelper.AsString("BrideDor.Views.PritenoReports.Summary.summary.js"));
            webView.CoreWebView2.NewWindowRequested += OnOpenExternalLink;
        }

        private static void OnOpenExternalLink(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Only absolute http or https URIs go to the default handler. Handled is always set,
            // so the WebView never opens a window of its own and other links are dropped.
            if (Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
            e.Handled = true;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using PRITENO.UI;
using BrideDor.Views.Controls;

namespace BrideDor.InApp
{
    /// <summary>
    /// Teaching tip that shows an in-app message in a Webview.
    /// </summary>
    public partial class InAppMessageTip : TeachingTip, IDisposable
    {
        //<summary>
        //    Create a new in-app message tip.
        //</summary>
        public InAppMessageTip(PritenoWebView2 webView2)
        {
            InitializeComponent();

            // reuse the webview2 border radius
            webView2.CornerRadius = CornerRadius.TopLeft;

            // Add the webview2 to the canvas.
            _webView2Presenter = new WebView2Presenter(webView2);

            WebViewHost.Width = webView2.Width;
            HwndAdornerManager.Child = _webView2Presenter;
        }


        ///<summary>
        ///    Called when the control template is applied.
        ///</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Remove the titles stack panel
            if (GetTemplateChild("TitlesStackPanel") is FrameworkElement titlesStackPanel)
            {
                titlesStackPanel.Visibility = Visibility.Collapsed;
            }

            if (GetTemplateChild("CloseButton") is IconButton closeButton &&
                closeButton.Parent is Grid grid)
            {
                closeButton.Background = BrushesEx.NearlyTransparent;
                closeButton.HoverBackground = BrushesEx.NearlyTransparent;
                closeButton.PressedBackground = BrushesEx.NearlyTransparent;
                closeButton.ToolTip = "Close";

                grid.Children.Remove(closeButton);

                // Let the webview2 presenter host the close button as its adornment,
                // so it is shown above the webview2.
                _webView2Presenter.Adornment = closeButton;
            }
        }

        ///<summary>
        ///    Set the content height of the webview2 host. This is so the webview2 can be
        ///    resized to the correct size after loading. The webview2 preferred size is
        ///    usually the same as its content size so we need to set the height manually.
        ///</summary>
        public void SetContentHeight(double height)
        {
            WebViewHost.Height = height;
        }

        ///<summary>
        ///    Dispose the WebView2Presenter instance when the in-app message tip is closed.
        /// This includes the webview2 it contains.
        ///</summary>
        public void Dispose()
        {
            HwndAdornerManager.Dispose();
            _webView2Presenter.Dispose();
        }

        private readonly WebView2Presenter _webView2Presenter;
    }
}

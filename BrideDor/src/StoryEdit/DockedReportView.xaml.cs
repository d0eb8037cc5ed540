/*
 * Displays a stored report's HTML in an embedded WebView2, below a header that can request a
 * drag-move or a close. The bound StoredReportViewModel is captured whenever DataContext changes,
 * and the navigated flag is reset at the same time. Navigation waits until the control is visible
 * and WebView2 has finished initializing, and happens once per DataContext. Messages posted from
 * the page go to the view model, and a spinner replaces the web view while any navigation is in
 * progress.
 */
using Microsoft.Web.WebView2.Core;
using BrideDor.Utils;
using MelmeFen.Utils;
using BrideDor.ViewModels.SummaryReport;
using PRITENOOfficeMonitor;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.StoryEdit
{
    /// <summary>
    /// Interaction logic for DockedReportView.xaml
    /// </summary>
    public partial class DockedReportView : UserControl, IDisposable
    {
        private StoredReportViewModel _vm;
        private bool _navigated;

        public DockedReportView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        public bool ShowCloseButton
        {
            get => Header.ShowCloseButton;
            set
            {
                Header.ShowCloseButton = value;
            }
        }

        public double WebViewCornerRadius
        {
            get => WebView.CornerRadius;
            set
            {
                WebView.CornerRadius = value;
            }
        }

        public event EventHandler DragMoveRequested;
        public event EventHandler CloseRequested;

        public void Dispose()
        {
            WebView.Dispose();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Resetting the flag makes a newly bound report load the next time the control becomes
            // visible. A DataContext that is not a StoredReportViewModel leaves _vm null.
            _navigated = false;
            _vm = DataContext as StoredReportViewModel;
        }

        private async void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Fetch credits if necessary
                _vm?.FetchCreditsAsync();

                // The view is now visible, navigate to the report if we are not already
                await SynchronizationContextHelper.WithUIContext(WebView.EnsureInitializedAsync());
                // Check visibility if control switched visibility while initializing webview2
                if (IsVisible && !_navigated)
                {
                    // The content is loaded as an HTML string, not as a URL. Setting the flag
                    // stops later visibility changes from loading it again.
                    WebView.NavigateToString(_vm.Content);
                    _navigated = true;
                }
            }
        }

        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMoveRequested?.Invoke(this, EventArgs.Empty);
        }

        private void Header_CloseButtonClick(object sender, EventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // On success the web view is given a callback that reads ContentState each time it
                // runs, so it always follows whichever view model is current.
                Views.PritenoReports.Summary.HtmlReportHelper.PrepareWebView(WebView, () => _vm?.ContentState);
            }
            else
            {
                GlobalExceptionHandler.LogError(e.InitializationException);
            }
        }

        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            _vm?.ProcessMessage(e.WebMessageAsJson);
        }

        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Hidden, unlike Collapsed, keeps the web view's layout space while the spinner shows.
            WebView.Visibility = Visibility.Hidden;
            Spinner.IsActive = true;
        }

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Spinner.IsActive = false;
            WebView.Visibility = Visibility.Visible;
        }
    }
}

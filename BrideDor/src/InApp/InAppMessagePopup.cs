/*
 * Shows one message's HTML in a WebView2 inside a teaching tip placed next to a target element.
 * ShowAsync opens the tip hidden to reserve space, initializes the web view, loads the HTML and
 * waits for navigation. It then sizes the tip to the page's scroll height and reveals both, all
 * within twenty seconds or the caller's token. Cancellation, failure, the tip closing and the
 * target becoming hidden all lead to Dispose, which raises Disposed so the manager can free its
 * active-popup slot. Link clicks open web and mail URLs in the system handler and are reported to
 * the manager.
 */
using PRITENO.UI;
using MelmeFen.Utils;
using BrideDor.Views.Controls;
using PRITENOOfficeMonitor;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using BrideDor.dll.Resourcer;

namespace BrideDor.InApp;

public class InAppMessagePopup : IDisposable
{
    /// <summary>
    /// Fixed width of the web view in device-independent pixels; the height is measured from the
    /// page.
    /// </summary>
    const int WebViewWidth = 320;

    private readonly TeachingTipPlacementMode _placement;
    private readonly Thickness _placementMargin;
    private readonly InAppManager _inAppService;

    private InAppMessageTip _tip;
    private PritenoWebView2 _webView;

    /// <summary>
    /// Linked to the caller's token and the timeout. It is non-null once ShowAsync has started,
    /// which makes any second call return false.
    /// </summary>
    private CancellationTokenSource _showCts;
    private FrameworkElement _target;

    public InAppMessagePopup(InAppMessageInfo message, TeachingTipPlacementMode placement, Thickness placementMargin)
    {
        Message = message ?? throw new ArgumentNullException(nameof(message));
        _placement = placement;
        _placementMargin = placementMargin;
        _inAppService = InAppManager.Current;
    }

    public InAppMessageInfo Message { get; }

    public FrameworkElement Target
    {
        get => _target;
        set
        {
            if (_target != value)
            {
                var oldValue = _target;
                _target = value;
                OnTargetChanged(oldValue, _target);
            }
        }
    }

    public bool IsDisposed { get; private set; }

    public event EventHandler Disposed;

    /// <summary>
    /// Throws if already disposed. Returns true only when the content loaded and the tip was
    /// revealed. On cancellation, timeout or any other exception the popup disposes itself and
    /// returns false.
    /// </summary>
    public async Task<bool> ShowAsync(CancelEventHandler openingHandler, DependencyPropertyChangedEventHandler isOpenChangedHandler, CancellationToken ct)
    {
        ThrowIfDisposed();

        if (_showCts is not null)
            return false;

        // To prevent a lock and give some room for later fine tuning, use a timeout on the operation
        var timeOutCts = new CancellationTokenSource(TimeSpan.FromSeconds(20));

        // Cancels when either the caller's token fires or twenty seconds pass; e.g. navigation
        // stuck for 20 seconds throws OperationCanceledException, which disposes the popup.
        _showCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeOutCts.Token);

        try
        {
            return await ShowAsyncCore(openingHandler, isOpenChangedHandler, _showCts.Token).WithUIContext();
        }
        catch (OperationCanceledException)
        {
            Dispose();
        }
        catch (Exception ex)
        {
            GlobalExceptionHandler.LogError(ex);
            Dispose();
        }

        return false;
    }

    /// <summary>
    /// Runs once. It detaches from the target, cancels any pending show, then closes and disposes
    /// the tip and the web view, wrapping each step so one failure doesn't stop the rest. Finally
    /// it marks the popup disposed and notifies subscribers.
    /// </summary>
    public void Dispose()
    {
        if (IsDisposed)
            return;

        if (_target is not null)
            _target.IsVisibleChanged -= OnTargetIsVisibleChanged;

        TryCatch.Run(() => _showCts?.Cancel());
        TryCatch.Run(() => _showCts?.Dispose());
        TryCatch.Run(CloseTip);
        TryCatch.Run(() => _tip?.Dispose());
        TryCatch.Run(() => _webView?.Dispose());

        IsDisposed = true;

        Disposed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Builds the hidden web view and tip, then opens, initializes, navigates, measures and
    /// reveals. Returns false if the tip doesn't open, navigation fails or the opening handler
    /// cancels.
    /// </summary>
    private async Task<bool> ShowAsyncCore(CancelEventHandler openingHandler, DependencyPropertyChangedEventHandler isOpenChangedHandler, CancellationToken ct)
    {
        // Transparent and hidden so nothing shows before the page is measured; the desired height
        // of 3000 is replaced by the measured height after loading.
        _webView = new PritenoWebView2
        {
            DefaultBackgroundColor = System.Drawing.Color.Transparent,
            Width = WebViewWidth,
            ContentDesiredSize = new Size(WebViewWidth, 3000),
            IsHidden = true
        };

        _tip = new InAppMessageTip(_webView)
        {
            Target = _target,
            PreferredPlacement = _placement,
            PlacementMargin = _placementMargin,
            IsHidden = true
        };

        if (isOpenChangedHandler is not null)
        {
            _tip.IsOpenChanged += isOpenChangedHandler;
        }

        _tip.Closed += OnTipClosed;

        // Show the tooltip without content so it opens and start reserving screen space.
        _tip.IsOpen = true;

        // IsOpen can stay false if the tip could not open; then nothing is loaded and false is
        // returned.
        if (_tip.IsOpen)
        {
            // Initialize the the WebView2 control. It can't be visible during initialization.
            await _webView.EnsureInitializedAsync().WithCancellation(ct).WithUIContext();

            // Load the message content and wait for the navigation to complete
            var navigationCompleted = new TaskCompletionSource<bool>();

            // Unsubscribes itself, so the completion source is set once, with the navigation's
            // success flag.
            void OnWebViewNavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
            {
                _webView.NavigationCompleted -= OnWebViewNavigationCompleted;
                navigationCompleted.TrySetResult(e.IsSuccess);
            }

            _webView.NavigationCompleted += OnWebViewNavigationCompleted;
            // Both handlers are attached before navigating, so they catch the first load: one
            // injects the embedded script, the other intercepts link clicks.
            _webView.CoreWebView2.DOMContentLoaded += OnDOMContentLoaded;
            _webView.CoreWebView2.NewWindowRequested += OnNewWindowRequested;

            _webView.NavigateToString(Message.Html);

            if (await navigationCompleted.Task.WithCancellation(ct).WithUIContext())
            {
                // Check for cancellation before opening popup
                if (openingHandler is not null)
                {
                    // The opening handler gets a last chance to cancel before the content is
                    // measured and revealed.
                    var eventArgs = new CancelEventArgs();
                    openingHandler(this, eventArgs);
                    if (eventArgs.Cancel)
                        return false;
                }

                // Measure the height of the content and make sure it's at least 100 pixels
                double contentHeight = Math.Max(double.Parse(await _webView.ExecuteScriptAsync("document.body.scrollHeight").WithCancellation(ct).WithUIContext()), 100);
                // The height is the page's scroll height, with a floor of 100; e.g. a reported 64
                // becomes 100 and 240 stays 240.
                _webView.ContentDesiredSize = new Size(WebViewWidth, contentHeight);

                // Set the desired height of the tooltip to match the content of the web page
                _tip.SetContentHeight(contentHeight);

                // Set the visibility style back so the content is visible
                await _webView.ExecuteScriptAsync("document.documentElement.style.visibility='visible'").WithCancellation(ct).WithUIContext();

                _tip.IsHidden = false;
                _webView.IsHidden = false;

                // The open event is sent without awaiting; TrackOpenAsync logs its own failures.
                _ = _inAppService.TrackOpenAsync(Message.MessageId);
                return true;
            }

            // Navigation failed
        }

        return false;
    }

    /// <summary>
    /// Moves the visibility subscription from the old target to the new one, and keeps the tip's
    /// target in step once the tip exists.
    /// </summary>
    private void OnTargetChanged(FrameworkElement oldValue, FrameworkElement newValue)
    {
        if (oldValue is not null)
            oldValue.IsVisibleChanged -= OnTargetIsVisibleChanged;

        if (newValue is not null)
            newValue.IsVisibleChanged += OnTargetIsVisibleChanged;

        if (_tip is not null)
            _tip.Target = _target;
    }

    /// <summary>
    /// Hiding the target tears the popup down instead of leaving it placed against an element that
    /// is not visible.
    /// </summary>
    private void OnTargetIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (!(bool)e.NewValue)
            Dispose();
    }

    /// <summary>
    /// Only a close through the close button counts as a close event. Every close sends a consume
    /// request and then disposes the popup.
    /// </summary>
    private void OnTipClosed(object sender, TeachingTipClosedEventArgs e)
    {
        if (e.Reason == TeachingTipCloseReason.CloseButton)
            _ = _inAppService.TrackCloseAsync(Message.MessageId);

        _ = _inAppService.ConsumeAsync(Message.MessageId);

        Dispose();
    }

    /// <summary>
    /// Runs the embedded script once, on the first DOM load, unless the show was cancelled.
    /// </summary>
    private async void OnDOMContentLoaded(object sender, Microsoft.Web.WebView2.Core.CoreWebView2DOMContentLoadedEventArgs e)
    {
        ((Microsoft.Web.WebView2.Core.CoreWebView2)sender).DOMContentLoaded -= OnDOMContentLoaded;

        if (_showCts.IsCancellationRequested)
            return;

        await _webView.ExecuteScriptAsync(ResourceHelper.AsString("BrideDor.InApp.OnDOMContentLoaded.js"));
    }

    private void OnNewWindowRequested(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs e)
    {
        // Handled stops WebView2 from opening a window of its own. Only absolute http, https and
        // mailto URIs go to the system, but every request is reported as a click, whether it was
        // opened or not.
        e.Handled = true;
        try
        {
            if (Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
                Process.Start(e.Uri);
        }
        finally
        {
            _ = _inAppService.TrackClickAsync(Message.MessageId, e.Uri);
        }
    }

    /// <summary>
    /// Only closes a tip that exists and is open, so Dispose can call it at any stage of ShowAsync.
    /// </summary>
    private void CloseTip()
    {
        if (_tip is not null && _tip.IsOpen)
            _tip.IsOpen = false;
    }

    private void ThrowIfDisposed()
    {
        if (IsDisposed)
            throw new ObjectDisposedException(GetType().Name);
    }
}

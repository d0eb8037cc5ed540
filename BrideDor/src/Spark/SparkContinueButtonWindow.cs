/*
 * Hosts a single button in a borderless, transparent 28x28 window owned by the highlight window.
 * The window is shown only when three things are true: the caller asked for it through SetVisible,
 * the highlight window's content is visible, and the caret-visibility callback returns true.
 * SetVisible and the highlight window's visibility event both lead into UpdateVisibility, which
 * cancels any earlier pass so the latest call wins. UpdateVisibility also positions the window
 * before showing it. While visible, the window follows the highlight window's moves, and button
 * clicks are re-raised through ButtonClick.
 */
using HwndExtensions;
using PRITENO.UI;
using PRITENO.UI.Automation;
using MelmeFen.Dpi;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Media;
using Windows.Win32;
using Windows.Win32.Foundation;

namespace BrideDor.Spark
{
    public class SparkContinueButtonWindow : Window
    {
        private readonly IOverlaidWindow _overlaidWindow;
        private readonly Window _highlightWindow;
        private readonly Func<Task<Rect>> _getCaretPosition;
        private readonly Func<Task<bool>> _isCaretVisible;

        private readonly SparkContinueButton _button;

        /// <summary>
        /// Stays IntPtr.Zero until OnSourceInitialized runs, and UpdatePosition does nothing until
        /// then.
        /// </summary>
        private IntPtr _handle;
        /// <summary>
        /// Holds the last value given to SetVisible, which is only one of the three inputs that
        /// decide real visibility.
        /// </summary>
        private bool _desiredIsVisible;
        /// <summary>
        /// Replaced on every UpdateVisibility call, so a pass that is still awaiting sees its token
        /// cancelled and drops its stale result.
        /// </summary>
        private CancellationTokenSource _updateVisibilityCts;
        /// <summary>
        /// Set in OnClosed; after that, SetVisible ignores all calls.
        /// </summary>
        private bool _disposed;

        public SparkContinueButtonWindow(
            IOverlaidWindow overlaidWindow,
            Window highlightWindow,
            Func<Task<Rect>> getCaretPosition,
            Func<Task<bool>> isCaretVisible)
        {
            _overlaidWindow = overlaidWindow ?? throw new ArgumentNullException(nameof(overlaidWindow));
            _highlightWindow = highlightWindow ?? throw new ArgumentNullException(nameof(highlightWindow));
            _getCaretPosition = getCaretPosition ?? throw new ArgumentNullException(nameof(getCaretPosition));
            _isCaretVisible = isCaretVisible ?? throw new ArgumentNullException(nameof(isCaretVisible));

            App.EnsureApp();

            SetStyle();

            // Content
            _button = new SparkContinueButton();
            // ButtonClick is re-raised with this window as sender and the original
            // RoutedEventArgs.
            _button.Click += OnButtonClick;
            Content = _button;

            // Window ownership (used for activation/z-order/tab traversal)
            Owner = _highlightWindow;

            // Visibility tracking
            IsVisibleChanged += OnIsVisibleChanged;
            ((IHighlightWindow)_highlightWindow).ContentIsVisibleChanged +=
                OnHighlightWindowIsVisibleChanged;
        }

        public event EventHandler ButtonClick;

        public void SetVisible(bool visible)
        {
            if (_disposed)
                return;

            // Only a change in the requested state starts a visibility pass and records telemetry.
            // The event is tracked on every false-to-true request, even when the caret or overlay
            // then keeps the window hidden.
            if (_desiredIsVisible != visible)
            {
                _desiredIsVisible = visible;
                // tell the window to start showing, or to start hiding
                UpdateVisibility();

                if (visible)
                {
                    PRITENOOfficeMonitor.AppInsights.TrackEvent(
                        PRITENOOfficeMonitor.ProductMetricsType.Engagement,
                        "Spark: Shown",
                        PRITENOOfficeMonitor.ProductMetricsLocation.Spark,
                        PRITENOOfficeMonitor.FeatureName.Spark,
                        null,
                        false);
                }
            }
            // in the visible+invisible state, we need to confirm the caret
            // didn't change sizes or position - reposition ourselves if it did
            else if(visible)
            {
                // Re-reads the caret and moves the window. The call is not awaited, so SetVisible
                // returns before the move completes.
                UpdatePosition();
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The first real positioning happens here, because earlier UpdatePosition calls
            // returned early while there was no handle.
            base.OnSourceInitialized(e);

            // set these fields for performance
            _handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            // Reposition relative to the caret once we have a real HWND
            UpdatePosition();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new WindowAutomationPeerEx(this, Title);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unhooks the highlight window's content-visibility event so it no longer triggers
            // visibility passes on this closed window.
            _disposed = true;
            ((IHighlightWindow)_highlightWindow).ContentIsVisibleChanged -=
                OnHighlightWindowIsVisibleChanged;
            base.OnClosed(e);
        }

        private void SetStyle()
        {
            Title = "Spark Continue Toolbar";
            ShowInTaskbar = false;

            WindowStartupLocation = WindowStartupLocation.Manual;
            // WPF requires WindowStyle.None when AllowsTransparency is true, and both must be set
            // before the window is shown.
            WindowStyle = WindowStyle.None;

            AllowsTransparency = true;
            // Together with the non-focusable settings and the click-activation helper below, this
            // keeps the button from pulling activation away from the document.
            ShowActivated = false;
            Focusable = false;
            FocusManager.SetIsFocusScope(this, false);

            Width = 28;
            Height = 28;
            ResizeMode = ResizeMode.NoResize;

            Background = Brushes.Transparent;
            UseLayoutRounding = true;

            SharedHelpers.DisableActivationOnClick(this);
        }

        private async Task UpdateVisibility()
        {
            _updateVisibilityCts?.Cancel();
            _updateVisibilityCts = new CancellationTokenSource();
            var ct = _updateVisibilityCts.Token;

            // Short-circuit evaluation means the caret callback is only awaited when the request
            // and the highlight content are both visible.
            var shouldBeVisible = _desiredIsVisible && ((IHighlightWindow)_highlightWindow).ContentIsVisible
                && await SynchronizationContextHelper.WithUIContext(_isCaretVisible());

            // A newer call started while this one was awaiting, so that call's result takes over.
            if(ct.IsCancellationRequested)
            {
                return;
            }

            if (IsVisible != shouldBeVisible)
            {
                if (shouldBeVisible)
                {
                    // Moves the window first so it never shows at a stale spot. The move is also
                    // awaited, so cancellation is checked again afterwards.
                    await SynchronizationContextHelper.WithUIContext(UpdatePosition()); // make sure we update the position before showing it!
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }

                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Hidden;
                }
            }
            
        }

        private async Task UpdatePosition()
        {
            if (_handle == IntPtr.Zero)
                return;

            // The caret query and the move both run inside a block built from the overlaid
            // window's DPI awareness context.
            using (new DpiContextBlock(_overlaidWindow.GetDpiAwarenessContext()))
            {
                // get the caret position for our current screen location
                var caretRect = await SynchronizationContextHelper.WithUIContext(_getCaretPosition());

                // if it's empty, then don't update the position
                if (caretRect.IsEmpty)
                    return;
                
                var overlayScale = GetScaleForOverlaidWindow();

                // position scaling to correct for the scale of the overlaid window
                var left = caretRect.X + 2*overlayScale;
                var top = caretRect.Top;

                WindowsApi.MoveWindow(_handle, (int)left, (int)top);
            }
        }

        private double GetScaleForOverlaidWindow()
        {
            // try new API, but falls back to old API if it fails
            try
            {
                // On the newer OS path, GetDpiForWindow returns the window's DPI and 96 means 100
                // percent, so 144 gives 1.5. Older systems use the overlaid window's X scale
                // instead. Any exception falls back to 1, which makes the offset a plain 2 pixels.
                if(OsVersion.IsRedstoneOneOrNewer)
                {
                    return PInvoke.GetDpiForWindow((HWND)_overlaidWindow.GetHwnd()) / 96d;
                }
                else
                {
                    var scale = _overlaidWindow.GetScale();
                    return scale.X; 
                }
            }
            catch
            {
                return 1;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // LocationChanged is subscribed only while this window is visible. Moves that happen
            // while hidden are covered because UpdateVisibility repositions before showing.
            if ((bool)e.NewValue)
            {
                _highlightWindow.LocationChanged += OnHighlightWindowLocationChanged;
            }
            else
            {
                _highlightWindow.LocationChanged -= OnHighlightWindowLocationChanged;
            }
        }

        private void OnHighlightWindowLocationChanged(object sender, EventArgs e)
        {
            UpdatePosition();
        }

        private void OnHighlightWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Re-evaluates visibility with the current requested state, whether the highlight
            // content was shown or hidden.
            UpdateVisibility();
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            ButtonClick?.Invoke(this, e);
        }
    }
}

// Stand-in for the HwndExtensions library: a presenter that hosts one HwndHost and shows an
// adornment above the hosted window in a separate popup window, since WPF content cannot be drawn
// over a child window in the same window.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using HwndExtensions.Adorner;

namespace HwndExtensions.Host
{
    public class HwndHostPresenter : FrameworkElement, IDisposable
    {
        private HwndHost _hwndHost;
        private UIElement _adornment;
        private readonly Popup _adornmentPopup;
        private HwndAdornerManager _manager;
        private Rect _lastBounds = Rect.Empty;

        public HwndHostPresenter()
        {
            _adornmentPopup = new Popup
            {
                AllowsTransparency = true,
                Placement = PlacementMode.Relative,
                PlacementTarget = this,
                StaysOpen = true,
            };
            Loaded += (s, e) => UpdateAdornment();
            Unloaded += (s, e) => CloseAdornment();
            IsVisibleChanged += (s, e) => UpdateAdornment();
        }

        protected HwndHost HwndHost
        {
            get => _hwndHost;
            set
            {
                if (_hwndHost == value)
                    return;
                if (_hwndHost != null)
                {
                    RemoveVisualChild(_hwndHost);
                    RemoveLogicalChild(_hwndHost);
                }
                _hwndHost = value;
                if (_hwndHost != null)
                {
                    AddLogicalChild(_hwndHost);
                    AddVisualChild(_hwndHost);
                }
                InvalidateMeasure();
            }
        }

        public UIElement Adornment
        {
            get => _adornment;
            set
            {
                if (_adornment == value)
                    return;
                _adornment = value;
                _adornmentPopup.Child = value;
                UpdateAdornment();
            }
        }

        public bool IsDisposed { get; private set; }

        protected override int VisualChildrenCount => _hwndHost == null ? 0 : 1;

        protected override Visual GetVisualChild(int index)
        {
            if (_hwndHost == null || index != 0)
                throw new ArgumentOutOfRangeException(nameof(index));
            return _hwndHost;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (_hwndHost == null)
                return new Size();
            _hwndHost.Measure(availableSize);
            return _hwndHost.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _hwndHost?.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateAdornment();
        }

        internal void UpdateAdornment()
        {
            if (IsDisposed || _adornment == null || !IsLoaded || !IsVisible)
            {
                CloseAdornment();
                return;
            }

            var manager = FindManager();
            if (manager != _manager)
            {
                _manager?.Unregister(this);
                _manager = manager;
                _manager?.Register(this);
            }

            var source = PresentationSource.FromVisual(this);
            var bounds = source == null ? Rect.Empty : new Rect(PointToScreen(new Point()), RenderSize);
            if (_adornmentPopup.IsOpen && bounds == _lastBounds)
                return;
            _lastBounds = bounds;

            _adornmentPopup.Width = ActualWidth;
            _adornmentPopup.Height = ActualHeight;
            if (_adornmentPopup.IsOpen)
            {
                // Nudging the offset makes the popup recompute its position after a move.
                _adornmentPopup.HorizontalOffset += 1;
                _adornmentPopup.HorizontalOffset -= 1;
            }
            else
            {
                _adornmentPopup.IsOpen = true;
            }
        }

        internal void CloseAdornment()
        {
            _adornmentPopup.IsOpen = false;
        }

        private HwndAdornerManager FindManager()
        {
            DependencyObject current = this;
            while (current != null)
            {
                current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
                if (current is HwndAdornerManager manager)
                    return manager;
            }
            return null;
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
            if (disposing)
            {
                CloseAdornment();
                _adornmentPopup.Child = null;
                _manager?.Unregister(this);
                _manager = null;
            }
        }
    }
}

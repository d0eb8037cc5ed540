/*
 * Ties one document window, the tag cache and the user interactions to one overlay window. Cache
 * updates, rephrase-target changes, scrolling and typing all call ForceRedrawDebounced. That path
 * re-places the window over the text area, re-measures the shown ranges and invalidates the layer;
 * OnRender then draws only measured ranges. Actions queued before the window exists run right
 * after Create. Clicks come from the overlay window or from the subclassed text area and are
 * matched against measured line rectangles. Dispose removes every handler the constructor added,
 * then closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using MelmeFen.UserInteractions;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Tags;
using MelmeFen.WordHighlights;

namespace MelmeFen.HighlightsOverlay
{
    /// <summary>
    /// A transparent WPF window laid over the text area of a document window, drawing the highlighted tags of the
    /// cache under their text (measured through the editor), and the window's rephrase target in the style set on it,
    /// and passing clicks on them, and on the text, to the tags.
    /// The window is made when it is first shown.
    /// </summary>
    public class HighlightOverlay : HighlightOverlayBase
    {
        private readonly HighlightTagCache _tagCache;
        private readonly IUserInteractions _interactions;
        /// <summary>
        /// Collapses bursts of change notifications into one redraw.
        /// </summary>
        private readonly Debouncer _redraw = new Debouncer();
        /// <summary>
        /// Actions waiting for the window; Create runs and clears them.
        /// </summary>
        private readonly List<Action> _onCreated = new List<Action>();
        private HighlightWindowImpl _window;
        /// <summary>
        /// Set by Hide and cleared by UnHide and ForceRedrawAndShow. While set, GetDrawnRanges
        /// yields nothing.
        /// </summary>
        private bool _hidden;
        private bool _showTags = true;
        /// <summary>
        /// Screen pixel position of the text area's top-left, kept unscaled and handed to range
        /// measurement as the origin.
        /// </summary>
        private Point _origin;

        /// <summary>
        /// Overlay without a key.
        /// </summary>
        public HighlightOverlay(IOverlaidWindow documentWindow, HighlightTagCache tagCache, IUserInteractions interactions)
            : this(documentWindow, tagCache, null, interactions)
        {
        }

        public HighlightOverlay(IOverlaidWindow documentWindow, HighlightTagCache tagCache, string key, IUserInteractions interactions)
            : base(documentWindow)
        {
            _tagCache = tagCache;
            _interactions = interactions;
            Key = key;
            // Every change source shares one handler, which only schedules a debounced redraw.
            _tagCache.VisibleTagsUpdated += OnVisibleTagsUpdated;
            if (_interactions != null)
            {
                _interactions.RephraseTargetChanged += OnVisibleTagsUpdated;
            }
            documentWindow.Deactivated += OnDocumentWindowDeactivated;
            if (documentWindow is BaseNativeWindow native)
            {
                native.EditorMouseDown += OnEditorMouseDown;
                native.EditorMouseUp += OnEditorMouseUp;
                // Scrolling and typing move the text under the highlights: measure them again.
                native.RequestHidePopupsOnScroll += OnVisibleTagsUpdated;
                native.TextTyped += OnVisibleTagsUpdated;
            }
        }

        public event EventHandler MouseLeftButtonDown;

        public event EventHandler<HandledEventArgs> MouseLeftButtonUp;

        public event EventHandler EditorLostFocus;

        public string Key { get; }

        public override Window HighlightWindow => _window;

        public bool IsVisible => _window != null && !_hidden && _window.IsVisible;

        public bool ShowTags
        {
            get => _showTags;
            set
            {
                _showTags = value;
                // Any assignment, even of the same value, unhides the overlay and redraws at once.
                ForceRedrawAndShow();
            }
        }

        public void Create()
        {
            if (_window != null)
            {
                return;
            }
            // The window's layer draws through GetDrawnRanges. For a native document window, the
            // text area is subclassed next so its clicks, typing and scrolling reach this overlay.
            _window = new HighlightWindowImpl(this);
            (DocumentWindow as BaseNativeWindow)?.WatchTextEditor();
            // Owned by the document window so it stays above it. Only the owner assignment
            // matters, so the helper is not kept.
            new WindowInteropHelper(_window) { Owner = DocumentWindow.GetHwnd() };
            _window.Show();
            // Placement reads the text area's rectangle and needs the window, so it follows Show.
            PlaceOverEditor();
            // Actions queued from inside this loop run at once, because _window is already set.
            foreach (var action in _onCreated.ToList())
            {
                action();
            }
            _onCreated.Clear();
        }

        public void RunOnHighlightWindowCreated(Action action)
        {
            if (_window != null)
            {
                action();
            }
            else
            {
                _onCreated.Add(action);
            }
        }

        public void Hide()
        {
            _hidden = true;
            // Only the content is hidden; the window stays, so UnHide shows it again without
            // rebuilding.
            _window?.SetContentVisible(false);
        }

        public void UnHide()
        {
            _hidden = false;
            Create();
            // The content stays hidden when ShowTags is off.
            _window.SetContentVisible(_showTags);
        }

        public void ForceRedrawAndShow()
        {
            _hidden = false;
            Create();
            // Placed again each time, since the text area may have moved or been resized.
            PlaceOverEditor();
            // Measuring must come before Redraw, because OnRender skips ranges whose Positions are
            // null.
            foreach (var range in GetShownRanges())
            {
                Measure(range);
            }
            _window.SetContentVisible(_showTags);
            _window.Redraw();
        }

        /// <summary>Measures a range's lines through the editor, in this overlay's units.</summary>
        public void Measure(WordRange range)
        {
            // Uses _origin and the scale as left by the last PlaceOverEditor, so measuring before
            // the window is placed uses the default origin.
            range.UpdatePositions(DocumentWindow.Window.ManagedObject, _origin, DocumentWindow.GetScale());
        }

        public void ForceRedrawDebounced()
        {
            // Hands Debouncer a 100 ms interval. The redraw itself is queued through
            // TaskRunner.BeginInvoke.
            _redraw.Debounce(100, _ => TaskRunner.Instance.BeginInvoke(ForceRedrawAndShow, false));
        }

        /// <summary>The ranges to draw: the marked tags' ranges and the rephrase target, once measured.</summary>
        internal IEnumerable<WordRange> GetDrawnRanges()
        {
            if (_hidden || !_showTags)
            {
                return Enumerable.Empty<WordRange>();
            }
            // Ranges not yet measured have null Positions and are left out.
            return GetShownRanges().Where(x => x.Positions != null);
        }

        private IEnumerable<WordRange> GetShownRanges()
        {
            // Yields the marked WordRange ranges of current tags, plus the rephrase target when it
            // is a WordRange. A null target is dropped by OfType.
            return _tagCache.GetCurrentTagsUnordered().Select(x => x.Range).OfType<WordRange>().Where(x => x.IsMarked)
                            .Concat(new[] { _interactions?.RephraseTarget }.OfType<WordRange>());
        }

        internal void OnMouseDown(Point point)
        {
            MouseLeftButtonDown?.Invoke(this, EventArgs.Empty);
            // The first visible tag with a measured line containing the point gets the click;
            // later overlapping tags get none. The point must already be in overlay units.
            var tag = _tagCache.GetCurrentTagsUnordered().FirstOrDefault(x => x.ShouldBeVisible() && x.Range?.Positions?.Any(p => p.Position.Contains(point)) == true);
            // The click point is truncated to whole units for NotifyClicked.
            tag?.Range.NotifyClicked(this, new System.Drawing.Point((int)point.X, (int)point.Y), DocumentWindow);
        }

        internal bool OnMouseUp()
        {
            // A listener that sets Handled marks the overlay window's mouse-up event handled.
            var args = new HandledEventArgs();
            MouseLeftButtonUp?.Invoke(this, args);
            return args.Handled;
        }

        private void PlaceOverEditor()
        {
            var editor = DocumentWindow.GetTextEditorHwnd();
            // Keeps the old placement when there is no window, no text area, or the rectangle
            // can't be read.
            if (_window == null || editor == IntPtr.Zero || !WindowsApi.GetWindowRect(editor, out var rect))
            {
                return;
            }
            var scale = DocumentWindow.GetScale();
            // WPF positions are device-independent, so pixels are divided by the scale. E.g. a
            // 1200-pixel-wide area at 1.5 gives a Width of 800.
            _window.Left = rect.Left / scale.X;
            _window.Top = rect.Top / scale.Y;
            _window.Width = (rect.Right - rect.Left) / scale.X;
            _window.Height = (rect.Bottom - rect.Top) / scale.Y;
            // Unlike the window bounds, the origin stays in pixels.
            _origin = new Point(rect.Left, rect.Top);
        }

        private void OnVisibleTagsUpdated(object sender, EventArgs e)
        {
            ForceRedrawDebounced();
        }

        private void OnEditorMouseDown(object sender, System.Drawing.Point point)
        {
            var scale = DocumentWindow.GetScale();
            // Text-area client pixels become overlay units by the same scale, e.g. (300, 90) at
            // 1.5 gives (200, 60).
            OnMouseDown(new Point(point.X / scale.X, point.Y / scale.Y));
        }

        private void OnEditorMouseUp(object sender, System.Drawing.Point point)
        {
            // The position is not used; listeners alone decide on mouse-up.
            OnMouseUp();
        }

        private void OnDocumentWindowDeactivated(object sender, EventArgs e)
        {
            _interactions?.NotifyEditorLostFocus();
            EditorLostFocus?.Invoke(this, EventArgs.Empty);
        }

        public override void Dispose()
        {
            // Undoes each constructor subscription, so the cache, interactions and document window
            // stop calling into this overlay.
            _tagCache.VisibleTagsUpdated -= OnVisibleTagsUpdated;
            if (_interactions != null)
            {
                _interactions.RephraseTargetChanged -= OnVisibleTagsUpdated;
            }
            DocumentWindow.Deactivated -= OnDocumentWindowDeactivated;
            if (DocumentWindow is BaseNativeWindow native)
            {
                native.EditorMouseDown -= OnEditorMouseDown;
                native.EditorMouseUp -= OnEditorMouseUp;
                native.RequestHidePopupsOnScroll -= OnVisibleTagsUpdated;
                native.TextTyped -= OnVisibleTagsUpdated;
            }
            // The debouncer is disposed before the window is closed and dropped.
            _redraw.Dispose();
            _window?.Close();
            _window = null;
            base.Dispose();
        }

        private sealed class HighlightWindowImpl : Window, IHighlightWindow
        {
            private readonly HighlightOverlay _overlay;
            private readonly HighlightLayer _layer;
            private bool _contentIsVisible = true;

            public HighlightWindowImpl(HighlightOverlay overlay)
            {
                _overlay = overlay;
                WindowStyle = WindowStyle.None;
                // With per-pixel transparency and a transparent background, the editor shows
                // through wherever nothing is drawn.
                AllowsTransparency = true;
                Background = Brushes.Transparent;
                ShowInTaskbar = false;
                // Showing the overlay must not take activation away from the document window.
                ShowActivated = false;
                Content = _layer = new HighlightLayer(overlay);
            }

            public event DependencyPropertyChangedEventHandler ContentIsVisibleChanged;

            public bool ContentIsVisible => _contentIsVisible;

            public void SetContentVisible(bool visible)
            {
                // An unchanged value raises no event.
                if (_contentIsVisible == visible)
                {
                    return;
                }
                _contentIsVisible = visible;
                _layer.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                // Reports old and new visibility as booleans under VisibilityProperty.
                ContentIsVisibleChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(UIElement.VisibilityProperty, !visible, visible));
            }

            public void Redraw() => _layer.InvalidateVisual();

            protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
            {
                _overlay.OnMouseDown(e.GetPosition(this));
                base.OnMouseLeftButtonDown(e);
            }

            protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
            {
                // Listeners decide through OnMouseUp whether the event is marked handled.
                e.Handled = _overlay.OnMouseUp();
                base.OnMouseLeftButtonUp(e);
            }
        }

        /// <summary>Draws each line of a highlighted range: a straight or wavy underline, thicker for the current tag.</summary>
        private sealed class HighlightLayer : FrameworkElement
        {
            private readonly HighlightOverlay _overlay;

            public HighlightLayer(HighlightOverlay overlay) => _overlay = overlay;

            protected override void OnRender(DrawingContext dc)
            {
                foreach (var range in _overlay.GetDrawnRanges())
                {
                    var c = range.UnderlineColor;
                    // The range's color is copied into a WPF brush. One pen serves every line of
                    // the range.
                    var pen = new Pen(new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B)), range.IsStrong ? 2.5 : 1.5);
                    foreach (var line in range.Positions)
                    {
                        var r = line.Position;
                        if (range.BackgroundStyle == Office.RangeBackgroundStyle.Highlight)
                        {
                            // Highlight backgrounds use the underline color at alpha 40 of 255,
                            // drawn beneath the underline.
                            dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(40, c.R, c.G, c.B)), null, r);
                        }
                        if (range.UnderlineStyle == Office.RangeUnderlineStyle.WavyLine)
                        {
                            var geometry = new StreamGeometry();
                            using (var g = geometry.Open())
                            {
                                // The figure is neither filled nor closed, so only its stroke is
                                // drawn.
                                g.BeginFigure(new Point(r.Left, r.Bottom), false, false);
                                // The zigzag advances in 2-unit steps, alternating 2 units above
                                // the bottom and back down. E.g. from Left 10 the points are (12,
                                // Bottom-2), (14, Bottom), (16, Bottom-2). The last step may pass
                                // Right by up to 2.
                                for (var x = r.Left; x < r.Right; x += 2)
                                {
                                    g.LineTo(new Point(x + 2, r.Bottom + ((int)((x - r.Left) / 2) % 2 == 0 ? -2 : 0)), true, false);
                                }
                            }
                            dc.DrawGeometry(null, pen, geometry);
                        }
                        else if (range.UnderlineStyle == Office.RangeUnderlineStyle.SingleLine)
                        {
                            // Underline styles other than wavy and single draw nothing.
                            dc.DrawLine(pen, new Point(r.Left, r.Bottom), new Point(r.Right, r.Bottom));
                        }
                    }
                }
            }
        }
    }
}

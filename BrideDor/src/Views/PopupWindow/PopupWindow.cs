/*
 * Shows one floating popup per document window, either for a highlighted suggestion tag or for
 * rephrasing a range of text. Callers get the instance through FromDocumentWindow and then call
 * one of the ShowPopup overloads. Each overload stores its target, switches the hosted
 * PopupControl into the matching mode and places the popup beside the target's rectangle on the
 * overlay's highlight window. It opens the popup only if such a rectangle was found. While open, a
 * background dispatcher timer polls every half second and hides the popup once the mouse has
 * stayed away long enough; closing through IsOpen clears placement, unbinds the tag view model and
 * disposes rephrase state.
 */
using PRITENOOfficeMonitor;
using MelmeFen.Highlights;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Rephrase;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Tags;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using PRITENO.UI;
using MelmeFen.Office;
using Point = System.Drawing.Point;
using Screen = System.Windows.Forms.Screen;

namespace BrideDor.Views.PopupWindow
{
    /// <summary>
    /// Popups live in a static map keyed by document window, so construction is private and an
    /// instance is removed and disposed only when its window raises Disposed.
    /// </summary>
    public class PopupWindow : Popup, IPopupWindow, IDisposable
    {
        /// <summary>
        /// The three UTC timestamps drive ShouldClose, and ResetTimes puts them back to sentinel
        /// values before each correction popup is shown.
        /// </summary>
        private DateTime _lastEnterTime;
        private DateTime _lastExitTime;
        private DateTime _lastShownTime;
        private static readonly System.Collections.Generic.Dictionary<IOverlaidWindow, PopupWindow> _popups = new System.Collections.Generic.Dictionary<IOverlaidWindow, PopupWindow>();

        private IDispatcherTimer _tmr;
        private PopupControl _element;
        private DocTagViewModel _docTagViewModel;
        private IOfficeRange _rephraseTarget;
        private RephraseOptionsBase _rephraseOptions;
        /// <summary>
        /// Poll period in milliseconds for the auto-close check.
        /// </summary>
        private readonly int _tmrInterval = 500;
        private readonly IOverlaidWindow _documentWindow;

        /// <summary>
        /// These report the hosted PopupControl's state, not the popup's own open or mouse state.
        /// </summary>
        bool IPopupWindow.IsVisible => _element.IsVisible;
        bool IPopupWindow.IsMouseOver => _element.IsMouseOver;
        /// <summary>
        /// Thresholds compared against the total elapsed seconds in ShouldClose.
        /// </summary>
        const int MAX_SECONDS_BEFORE_ENTER = 3;
        const int MAX_SECONDS_AFTER_EXIT = 2;

        private PopupWindow(IOverlaidWindow documentWindow)
        {
            // The Deactivated handler is removed again in Dispose, while the Disposed handler is
            // attached by FromDocumentWindow instead.
            _documentWindow = documentWindow ?? throw new ArgumentNullException(nameof(documentWindow));
            _documentWindow.Deactivated += OnDocumentWindowDeactivated;
            SetStyle();
            CreateHighlightControl();
            CreateTimer();
        }

        static PopupWindow()
        {
            // Overriding IsOpen metadata routes every open and close, whoever sets IsOpen, through
            // OnIsOpenChanged, which toggles the timer and clears state.
            IsOpenProperty.OverrideMetadata(
                typeof(PopupWindow),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(
                    (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                        ((PopupWindow)d).OnIsOpenChanged(e))));
        }

        /// <summary>
        /// Raised after the internal open or close handling has finished, with the original IsOpen
        /// change arguments.
        /// </summary>
        public event DependencyPropertyChangedEventHandler IsOpenChanged;


        /// <summary>
        /// Gets a new value each time the popup opens and is cleared when it closes, so listeners
        /// can tell separate showings apart.
        /// </summary>
        public Guid Id { get; private set; }

        public bool IsInRephraseMode => _rephraseTarget != null;

        private void CreateHighlightControl()
        {
            _element = new PopupControl(this);
            // The control receives this popup so it can reach back into it, and it becomes the
            // popup's only child.
            Child = _element;
        }

        private void SetStyle()
        {
            AllowsTransparency = true;
            ResetTimes();
            MouseEnter += HandleMouseEnter;
            MouseLeave += HandleMouseLeave;
            UseLayoutRounding = true;
            // Custom placement makes WPF ask PositionPopup for candidate positions whenever it
            // places the popup.
            Placement = PlacementMode.Custom;
            CustomPopupPlacementCallback = PositionPopup;
        }

        /// <summary>
        /// MaxValue for the exit time keeps UtcNow minus it negative, so the after-exit rule in
        /// ShouldClose cannot fire until a real mouse leave is recorded; MinValue for the enter
        /// time stays below any shown time.
        /// </summary>
        private void ResetTimes()
        {
            _lastShownTime = DateTime.MinValue;
            _lastExitTime = DateTime.MaxValue;
            _lastEnterTime = DateTime.MinValue;
        }

        /// <summary>
        /// Rephrase mode and a pointer over the popup or over the tag's highlight always keep it
        /// open. Otherwise it closes when the mouse has not entered since showing and the total
        /// seconds since showing are above 3, or when the total seconds since the last exit
        /// are above 2. Example: shown at 0 s, never entered and checked at 4 s gives 4 &gt; 3, so
        /// it closes.
        /// </summary>
        private bool ShouldClose()
        {
            if (IsInRephraseMode || IsMouseOver || IsMouseOverTag())
            {
                return false;
            }

            if ((DateTime.UtcNow - _lastShownTime).TotalSeconds > MAX_SECONDS_BEFORE_ENTER && _lastEnterTime < _lastShownTime)
            {
                return true;
            }

            if ((DateTime.UtcNow - _lastExitTime).TotalSeconds > MAX_SECONDS_AFTER_EXIT)
            {
                return true;
            }

            return false;
        }

        private void HandleMouseEnter(object sender, MouseEventArgs e)
        {
            _lastEnterTime = DateTime.UtcNow;
        }

        private void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            // An exit is recorded only when IsMouseOver is already false, so a leave raised while
            // the popup still reports the pointer over it keeps the previous exit time.
            if (!IsMouseOver)
            {
                _lastExitTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Tests the cursor's screen position from GetCursorPos against each highlight rectangle's
        /// AbsolutePosition; a missing range or any exception counts as not over.
        /// </summary>
        private bool IsMouseOverTag()
        {
            if (_docTagViewModel != null)
            {
                try
                {
                    var ranges = _docTagViewModel.Range?.Positions;

                    if (ranges?.Length > 0)
                    {
                        Point point = new Point();
                        if (Windows.Win32.PInvoke.GetCursorPos(out point))
                        {
                            var mousePos = new System.Windows.Point(point.X, point.Y);
                            return ranges.Any(x => x.AbsolutePosition.Contains(mousePos));
                        }
                    }
                }
                catch
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the cached popup for the window or creates one; the Disposed hook is attached
        /// only on creation, so each window is subscribed once.
        /// </summary>
        public static IPopupWindow FromDocumentWindow(IOverlaidWindow documentWindow)
        {
            if (!_popups.TryGetValue(documentWindow, out var popupWindow))
            {
                popupWindow = new PopupWindow(documentWindow);
                _popups[documentWindow] = popupWindow;
                documentWindow.Disposed += OnOfficeWindowDisposed;
            }

            return popupWindow;
        }

        public static bool TryGetForOfficeWindow(IOverlaidWindow officeWindow, out IPopupWindow popupWindow)
        {
            if (_popups.TryGetValue(officeWindow, out var popup))
            {
                popupWindow = popup;
                return true;
            }
            popupWindow = null;
            return false;
        }

        /// <summary>
        /// Unhooks first, then defers removal from the map and disposal through TaskRunner instead
        /// of doing them inside the event.
        /// </summary>
        private static void OnOfficeWindowDisposed(object sender, EventArgs e)
        {
            var officeWindow = (IOverlaidWindow)sender;
            officeWindow.Disposed -= OnOfficeWindowDisposed;

            TaskRunner.Instance.BeginInvoke(() =>
            {
                if (_popups.TryGetValue(officeWindow, out var popup))
                {
                    _popups.Remove(officeWindow);
                    popup.Dispose();
                }
            });
        }

        private void CreateTimer()
        {
            // Background priority lets the close check run after pending input and rendering work.
            _tmr = DispatcherTimerFactory.CreateTimer(DispatcherPriority.Background);
            _tmr.Interval = TimeSpan.FromMilliseconds(_tmrInterval);
            _tmr.Tick += Tmr_Tick;
        }

        private void Tmr_Tick(object sender, EventArgs e)
        {
            if (ShouldClose())
            {
                Hide();
            }
        }

        public void ShowPopup(DocTagViewModel docTagViewModel, Point point)
        {
            // Leaving rephrase mode drops the rephrase target first, without disposing its
            // options.
            if (_rephraseTarget != null)
            {
                ClearData(false);
            }
            _element.EnterCorrectionMode();

            // Unbinding the previous tag also clears its IsHovered flag and stops its change
            // notifications from hiding this popup.
            Unbind(_docTagViewModel);
            Bind(docTagViewModel);
            _element.DataContext = docTagViewModel;
            _docTagViewModel = docTagViewModel;
            // Timestamps restart so the never-entered rule counts from this showing.
            ResetTimes();
            _lastShownTime = DateTime.UtcNow;
            // Marks the tag open without scrolling the document; the tag later turning closed
            // hides this popup through DocTagViewModel_PropertyChanged.
            docTagViewModel.Open(new DocTagViewModelOpenOptions { BringIntoView = false });

            // IsOpen is left as it was when no placement is found.
            if (SetPosition(docTagViewModel, point))
            {
                IsOpen = true;
            }
        }

        public void ShowPopup(IOfficeRange target, RephraseOptionsBase options)
        {
            // The same target instance is a no-op, so repeated requests don't rebuild the rephrase
            // view.
            if (_rephraseTarget == target)
            {
                return;
            }

            // Clearing first unbinds any correction tag and disposes the previous rephrase target;
            // the previous options are not disposed here because closing is false.
            ClearData(false);
            _element.EnterRephraseMode(target, options);
            _rephraseTarget = target;
            _rephraseOptions = options;

            if (SetPosition(_rephraseTarget, options))
            {
                IsOpen = true;
            }
        }

        /// <summary>
        /// Hide the popup, except for some special cases.
        /// </summary>
        public void HidePopup()
        {
            // Consistency tags whose group asks to stay open ignore this request, though Hide and
            // the auto-close timer still close them.
            if(_docTagViewModel is ConsistencyTagViewModel consistencyTagVM && consistencyTagVM.Group?.PopupShouldStayOpen == true)
            {
                return;
            }

            Hide();
        }


        public void Hide()
        {
            if (IsOpen)
            {
                IsOpen = false;
            }
        }

        public void Dispose()
        {
            // Dispose leaves the popup in the static map; only OnOfficeWindowDisposed removes it.
            Hide();
            _documentWindow.Deactivated -= OnDocumentWindowDeactivated;
            _tmr?.Dispose();
            _tmr = null;
        }

        private void Bind(DocTagViewModel docTagViewModel)
        {
            if (docTagViewModel != null)
            {
                docTagViewModel.PropertyChanged += DocTagViewModel_PropertyChanged;
            }
        }

        private void Unbind(DocTagViewModel docTagViewModel)
        {
            if (docTagViewModel != null)
            {
                docTagViewModel.IsHovered = false;
                docTagViewModel.PropertyChanged -= DocTagViewModel_PropertyChanged;
            }
        }

        private void DocTagViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change that makes the current tag unusable hides the popup: the tag closing,
            // being ignored, being filtered out or losing its range. Dispatcher.Invoke runs Hide
            // synchronously on the popup's thread, whatever thread raised the notification.
            if (e.PropertyName == nameof(DocTagViewModel.IsOpen) && _docTagViewModel != null && !_docTagViewModel.IsOpen)
            {
                Dispatcher?.Invoke((() =>
                {
                    Hide();
                }));
            }

            if (e.PropertyName == nameof(DocTagViewModel.IsIgnored) && _docTagViewModel != null && _docTagViewModel.IsIgnored)
            {
                Dispatcher?.Invoke((() =>
                {
                    Hide();
                }));
            }

            if (e.PropertyName == nameof(DocTagViewModel.IsFilteredOut) && _docTagViewModel != null && _docTagViewModel.IsFilteredOut)
            {
                Dispatcher?.Invoke((() =>
                {
                    Hide();
                }));
            }

            if (e.PropertyName == nameof(DocTagViewModel.Range) && _docTagViewModel != null && _docTagViewModel.Range == null)
            {
                Dispatcher?.Invoke((() =>
                {
                    Hide();
                }));
            }
        }

        private bool SetPosition(DocTagViewModel docTagViewModel, Point point)
        {
            // Picks the highlight rectangle closest to the given point, so a tag spanning several
            // lines opens beside the part nearest that point; with no positions this gives null
            // and nothing is placed.
            var highLightPosition = (docTagViewModel.Range.Positions?.OrderBy(x => GetDistance(x.Position, point)))?.FirstOrDefault();

            if (highLightPosition != null)
            {
                // PlacementRectangle is measured relative to PlacementTarget, so the overlay's
                // highlight window serves as the target; without an overlay nothing is placed.
                var window = HighlightOverlayBase.FromDocumentWindow(_documentWindow)?.HighlightWindow;
                if (window != null)
                {
                    PlacementTarget = window;
                    PlacementRectangle = highLightPosition.Position;

                    return true;
                }
            }

            return false;
        }

        private bool SetPosition(IOfficeRange rephraseTarget, RephraseOptionsBase options)
        {
            var positions = rephraseTarget.Positions;
            if (positions != null && positions.Length > 0)
            {
                var window = HighlightOverlayBase.FromDocumentWindow(_documentWindow)?.HighlightWindow;
                if (window != null)
                {
                    // Rect is a value type, so Union grows this local copy to cover every line of
                    // the target. Example: (0,0,100,20) and (0,20,60,20) give (0,0,100,40).
                    var rect = positions[0].Position;
                    for (int i = 1; i < positions.Length; i++)
                    {
                        rect.Union(positions[i].Position);
                    }

                    PlacementTarget = window;
                    PlacementRectangle = rect;

                    return true;
                }
            }

            return false;
        }

        private double GetDistance(Rect rect, Point point)
        {
            // Each axis distance is zero when the point lies within the rectangle's span on that
            // axis. Example: left 10, right 20, top 0, bottom 10 and point (25,14) give 5 and 4,
            // so the distance is about 6.4.
            double xDistance = Math.Max(Math.Max(rect.Left - point.X, 0), point.X - rect.Right);
            double yDistance = Math.Max(Math.Max(rect.Top - point.Y, 0), point.Y - rect.Bottom);
            return Math.Sqrt(Math.Pow(xDistance, 2) + Math.Pow(yDistance, 2));
        }

        private CustomPopupPlacement[] PositionPopup(Size popupSize, Size targetSize, System.Windows.Point offset)
        {
            // WPF tries the returned placements in order and falls back to the next when one would
            // go off screen. Multi-line rephrase targets go above or below the union rectangle,
            // and single-line ones go above or to the right.
            var rephraseTarget = _rephraseTarget?.Positions;
            if (rephraseTarget != null)
            {
                if (rephraseTarget.Length > 1)
                {
                    return (new[] {
                        PopupPlacementHelper.CalculatePopupPlacement(PopupPlacementMode.CenterTop, popupSize, targetSize, new System.Windows.Point(-10,0)),
                        PopupPlacementHelper.CalculatePopupPlacement(PopupPlacementMode.CenterBottom, popupSize, targetSize, new System.Windows.Point(10,0))
                    });
                }
                else
                {
                    return (new[] {
                        PopupPlacementHelper.CalculatePopupPlacement(PopupPlacementMode.CenterTop, popupSize, targetSize, new System.Windows.Point(-10,0)),
                        PopupPlacementHelper.CalculatePopupPlacement(PopupPlacementMode.CenterRight, popupSize, targetSize, new System.Windows.Point(-10,0))
                    });
                }
            }
            else
            {
                //if there is not enough space above the position then show it below
                double screenHeight;
                try
                {
                    screenHeight = Screen.FromHandle(_documentWindow.GetHwnd()).Bounds.Height;

                    var hlWindow = this.PlacementTarget;
                    var placementRectangle = this.PlacementRectangle;

                    // Converts the target rectangle to screen coordinates so it can be compared
                    // with the screen height.
                    var rectOnScreen = new Rect(hlWindow.PointToScreen(placementRectangle.TopLeft), hlWindow.PointToScreen(placementRectangle.BottomRight));

                    // Example: a popup 200 high, target top 150 and bottom 900 on a screen 1000
                    // high gives 150 < 200 and 100 < 200, so neither side fits and the popup goes
                    // to the right, aligned to the top.
                    if (rectOnScreen.Top < popupSize.Height && screenHeight - rectOnScreen.Bottom < popupSize.Height)
                    {
                        return (new[] {
                        PopupPlacementHelper.CalculatePopupPlacement(PopupPlacementMode.RightTop, popupSize, targetSize),
                        PopupPlacementHelper.CalculatePopupPlacement(PopupPlacementMode.Top, popupSize, targetSize),
                        });
                    }
                }
                catch(Exception ex)
                {
                    // A failure here is logged and falls through to the default placements below
                    // the target.
                    GlobalExceptionHandler.LogError(ex);
                }
              

                return (new[] {
                    PopupPlacementHelper.CalculatePopupPlacement(PopupPlacementMode.RightBottom, popupSize, targetSize),
                    PopupPlacementHelper.CalculatePopupPlacement(PopupPlacementMode.Bottom, popupSize, targetSize),
                });
            }
        }

        private void OnIsOpenChanged(DependencyPropertyChangedEventArgs e)
        {
            bool visible = (bool)e.NewValue;
            if (visible)
            {
                Id = Guid.NewGuid();
            }
            else
            {
                Id = Guid.Empty;
                // Clearing placement on close means the next ShowPopup must set the target again
                // and starts with no leftover offsets.
                ClearValue(PlacementTargetProperty);
                ClearValue(PlacementRectangleProperty);
                ClearValue(HorizontalOffsetProperty);
                ClearValue(VerticalOffsetProperty);
                // Closing also disposes rephrase options, unlike the mode switches made by
                // ShowPopup.
                ClearData(true);
            }


            if (_tmr != null)
            {
                // The timer runs only while the popup is open, so polling stops while it is
                // hidden.
                _tmr.IsEnabled = visible;
            }

            IsOpenChanged?.Invoke(this, e);
        }

        private void ClearData(bool closing)
        {
            if (_docTagViewModel != null)
            {
                Unbind(_docTagViewModel);
                _docTagViewModel = null;
            }
            // Fields are nulled before disposal, so IsInRephraseMode already reads false while the
            // old target is disposed on its own TaskRunner.
            var rephraseTarget = _rephraseTarget;
            var rephraseOptions = _rephraseOptions;

            _rephraseTarget = null;
            _rephraseOptions = null;
            if (rephraseTarget != null)
            {
                rephraseTarget.TaskRunner.BeginInvoke(rephraseTarget.Dispose);
            }
            _element.ClearData();
            if (closing)
            {
                rephraseOptions?.Dispose();
            }
        }

        private void OnDocumentWindowDeactivated(object sender, EventArgs e)
        {
            // Switching away from the document window closes the popup, marshalled to the popup's
            // dispatcher.
            Dispatcher.BeginInvokeIfRequired(Hide);
        }
    }
}

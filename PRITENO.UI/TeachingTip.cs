/*
 * Shows a content control as a callout inside a popup it creates itself and keeps as that popup's
 * child, placed beside Target. IsOpen drives everything. Setting it true checks that the target is
 * on screen, recomputes placement and visibility, then opens the popup. Setting it false closes
 * the popup and raises IsOpenChanged, then Closed, with the reason held in _closeReason. The
 * popup's own Closed event writes false back into IsOpen, and the close button sets the reason
 * before clearing IsOpen, so every way of closing passes through the same change handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PRITENO.UI;

public enum TeachingTipPlacementMode
{
    Auto,
    Top,
    Bottom,
    Left,
    Right,
}

public enum TeachingTipCloseReason
{
    CloseButton,
    LightDismiss,
    Programmatic,
}

public class TeachingTipClosedEventArgs : EventArgs
{
    public TeachingTipClosedEventArgs(TeachingTipCloseReason reason)
    {
        Reason = reason;
    }

    public TeachingTipCloseReason Reason { get; }
}

/// <summary>
/// A callout shown in its own popup next to <see cref="Target"/>. Opening fails, and IsOpen falls
/// back to false, when the target is not shown on screen.
/// </summary>
public class TeachingTip : ContentControl
{
    /// <summary>
    /// Bound two-way by default, so a binding source also sees the false values that the control
    /// writes back itself.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
        nameof(IsOpen), typeof(bool), typeof(TeachingTip),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TeachingTip)d).OnIsOpenChanged(e)));

    public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(
        nameof(IsHidden), typeof(bool), typeof(TeachingTip),
        new PropertyMetadata(false, (d, e) => ((TeachingTip)d).UpdateVisibility()));

    public static readonly DependencyProperty TargetProperty = DependencyProperty.Register(
        nameof(Target), typeof(FrameworkElement), typeof(TeachingTip),
        new PropertyMetadata(null, (d, e) => ((TeachingTip)d).UpdatePlacement()));

    public static readonly DependencyProperty PreferredPlacementProperty = DependencyProperty.Register(
        nameof(PreferredPlacement), typeof(TeachingTipPlacementMode), typeof(TeachingTip),
        new PropertyMetadata(TeachingTipPlacementMode.Auto, (d, e) => ((TeachingTip)d).UpdatePlacement()));

    public static readonly DependencyProperty PlacementMarginProperty = DependencyProperty.Register(
        nameof(PlacementMargin), typeof(Thickness), typeof(TeachingTip),
        new PropertyMetadata(default(Thickness), (d, e) => ((TeachingTip)d).UpdatePlacement()));

    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
        nameof(CornerRadius), typeof(CornerRadius), typeof(TeachingTip), new PropertyMetadata(default(CornerRadius)));

    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(TeachingTip), new PropertyMetadata(null));

    /// <summary>
    /// Created once in the constructor; it holds this control as its Child for the whole lifetime
    /// of the tip.
    /// </summary>
    private readonly Popup _popup;
    private ButtonBase _closeButton;
    /// <summary>
    /// Reason reported by the next Closed event; anything that closes the tip without setting it
    /// first is reported as Programmatic.
    /// </summary>
    private TeachingTipCloseReason _closeReason = TeachingTipCloseReason.Programmatic;
    /// <summary>
    /// True only between a successful open and the next close, so a refused open (target off
    /// screen) raises neither IsOpenChanged nor Closed.
    /// </summary>
    private bool _isShown;

    static TeachingTip()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TeachingTip), new FrameworkPropertyMetadata(typeof(TeachingTip)));
    }

    public TeachingTip()
    {
        // No transparency: a hosted child window (e.g. a web view) does not draw in a layered window.
        _popup = new Popup { StaysOpen = true, AllowsTransparency = false, Child = this };
        _popup.Opened += (s, e) => Opened?.Invoke(this, EventArgs.Empty);
        // SetCurrentValue changes the value without replacing a binding on IsOpen; if IsOpen is
        // already false, no change callback runs.
        _popup.Closed += (s, e) => SetCurrentValue(IsOpenProperty, false);
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public bool IsHidden
    {
        get => (bool)GetValue(IsHiddenProperty);
        set => SetValue(IsHiddenProperty, value);
    }

    public FrameworkElement Target
    {
        get => (FrameworkElement)GetValue(TargetProperty);
        set => SetValue(TargetProperty, value);
    }

    public TeachingTipPlacementMode PreferredPlacement
    {
        get => (TeachingTipPlacementMode)GetValue(PreferredPlacementProperty);
        set => SetValue(PreferredPlacementProperty, value);
    }

    public Thickness PlacementMargin
    {
        get => (Thickness)GetValue(PlacementMarginProperty);
        set => SetValue(PlacementMarginProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public event DependencyPropertyChangedEventHandler IsOpenChanged;

    public event EventHandler Opened;

    public event EventHandler<TeachingTipClosedEventArgs> Closed;

    public override void OnApplyTemplate()
    {
        // Unhooks the button of a previous template first, so a re-applied template does not leave
        // a handler on a discarded button.
        if (_closeButton != null)
            _closeButton.Click -= OnCloseButtonClick;

        base.OnApplyTemplate();

        // The close button part is optional; a template without one just has no button wired.
        _closeButton = GetTemplateChild("CloseButton") as ButtonBase;
        if (_closeButton != null)
            _closeButton.Click += OnCloseButtonClick;
    }

    private void OnCloseButtonClick(object sender, RoutedEventArgs e)
    {
        // Set before IsOpen, because the change callback runs synchronously inside the setter and
        // reads the reason there.
        _closeReason = TeachingTipCloseReason.CloseButton;
        IsOpen = false;
    }

    private void OnIsOpenChanged(DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
        {
            var target = Target;
            // A null Target is allowed and falls through to the Center placement in
            // UpdatePlacement; only a target with no presentation source refuses the open.
            if (target != null && PresentationSource.FromVisual(target) == null)
            {
                // The target is not on screen, so there is nothing to point at.
                SetCurrentValue(IsOpenProperty, false);
                // Writing false re-enters OnIsOpenChanged, which does nothing because _isShown is
                // still false, so the refused open raises no event.
                return;
            }

            // Reset on each open so a reason left from an earlier close cannot leak into this one.
            _closeReason = TeachingTipCloseReason.Programmatic;
            // Placement is recomputed before the popup opens, so changes made while closed to
            // Target, margin or mode take effect.
            UpdatePlacement();
            UpdateVisibility();
            _popup.IsOpen = true;
            _isShown = true;
            IsOpenChanged?.Invoke(this, e);
        }
        else if (_isShown)
        {
            // Cleared before closing the popup, so the popup's Closed callback, which writes false
            // into IsOpen, finds nothing left to close.
            _isShown = false;
            _popup.IsOpen = false;
            IsOpenChanged?.Invoke(this, e);
            var reason = _closeReason;
            // Read, then reset, so the following close defaults to Programmatic again.
            _closeReason = TeachingTipCloseReason.Programmatic;
            Closed?.Invoke(this, new TeachingTipClosedEventArgs(reason));
        }
    }

    private void UpdateVisibility()
    {
        // Hidden rather than Collapsed, so the tip keeps its layout size inside the popup while
        // invisible.
        Visibility = IsHidden ? Visibility.Hidden : Visibility.Visible;
    }

    private void UpdatePlacement()
    {
        var margin = PlacementMargin;
        _popup.PlacementTarget = Target;
        // Both offsets are zeroed first so an offset from the previous mode does not carry over;
        // each case then sets only the axis it uses.
        _popup.HorizontalOffset = 0;
        _popup.VerticalOffset = 0;
        switch (PreferredPlacement)
        {
            case TeachingTipPlacementMode.Top:
                _popup.Placement = PlacementMode.Top;
                // The margin moves the popup away from the target: with PlacementMargin.Bottom of
                // 8, VerticalOffset is -8 and the tip sits 8 pixels above the target.
                _popup.VerticalOffset = -margin.Bottom;
                break;
            case TeachingTipPlacementMode.Left:
                _popup.Placement = PlacementMode.Left;
                _popup.HorizontalOffset = -margin.Right;
                break;
            case TeachingTipPlacementMode.Right:
                _popup.Placement = PlacementMode.Right;
                _popup.HorizontalOffset = margin.Left;
                break;
            default:
                // Auto and Bottom both land here; with no Target the popup is centered, and the
                // top margin still shifts it down.
                _popup.Placement = Target == null ? PlacementMode.Center : PlacementMode.Bottom;
                _popup.VerticalOffset = margin.Top;
                break;
        }
    }
}

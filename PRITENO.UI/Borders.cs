using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace PRITENO.UI;

public enum Shadow
{
    None,
    Layer3,
    Large,
}

/// <summary>
/// A border that casts a drop shadow. ShadowPadding is the room the shadow needs around the border;
/// with AutoMargin the border keeps that room as its own margin, so a popup that hosts it does not
/// cut the shadow off.
/// </summary>
public class ShadowBorder : Border
{
    public static readonly DependencyProperty ShadowProperty = DependencyProperty.Register(
        nameof(Shadow), typeof(Shadow), typeof(ShadowBorder),
        new PropertyMetadata(Shadow.None, (d, e) => ((ShadowBorder)d).UpdateShadow()));

    public static readonly DependencyProperty AutoMarginProperty = DependencyProperty.Register(
        nameof(AutoMargin), typeof(bool), typeof(ShadowBorder),
        new PropertyMetadata(false, (d, e) => ((ShadowBorder)d).UpdateMargin()));

    private static readonly DependencyPropertyKey ShadowPaddingPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(ShadowPadding), typeof(Thickness), typeof(ShadowBorder),
        new PropertyMetadata(default(Thickness), (d, e) => ((ShadowBorder)d).UpdateMargin()));

    public static readonly DependencyProperty ShadowPaddingProperty = ShadowPaddingPropertyKey.DependencyProperty;

    public Shadow Shadow
    {
        get => (Shadow)GetValue(ShadowProperty);
        set => SetValue(ShadowProperty, value);
    }

    public bool AutoMargin
    {
        get => (bool)GetValue(AutoMarginProperty);
        set => SetValue(AutoMarginProperty, value);
    }

    public Thickness ShadowPadding => (Thickness)GetValue(ShadowPaddingProperty);

    private void UpdateShadow()
    {
        double blur, depth, opacity;
        switch (Shadow)
        {
            case Shadow.Layer3:
                blur = 8; depth = 2; opacity = 0.18;
                break;
            case Shadow.Large:
                blur = 16; depth = 4; opacity = 0.22;
                break;
            default:
                ClearValue(EffectProperty);
                SetValue(ShadowPaddingPropertyKey, default(Thickness));
                return;
        }

        Effect = new DropShadowEffect { BlurRadius = blur, ShadowDepth = depth, Direction = 270, Opacity = opacity, Color = Colors.Black };
        // The shadow is offset downwards by its depth and spreads by its blur radius.
        SetValue(ShadowPaddingPropertyKey, new Thickness(blur, Math.Max(blur - depth, 0), blur, blur + depth));
    }

    private void UpdateMargin()
    {
        if (AutoMargin)
            Margin = ShadowPadding;
        else
            ClearValue(MarginProperty);
    }
}

/// <summary>
/// A border that clips its child to its rounded inner corners.
/// </summary>
public class ClippingBorder : Border
{
    protected override void OnRender(DrawingContext dc)
    {
        OnApplyChildClip();
        base.OnRender(dc);
    }

    protected virtual void OnApplyChildClip()
    {
        var child = Child;
        if (child == null)
            return;

        var border = BorderThickness;
        var radius = Math.Max(0.0, CornerRadius.TopLeft - Math.Max(border.Left, border.Top) * 0.5);
        var size = new Size(Math.Max(0, ActualWidth - border.Left - border.Right - Padding.Left - Padding.Right),
                            Math.Max(0, ActualHeight - border.Top - border.Bottom - Padding.Top - Padding.Bottom));
        var clip = new RectangleGeometry(new Rect(size), radius, radius);
        clip.Freeze();
        child.Clip = clip;
    }
}

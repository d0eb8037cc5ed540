using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRITENO.UI;

public enum IconPlacementMode
{
    Left,
    Right,
    Top,
    Bottom,
}

public enum ButtonSize
{
    Small,
    Medium,
    Large,
}

/// <summary>
/// Base of the library's buttons: the backgrounds shown while the pointer is over the button and
/// while it is pressed.
/// </summary>
public class PwaButtonBase : Button
{
    public static readonly DependencyProperty HoverBackgroundProperty = DependencyProperty.Register(
        nameof(HoverBackground), typeof(Brush), typeof(PwaButtonBase), new PropertyMetadata(null));

    public static readonly DependencyProperty PressedBackgroundProperty = DependencyProperty.Register(
        nameof(PressedBackground), typeof(Brush), typeof(PwaButtonBase), new PropertyMetadata(null));

    public Brush HoverBackground
    {
        get => (Brush)GetValue(HoverBackgroundProperty);
        set => SetValue(HoverBackgroundProperty, value);
    }

    public Brush PressedBackground
    {
        get => (Brush)GetValue(PressedBackgroundProperty);
        set => SetValue(PressedBackgroundProperty, value);
    }
}

public class IconButton : PwaButtonBase
{
    static IconButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(IconButton), new FrameworkPropertyMetadata(typeof(IconButton)));
    }
}

public class IconButton2 : IconButton
{
}

public static class BrushesEx
{
    /// <summary>
    /// Looks transparent but still takes mouse input, unlike a fully transparent brush on a window.
    /// </summary>
    public static SolidColorBrush NearlyTransparent { get; } = CreateFrozen(Color.FromArgb(1, 255, 255, 255));

    private static SolidColorBrush CreateFrozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }
}

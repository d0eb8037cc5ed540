/*
 * A toggle button that carries two icon contents, Icon and CheckedIcon, for its style to choose
 * between; it adds no logic beyond registering them.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace BrideDor.Views.Controls;

public class IconToggleButton : ToggleButton
{
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(name: nameof(Icon), propertyType: typeof(object), ownerType: typeof(IconToggleButton), typeMetadata: null);
    public object Icon
    {
        get => GetValue(dp: IconProperty);
        set => SetValue(dp: IconProperty, value: value);
    }

    public static readonly DependencyProperty CheckedIconProperty = DependencyProperty.Register(name: nameof(CheckedIcon), propertyType: typeof(object), ownerType: typeof(IconToggleButton), typeMetadata: null);
    public object CheckedIcon {
        get => GetValue(dp: CheckedIconProperty);
        set => SetValue(dp: CheckedIconProperty, value: value);
    }

    static IconToggleButton()
    {
        // Makes WPF look up the theme style keyed by IconToggleButton instead of the inherited
        // ToggleButton style.
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(forType: typeof(IconToggleButton), typeMetadata: new FrameworkPropertyMetadata(defaultValue: typeof(IconToggleButton)));
    }
}

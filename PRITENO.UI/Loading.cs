using System.Windows;
using System.Windows.Controls;

namespace PRITENO.UI;

/// <summary>
/// A spinning ring, shown while IsActive is true.
/// </summary>
public class Loading : Control
{
    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
        nameof(IsActive), typeof(bool), typeof(Loading), new PropertyMetadata(false));

    static Loading()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Loading), new FrameworkPropertyMetadata(typeof(Loading)));
    }

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }
}

/// <summary>
/// Placeholder blocks that stand where content will appear once it is loaded.
/// </summary>
public class Skeleton : Control
{
    static Skeleton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Skeleton), new FrameworkPropertyMetadata(typeof(Skeleton)));
    }
}

public class SimpleStackPanel : StackPanel
{
}

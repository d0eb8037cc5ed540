using System.Windows;
using System.Windows.Controls;

namespace PRITENO.UI;

/// <summary>
/// A flyout list of actions opened next to its placement target; with light dismiss a click
/// outside closes it.
/// </summary>
public class ActionList : ContextMenu
{
    public static readonly DependencyProperty IsLightDismissEnabledProperty = DependencyProperty.Register(
        nameof(IsLightDismissEnabled), typeof(bool), typeof(ActionList),
        new PropertyMetadata(true, (d, e) => ((ActionList)d).StaysOpen = !(bool)e.NewValue));

    public bool IsLightDismissEnabled
    {
        get => (bool)GetValue(IsLightDismissEnabledProperty);
        set => SetValue(IsLightDismissEnabledProperty, value);
    }
}

public class ActionListItem : MenuItem
{
}

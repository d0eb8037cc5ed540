using System.Windows;
using System.Windows.Media;

namespace PRITENO.UI;

public static class VisualTree
{
    /// <summary>
    /// The element itself or its nearest visual ancestor of the given type.
    /// </summary>
    public static T FindAscendant<T>(this DependencyObject element) where T : DependencyObject
    {
        for (var current = element; current != null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is T match)
                return match;
        }
        return null;
    }

    /// <summary>
    /// The first descendant of the given type, searched depth first in visual tree order.
    /// </summary>
    public static T FindDescendant<T>(DependencyObject element) where T : DependencyObject
    {
        var count = VisualTreeHelper.GetChildrenCount(element);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(element, i);
            if (child is T match)
                return match;
            var descendant = FindDescendant<T>(child);
            if (descendant != null)
                return descendant;
        }
        return null;
    }
}

/*
 * Lazy depth-first search of the visual tree that returns every descendant of type T in pre-order,
 * not including the starting element itself.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace BrideDor.Views.AAUtils
{
    public static class UIUtils
    {
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);

                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion continues below a match, so nested T elements are returned too. A
                    // null start yields nothing.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}

/*
 * A bare templated control whose whole appearance comes from the style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.Sidebar
{
    public class WaSidebarSubItemHeader : Control
    {
        static WaSidebarSubItemHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WaSidebarSubItemHeader), new FrameworkPropertyMetadata(typeof(WaSidebarSubItemHeader)));
        }
    }
}

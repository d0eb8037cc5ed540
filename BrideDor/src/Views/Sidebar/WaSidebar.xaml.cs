/*
 * Code-behind for the sidebar list. It routes mouse events from each item's template Border to
 * that item's SidebarItemViewModel, toggling expansion on click and tracking hover. It also
 * scrolls back to the top when a new view model arrives. IsBusy and HeaderVisibility are exposed,
 * and HeaderVisibility forwards to the header grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using BrideDor.Services;
using BrideDor.Tracking;
using BrideDor.Utils;
using BrideDor.ViewModels.Sidebar;
using BrideDor.ViewModels.Sidebar.Toolbox;
using PRITENOOfficeMonitor;
using MelmeFen;
using PRITENO.UI.Layout;
using BrideDor.Views.Sidebar.Toolbox;
using BrideDor.Utils.Office;
using BrideDor.ViewModels.Sidebar.Analysis;
using BrideDor.ViewModels.Sidebar.StyleChecker;
using BrideDor.Views.AAUtils;
using TelroRia.SDK.Model;
using PRITENOUtils;
using MelmeFen.Utils;

namespace BrideDor.Views.Sidebar
{
    public partial class WaSidebar
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(WaSidebar), new PropertyMetadata(false));
        public bool IsBusy
        {
            get { return (bool) GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public WaSidebar()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Forwards straight to HeaderGrid, which exists only after InitializeComponent has run in
        /// the constructor.
        /// </summary>
        public Visibility HeaderVisibility
        {
            get => HeaderGrid.Visibility;
            set => HeaderGrid.Visibility = value;
        }
        private void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = ((FrameworkElement)sender).DataContext as SidebarItemViewModel;
            // Items without sub-items ignore the click, so only expandable items toggle.
            if (!item.HasSubItems)
                return;
            item.ToggleIsExpanded();
        }
        private void WaSidebarSubItemButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ((FrameworkElement)sender).DataContext.As<SidebarItemViewModel>().IsHovered = true;
        }
        private void WaSidebarSubItemButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ((FrameworkElement)sender).DataContext.As<SidebarItemViewModel>().IsHovered = false;
        }

        /// <summary>
        /// Fires when the ItemsControl's DataContext changes, so a newly loaded report starts
        /// scrolled to the top. The ?. skips the call when the named ScrollViewer is unset.
        /// </summary>
        private void OnSidebarVMChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer?.ScrollToTop();
        }
    }
}

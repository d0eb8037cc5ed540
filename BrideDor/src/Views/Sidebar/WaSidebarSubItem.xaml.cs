/*
 * The sub-item control copies mouse hover into its SidebarSubItemViewModel and scrolls itself into
 * view when it is expanded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRITENO.UI.Layout;

namespace BrideDor.Views.Sidebar
{
	public class WaSidebarSubItem : Control
	{
		static WaSidebarSubItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WaSidebarSubItem), new FrameworkPropertyMetadata(typeof(WaSidebarSubItem)));
		}
		
		public WaSidebarSubItem()
		{
			// The handlers are attached to the control itself, so sender is always this control
			// and the hover state lands on its own DataContext.
			MouseEnter += WaSidebarSubItemButton_MouseEnter;
			MouseLeave += WaSidebarSubItemButton_MouseLeave;
		}

		
		public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(WaSidebarSubItem), new PropertyMetadata(OnIsExpandedChanged));
		public bool IsExpanded
		{
			get => (bool)GetValue(IsExpandedProperty);
			set => SetValue(IsExpandedProperty, value);
		}
		
		private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((WaSidebarSubItem) d).OnIsExpandedChanged(e);

		/// <summary>
		/// Only expanding calls BringIntoView, which asks the enclosing scroll host to show this
		/// element; collapsing leaves the scroll position alone.
		/// </summary>
		private void OnIsExpandedChanged(DependencyPropertyChangedEventArgs e)
		{
			if ((bool) e.NewValue)
				BringIntoView();
		}

		
		private void WaSidebarSubItemButton_MouseEnter(object sender, MouseEventArgs e)
		{
			((FrameworkElement)sender).DataContext.As<ViewModels.Sidebar.SidebarSubItemViewModel>().IsHovered = true;
		}

		private void WaSidebarSubItemButton_MouseLeave(object sender, MouseEventArgs e)
		{
			((FrameworkElement)sender).DataContext.As<ViewModels.Sidebar.SidebarSubItemViewModel>().IsHovered = false;
		}
	}
}

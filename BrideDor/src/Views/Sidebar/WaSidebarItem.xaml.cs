/*
 * On every mouse move, the sidebar item control recomputes its absolute placement and passes it to
 * its view model's SetHelpLocation. Help shown for the item can then be placed against its current
 * bounds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrideDor.ViewModels.Sidebar;
using BrideDor.Views.AAUtils;

namespace BrideDor.Views.Sidebar
{
	public class WaSidebarItem : Control
	{
		static WaSidebarItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WaSidebarItem), new FrameworkPropertyMetadata(typeof(WaSidebarItem)));
		}
		
		public WaSidebarItem()
		{
			MouseMove += WaSidebarItem_OnMouseMove;
		}

		private void WaSidebarItem_OnMouseMove(object sender, MouseEventArgs mouseEventArgs)
		{
			// Any other DataContext type is ignored.
			if (DataContext is SidebarItemViewModel vm)
			{
				var boundsRect = this.GetAbsolutePlacement(true);
				vm.SetHelpLocation(boundsRect);
			}
		}
	}
}

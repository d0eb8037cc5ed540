/*
 * A lookless toolbox control for sidebar sub-items, styled by the default style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;
using PRITENO.UI;
using BrideDor.ViewModels.Sidebar.Analysis;
using BrideDor.ViewModels.Sidebar.Toolbox;
using BrideDor.Views.AAUtils;

namespace BrideDor.Views.Sidebar.Toolbox
{
	public class WaSidebarSubItemToolbox : Control
	{
		static WaSidebarSubItemToolbox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WaSidebarSubItemToolbox), new FrameworkPropertyMetadata(typeof(WaSidebarSubItemToolbox)));
		}
		
		/// <summary>
		/// Defaults to true, so the accept button shows unless a caller or binding sets it false.
		/// </summary>
		public static readonly DependencyProperty IsAcceptButtonVisibleProperty =
			DependencyProperty.Register("IsAcceptButtonVisible", typeof(bool), typeof(WaSidebarSubItemToolbox), new PropertyMetadata(true));
		
		public bool IsAcceptButtonVisible
		{
			get => (bool) GetValue(IsAcceptButtonVisibleProperty);
			set => SetValue(IsAcceptButtonVisibleProperty, value);
		}
	}
}

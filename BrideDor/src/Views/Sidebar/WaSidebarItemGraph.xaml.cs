/*
 * Two lookless controls for the sidebar's graph item. Each takes its template from the default
 * style keyed by its own type; neither has any behaviour in code.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.Sidebar
{
	public class WaSidebarItemGraph : Control
	{
		static WaSidebarItemGraph()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WaSidebarItemGraph), new FrameworkPropertyMetadata(typeof(WaSidebarItemGraph)));
		}
	}
	
	/// <summary>
	/// One slot of the graph. LabelColumnWidth defaults to 0 and is a value the template can use
	/// for the width of the label column.
	/// </summary>
	public class WaSidebarItemGraphSlot : Control
	{
		public static readonly DependencyProperty LabelColumnWidthProperty =
			DependencyProperty.Register("LabelColumnWidth", typeof(double), typeof(WaSidebarItemGraphSlot), new PropertyMetadata(default(double)));
		
		static WaSidebarItemGraphSlot()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WaSidebarItemGraphSlot), new FrameworkPropertyMetadata(typeof(WaSidebarItemGraphSlot)));
		}

		public double LabelColumnWidth
		{
			get => (double) GetValue(LabelColumnWidthProperty);
			set => SetValue(LabelColumnWidthProperty, value);
		}
	}
}

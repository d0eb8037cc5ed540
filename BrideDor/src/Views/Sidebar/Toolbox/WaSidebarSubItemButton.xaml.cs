/*
 * A lookless button for sidebar sub-items holds a command and a Symbol as dependency properties
 * for its default template to bind. The template comes from the style keyed by its type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using PRITENO.UI;

namespace BrideDor.Views.Sidebar.Toolbox
{
	public class WaSidebarSubItemButton : Control
	{
		static WaSidebarSubItemButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WaSidebarSubItemButton), new FrameworkPropertyMetadata(typeof(WaSidebarSubItemButton)));
		}

		/// <summary>
		/// Registered without metadata, so it stays null until it is set or bound.
		/// </summary>
		public static readonly DependencyProperty ClickCommandProperty =
			DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(WaSidebarSubItemButton));

		public ICommand ClickCommand
		{
			get => (ICommand) GetValue(ClickCommandProperty);
			set => SetValue(ClickCommandProperty, value);
		}

		/// <summary>
		/// With null metadata, Symbol starts at its type's default value until set.
		/// </summary>
		public static readonly DependencyProperty SymbolProperty =
			DependencyProperty.Register("Symbol", typeof(Symbol), typeof(WaSidebarSubItemButton), null);
		public Symbol Symbol
		{
			get => (Symbol)GetValue(SymbolProperty);
			set => SetValue(SymbolProperty, value);
		}
	}
}

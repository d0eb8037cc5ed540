/*
 * A task pane combo box that ignores wheel scrolling while focused and closed, and falls back to a
 * default style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrideDor.Views.Controls
{
	/// <summary>
	/// A styled combo-box that will apply the default PWA style.
	/// </summary>
	public class TaskPaneComboBox : ComboBox
	{
		static TaskPaneComboBox()
		{
			Utils.MenuDropAlignmentFixer.EnsureStandardPopupAlignment();
		}

		/// <summary>
		/// Left empty, so the base reaction to focus moving in or out is skipped.
		/// </summary>
		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
		{
		}

		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
		{
			// Marks the wheel event as handled when focused and closed; an open drop-down is left
			// alone.
			if (IsKeyboardFocusWithin && !IsDropDownOpen)
			{
				e.Handled = true;
			}
			base.OnPreviewMouseWheel(e);
		}

		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);
			// Applies the style keyed by DefaultStyleKey only when no style was given.
			if (Style == null && ReadLocalValue(StyleProperty) == DependencyProperty.UnsetValue)
			{
				this.SetResourceReference(StyleProperty, this.DefaultStyleKey);
			}
		}
	}
}

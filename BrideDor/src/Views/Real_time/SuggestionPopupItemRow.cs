/*
 * A templated popup row that shows only a text label, with its look coming from the theme style
 * keyed to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.Real_time
{
    public class SuggestionPopupItemRow: Control
    {
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(
                nameof(Label),
                typeof(string),
                typeof(SuggestionPopupItemRow),
                new PropertyMetadata(""));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        static SuggestionPopupItemRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SuggestionPopupItemRow), new FrameworkPropertyMetadata(typeof(SuggestionPopupItemRow)));
        }
    }
}

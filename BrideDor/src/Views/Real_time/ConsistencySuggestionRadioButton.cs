/*
 * A radio button with an extra SecondaryText string property. The static constructor overrides
 * DefaultStyleKey so WPF looks for a default style keyed by this type instead of the plain
 * RadioButton style.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.Real_time
{
    public class ConsistencySuggestionRadioButton: RadioButton
    {
        static ConsistencySuggestionRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConsistencySuggestionRadioButton),
                new FrameworkPropertyMetadata(typeof(ConsistencySuggestionRadioButton)));
        }

        /// <summary>
        /// Defaults to an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty SecondaryTextProperty =
          DependencyProperty.Register("SecondaryText", typeof(string), typeof(ConsistencySuggestionRadioButton),
            new PropertyMetadata(string.Empty));

        public string SecondaryText
        {
            get { return (string)GetValue(SecondaryTextProperty); }
            set { SetValue(SecondaryTextProperty, value); }
        }
    }
}

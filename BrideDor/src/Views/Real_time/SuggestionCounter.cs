/*
 * Holds a suggestion count and derives a read-only display mode from it, so templates can switch
 * looks by binding to DisplayMode. Each change to Count runs OnCountChanged, which recomputes the
 * mode and writes it through the private key, so outside code can read and bind the mode but
 * cannot set it.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.Real_time
{
    public class SuggestionCounter : Control
    {
        /// <summary>
        /// Count defaults to 0, and the change callback never runs for a default value, so
        /// DisplayMode keeps its own default until Count is first set.
        /// </summary>
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register(
            nameof(Count),
            typeof(int),
            typeof(SuggestionCounter),
            new PropertyMetadata(OnCountChanged));

        /// <summary>
        /// DependencyProperty KEY (the KEY, not the identifier for the property). This is used
        /// to programatically update the read-only property while still allowing binding to it.
        /// </summary>
        private static readonly DependencyPropertyKey DisplayModePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(DisplayMode), typeof(SuggestionCounterDisplayMode), typeof(SuggestionCounter), null);

        public static readonly DependencyProperty DisplayModeProperty = DisplayModePropertyKey.DependencyProperty;   

        public int Count
        {
            get { return (int)GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        static SuggestionCounter()
        {
            // Makes the default style be looked up under this type, so the theme template for this
            // control applies instead of the base Control's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SuggestionCounter), new FrameworkPropertyMetadata(typeof(SuggestionCounter)));
        }

        private static void OnCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SuggestionCounter)d).UpdateDisplayMode();
        }

        /// <summary>
        /// Display mode is updated automatically when the Count property changes. Use 
        /// this property to bind UI elements to changes.
        /// </summary>
        public SuggestionCounterDisplayMode DisplayMode
        {
            get { return (SuggestionCounterDisplayMode)GetValue(DisplayModeProperty); }
            private set { SetValue(DisplayModePropertyKey, value); }
        }

        private void UpdateDisplayMode()
        {
            // The threshold is inclusive at 100: a count of 99 gives Normal, while 100 or 250
            // gives Max.
            DisplayMode = Count < 100 ? SuggestionCounterDisplayMode.Normal : SuggestionCounterDisplayMode.Max;
        }
    }
}

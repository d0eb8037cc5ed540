/*
 * Extends TextBox with a corner radius, a header with an optional template, and placeholder text,
 * and points the default style lookup at this type. Two read-only visibility properties are
 * recomputed whenever their inputs change, so a template can bind to them instead of repeating the
 * logic. Header visibility follows Header and HeaderTemplate, and placeholder visibility follows
 * Text and PlaceholderText.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.Controls
{
    public class PritenoTextBox : TextBox
    {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(PritenoTextBox));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(PritenoTextBox), new PropertyMetadata(OnHeaderChanged));

        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register(nameof(HeaderTemplate), typeof(DataTemplate), typeof(PritenoTextBox), new PropertyMetadata(OnHeaderTemplateChanged));

        /// <summary>
        /// It is registered with a private key so only this class can set it. The default Collapsed
        /// value holds until a header or template change recomputes it.
        /// </summary>
        private static readonly DependencyPropertyKey ComputedHeaderVisibilityPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ComputedHeaderVisibility), typeof(Visibility), typeof(PritenoTextBox), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty ComputedHeaderVisibilityProperty = ComputedHeaderVisibilityPropertyKey.DependencyProperty;

        /// <summary>
        /// The default is an empty string, so no placeholder shows until one is set.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register(nameof(PlaceholderText), typeof(string), typeof(PritenoTextBox), new PropertyMetadata(string.Empty, OnPlaceholderTextChanged));

        private static readonly DependencyPropertyKey ComputedPlaceholderTextVisibilityPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ComputedPlaceholderTextVisibility), typeof(Visibility), typeof(PritenoTextBox), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty ComputedPlaceholderTextVisibilityProperty = ComputedPlaceholderTextVisibilityPropertyKey.DependencyProperty;

        /// <summary>
        /// Makes WPF look up the theme style keyed by this type rather than the TextBox style.
        /// </summary>
        static PritenoTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PritenoTextBox), new FrameworkPropertyMetadata(typeof(PritenoTextBox)));
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PritenoTextBox)d;
            control.UpdateComputedHeaderVisibility();
        }

        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        private static void OnHeaderTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PritenoTextBox)d;
            control.UpdateComputedHeaderVisibility();
        }

        public Visibility ComputedHeaderVisibility
        {
            get => (Visibility)GetValue(ComputedHeaderVisibilityProperty);
            private set => SetValue(ComputedHeaderVisibilityPropertyKey, value);
        }

        private void UpdateComputedHeaderVisibility()
        {
            bool show;
            // A template alone is enough to show the header, even when Header is null.
            if (HeaderTemplate != null)
            {
                show = true;
            }
            else
            {
                var header = Header;
                // Strings count only when non-empty, while any other object, such as the number 0,
                // shows the header.
                show = header is string s ? !string.IsNullOrEmpty(s) : header != null;
            }

            ComputedHeaderVisibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        private static void OnPlaceholderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PritenoTextBox)d;
            control.UpdateComputedPlaceholderTextVisibility();
        }

        public Visibility ComputedPlaceholderTextVisibility
        {
            get => (Visibility)GetValue(ComputedPlaceholderTextVisibilityProperty);
            private set => SetValue(ComputedPlaceholderTextVisibilityPropertyKey, value);
        }

        /// <summary>
        /// The placeholder shows only while the box is empty and a placeholder exists. For example,
        /// typing "a" into a box with placeholder "Search" hides it, and clearing the text shows it
        /// again.
        /// </summary>
        private void UpdateComputedPlaceholderTextVisibility()
        {
            var show = string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(PlaceholderText);

            ComputedPlaceholderTextVisibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Overridden OnPropertyChanged Methods

        /// <summary>
        /// Text has no change callback of its own here, so this override keeps the placeholder
        /// visibility in step with edits. Base runs first, so the TextChanged event is raised
        /// before the recompute.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateComputedPlaceholderTextVisibility();
        }

        #endregion //Overridden OnPropertyChanged Methods
    }
}

/*
 * Templated control that shows an error with a title and an OK button, raising OkButtonClick when
 * the template's OkButton part is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BrideDor.Resources;
using System;

namespace BrideDor.Views
{
    public class ErrorScreen : ContentControl
    {
        /// <summary>
        /// The title defaults to the rephrasing error title from the app's string resources.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title",
                typeof(string), typeof(ErrorScreen), new PropertyMetadata(AppStrings.RephrasingErrorTitle));

        static ErrorScreen()
        {
            // Makes the control use the default style keyed by its own type, which supplies its
            // template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ErrorScreen),
                new FrameworkPropertyMetadata(typeof(ErrorScreen)));
        }

        public event EventHandler OkButtonClick;

        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value);}
        }

        private ButtonBase OkButton { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The part must be named OkButton and derive from ButtonBase; without it the control
            // still shows, but OkButtonClick never fires.
            OkButton = GetTemplateChild("OkButton") as ButtonBase;

            if (OkButton != null)
                OkButton.Click += OkButton_Click;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            OkButtonClick?.Invoke(this, EventArgs.Empty);
        }
    }
}

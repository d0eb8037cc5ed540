/*
 * A WPF header control for a side panel that holds a title, any content placed on its right side,
 * show flags for a back and a close button, and a command for each. All of these are dependency
 * properties, so a style or template can bind to them. When the template is applied, the control
 * finds the parts named "BackButton" and "CloseButton". It re-raises their Click events as
 * BackButtonClick and CloseButtonClick, with this control as the sender. If the template lacks
 * either part, the matching event is never raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BrideDor.Views
{
    public class SidePanelHeader : Control
    {
        static SidePanelHeader()
        {
            // The control's look comes from a style keyed by this type rather than from the base
            // Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SidePanelHeader), new FrameworkPropertyMetadata(typeof(SidePanelHeader)));
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(SidePanelHeader), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty RightContentProperty = DependencyProperty.Register(
            "RightContent", typeof(object), typeof(SidePanelHeader), new PropertyMetadata(default(object)));

        /// <summary>
        /// Both show flags default to true, so the buttons count as shown unless a consumer sets
        /// them to false; what the flag changes is decided by the template.
        /// </summary>
        public static readonly DependencyProperty ShowBackButtonProperty = DependencyProperty.Register(
            "ShowBackButton", typeof(bool), typeof(SidePanelHeader), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
            "ShowCloseButton", typeof(bool), typeof(SidePanelHeader), new PropertyMetadata(true));

        /// <summary>
        /// The commands are only stored here and nothing in this class runs them, so any link to
        /// the buttons has to come from the template.
        /// </summary>
        public static readonly DependencyProperty BackButtonCommandProperty = DependencyProperty.Register(
            "BackButtonCommand", typeof(ICommand), typeof(SidePanelHeader), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty CloseButtonCommandProperty = DependencyProperty.Register(
            "CloseButtonCommand", typeof(ICommand), typeof(SidePanelHeader), new PropertyMetadata(default(ICommand)));
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public object RightContent
        {
            get => GetValue(RightContentProperty);
            set => SetValue(RightContentProperty, value);
        }

        public bool ShowBackButton
        {
            get => (bool) GetValue(ShowBackButtonProperty);
            set => SetValue(ShowBackButtonProperty, value);
        }

        public bool ShowCloseButton
        {
            get => (bool)GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }

        public ICommand BackButtonCommand
        {
            get => (ICommand) GetValue(BackButtonCommandProperty);
            set => SetValue(BackButtonCommandProperty, value);
        }

        public ICommand CloseButtonCommand
        {
            get => (ICommand)GetValue(CloseButtonCommandProperty);
            set => SetValue(CloseButtonCommandProperty, value);
        }

        /// <summary>
        /// These are set in OnApplyTemplate and stay null when the template has no part of that
        /// name or the part is not a ButtonBase.
        /// </summary>
        private ButtonBase BackButton { get; set; }
        private ButtonBase CloseButton { get; set; }

        public event EventHandler BackButtonClick;
        public event EventHandler CloseButtonClick;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The "as" cast gives null for a missing part or one of another type, so the null
            // check skips it instead of throwing.
            BackButton = GetTemplateChild("BackButton") as ButtonBase;
            if (BackButton != null)
            {
                BackButton.Click += BackButton_Click;
            }
            CloseButton = GetTemplateChild("CloseButton") as ButtonBase;
            if (CloseButton != null)
            {
                CloseButton.Click += CloseButton_Click;
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // A click is dropped when no handler is subscribed.
            BackButtonClick?.Invoke(this, EventArgs.Empty);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseButtonClick?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * A toolbar control with a rephrase button, a sparks button that opens a list of actions, and an
 * error screen. Clicks on the rephrase button or on a list item ask the owning popup for a
 * rephrase, and the error screen's OK button closes that popup. A hover timer sets StaysOpen once
 * the mouse has rested on the toolbar for the system hover time. Hiding the toolbar resets the
 * expanded state, the error and StaysOpen. IsExpanded and HasError getters read private fields
 * that their change callbacks keep in step. Only the constructor that takes the popup creates the
 * timer and the visibility handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using PRITENO.UI;
using BrideDor.Spark;
using BrideDor.SmartTemplate;
using BrideDor.Views;
using PRITENOOfficeMonitor;
using MelmeFen.SmartTemplate;

namespace BrideDor.Rephrase
{
    public class RephraseToolbar : Control
    {
        /// <summary>
        /// Receives the rephrase requests and is closed from the error screen.
        /// </summary>
        private readonly RephraseToolbarPopup _popup;
        /// <summary>
        /// Counts the system hover time while the mouse stays on the toolbar, then stops itself in
        /// its tick handler.
        /// </summary>
        private readonly DispatcherTimer _hoverTimer;
        
        public RephraseToolbar()
        {
        }

        public RephraseToolbar(RephraseToolbarPopup popup)
        {
            _popup = popup ?? throw new ArgumentNullException(nameof(popup));
            _hoverTimer = new DispatcherTimer
            {
                Interval = SystemParameters.MouseHoverTime
            };
            _hoverTimer.Tick += OnHoverTimerTick;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        public static readonly DependencyProperty IsRephraseEnabledProperty = DependencyProperty.Register(
            nameof(IsRephraseEnabled),
            typeof(bool),
            typeof(RephraseToolbar),
            new PropertyMetadata(true));

        public static readonly DependencyProperty IsSparksEnabledProperty = DependencyProperty.Register(
            nameof(IsSparksEnabled),
            typeof(bool),
            typeof(RephraseToolbar),
            new PropertyMetadata(true));

        /// <summary>
        /// No default is given, so IsExpanded starts false. The change callback copies each new
        /// value into _isExpanded.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            nameof(IsExpanded),
            typeof(bool),
            typeof(RephraseToolbar),
            new PropertyMetadata(OnIsExpandedChanged));

        /// <summary>
        /// Backing copy of IsExpanded. The getter returns this field, not GetValue, so it holds the
        /// value last passed to OnIsExpandedChanged. ClearValue also fires the callback and resets
        /// it to false.
        /// </summary>
        private bool _isExpanded;

        public static readonly DependencyProperty ErrorTitleProperty = DependencyProperty.Register(
            nameof(ErrorTitle),
            typeof(string),
            typeof(RephraseToolbar),
            new PropertyMetadata(string.Empty, OnErrorTitleChanged));

        public static readonly DependencyProperty ErrorContentProperty = DependencyProperty.Register(
            nameof(ErrorContent),
            typeof(string),
            typeof(RephraseToolbar),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Read-only registration: only this class can set HasError, through the key in the private
        /// setter.
        /// </summary>
        private static readonly DependencyPropertyKey HasErrorPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(HasError),
                typeof(bool),
                typeof(RephraseToolbar),
                new PropertyMetadata(OnHasErrorChanged));

        public static readonly DependencyProperty HasErrorProperty = HasErrorPropertyKey.DependencyProperty;

        private bool _hasError;

        static RephraseToolbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RephraseToolbar),
                new FrameworkPropertyMetadata(typeof(RephraseToolbar)));
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                nameof(CornerRadius),
                typeof(CornerRadius),
                typeof(RephraseToolbar));

        public bool IsRephraseEnabled
        {
            get { return (bool)GetValue(IsRephraseEnabledProperty); }
            set { SetValue(IsRephraseEnabledProperty, value); }
        }

        public bool IsSparksEnabled
        {
            get { return (bool)GetValue(IsSparksEnabledProperty); }
            set { SetValue(IsSparksEnabledProperty, value); }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetValue(IsExpandedProperty, value);
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RephraseToolbar)d).OnIsExpandedChanged(e);
        }

        private void OnIsExpandedChanged(DependencyPropertyChangedEventArgs e)
        {
            _isExpanded = (bool)e.NewValue;
        }

        public string ErrorTitle
        {
            get { return (string)GetValue(ErrorTitleProperty); }
            set { SetValue(ErrorTitleProperty, value); }
        }

        private static void OnErrorTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RephraseToolbar)d).OnErrorTitleChanged(e);
        }

        private void OnErrorTitleChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any non-empty title sets HasError, and null or empty clears it. SetError("Failed",
            // text) gives true, and clearing ErrorTitle back to its default "" gives false.
            HasError = !string.IsNullOrEmpty((string)e.NewValue);
        }

        public string ErrorContent
        {
            get { return (string)GetValue(ErrorContentProperty); }
            set { SetValue(ErrorContentProperty, value); }
        }

        public bool HasError
        {
            get => _hasError;
            private set => SetValue(HasErrorPropertyKey, value);
        }

        private static void OnHasErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RephraseToolbar)d).OnHasErrorChanged(e);
        }

        private void OnHasErrorChanged(DependencyPropertyChangedEventArgs e)
        {
            _hasError = (bool)e.NewValue;
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Set true by the hover timer tick and back to false only when the toolbar is hidden.
        /// Leaving with the mouse does not reset it.
        /// </summary>
        public bool StaysOpen { get; private set; }

        /// <summary>
        /// Reports false while the ActionList part has not been found.
        /// </summary>
        public bool IsMouseOverActionList => ActionList?.IsMouseOver ?? false;

        /// <summary>
        /// Reads and writes the mode on the list's view model, so it needs ActionList to be
        /// resolved by OnApplyTemplate first.
        /// </summary>
        private SparksOptionsListMode ActionListMode
        {
            get { return ActionList.ViewModel.Mode; }
            set { ActionList.ViewModel.Mode = value; }
        }

        private ButtonBase RephraseButton { get; set; }
        private ButtonBase SparksButton { get; set; }
        private Popup SparksDropdown { get; set; }
        private SparkOptionsList ActionList { get; set; }
        private ErrorScreen ErrorScreen { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The toolbar's margin is taken from the shadow's padding. When the template has no
            // shadow, the local margin is cleared so the style or default margin applies again.
            var shadowBorder = GetTemplateChild("Shadow") as ShadowBorder;
            if (shadowBorder != null)
            {
                this.Margin = shadowBorder.ShadowPadding;
            }
            else
            {
                this.ClearValue(MarginProperty);
            }

            // For each part, the handler is detached from the previous instance before the part is
            // looked up again, so applying the template again never subscribes twice.
            // SparksDropdown gets no handlers.
            if (RephraseButton != null)
            {
                RephraseButton.Click -= RephraseButton_Click;
            }
            RephraseButton = GetTemplateChild("RephraseButton") as ButtonBase;
            if (RephraseButton != null)
            {
                RephraseButton.Click += RephraseButton_Click;
            }

            if (SparksButton != null)
            {
                SparksButton.Click -= SparksButton_Click;
            }
            SparksButton = GetTemplateChild("SparksButton") as ButtonBase;
            if (SparksButton != null)
            {
                SparksButton.Click += SparksButton_Click;
            }

            SparksDropdown = GetTemplateChild("SparksDropdown") as Popup;

            if (ActionList != null)
            {
                ActionList.ItemClick -= ActionList_ItemClick;
                ActionList.RequestClose -= ActionList_RequestClose;
            }
            ActionList = GetTemplateChild("ActionList") as SparkOptionsList;
            if (ActionList != null)
            {
                ActionList.ItemClick += ActionList_ItemClick;
                ActionList.RequestClose += ActionList_RequestClose;
            }
            
            if (ErrorScreen != null)
            {
                ErrorScreen.OkButtonClick -= ErrorScreen_OkButtonClick;
            }

            ErrorScreen = GetTemplateChild("ErrorScreen") as ErrorScreen;
            if (ErrorScreen != null)
            {
                ErrorScreen.OkButtonClick += ErrorScreen_OkButtonClick;
            }
        }

        public void SetError(string title, string content)
        {
            ErrorTitle = title;
            ErrorContent = content;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // When the mouse is over the button, ensure that the button is fully visible - in case the
            // user moves the mouse away from the document and is transparent, hovering it makes it immediately opaque
            this.BeginAnimation(OpacityProperty, new DoubleAnimation(1, TimeSpan.Zero));
            
            // The hover timer only runs while StaysOpen is still false. After that, hovering again
            // does nothing more.
            if (!StaysOpen)
            {
                _hoverTimer.Start();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Stopping the timer here means a short pass over the toolbar never sets StaysOpen.
            // Starting a null animation removes the forced opacity of 1, and Opacity returns to
            // its base value.
            _hoverTimer.Stop();
            
            this.BeginAnimation(OpacityProperty, null);
        }

        /// <summary>
        /// Acts only when the toolbar becomes hidden. ClearValue returns IsExpanded to false and
        /// the error strings to "", which also sets HasError to false through the title callback.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!((bool)e.NewValue))
            {
                this.ClearValue(IsExpandedProperty);
                this.ClearValue(ErrorTitleProperty);
                this.ClearValue(ErrorContentProperty);
                _hoverTimer.Stop();
                StaysOpen = false;
            }
        }

        private void RephraseButton_Click(object sender, RoutedEventArgs e)
        {
            TrackUIAction("Click Rephrase Button");
            _popup.RequestRephraseAsync(new RequestRephraseEventArgs());
        }

        /// <summary>
        /// Works as a toggle. A click while expanded collapses the list and returns without
        /// tracking, so only opening is recorded.
        /// </summary>
        private void SparksButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsExpanded)
            {
                IsExpanded = false;
                return;
            }

            TrackUIAction("Click Sparks Button");
            
            IsExpanded = true;
        }

        private void ActionList_ItemClick(object sender, SparkOptionsListItemClickEventArgs e)
        {
            var smartTemplateId = e.Item.TemplateName;
            var itemText = e.Item.Name;
            // A list item of kind Continue runs as the Continue feature, and any other kind runs
            // as Spark. The item's template name and a popup title built for that feature go into
            // the request.
            var featureName = e.Item.Kind == ActionItemKind.Continue ? FeatureName.Continue : FeatureName.Spark;
            var popupTitle = SmartTemplateHelper.GetPopupTitle(featureName, itemText);
            
            _popup.RequestRephraseAsync(new RequestRephraseEventArgs
            {
                SmartTemplateOptions = new SmartTemplateOptions(smartTemplateId, null, popupTitle, featureName),
            });
        }

        /// <summary>
        /// Collapses the list when the list itself asks to close.
        /// </summary>
        private void ActionList_RequestClose(object sender, EventArgs e)
        {
            IsExpanded = false;
        }

        private void ErrorScreen_OkButtonClick(object sender, EventArgs e)
        {
            // The error screen's OK button closes the whole popup, not just the error.
            _popup.IsOpen = false;
        }

        /// <summary>
        /// Fires only once per hover, because the timer stops itself before marking the toolbar to
        /// stay open.
        /// </summary>
        private void OnHoverTimerTick(object sender, EventArgs e)
        {
            _hoverTimer.Stop();
            StaysOpen = true;
        }

        /// <summary>
        /// Every tracked action is recorded under the mini toolbar location and the Spark feature,
        /// whatever the button.
        /// </summary>
        private void TrackUIAction(string eventName)
        {
            AppInsights.TrackEvent(
                eventType: ProductMetricsType.SubscriptionCoreMetrics,
                eventName,
                location: ProductMetricsLocation.MiniToolbar,
                FeatureName.Spark);
        }
    }
}

/*
 * Drives the popup's visual states from its view model: it creates the view model, copies its
 * Mode, State, HasCopied and HasVoted values onto named visual states of the layout grid, and
 * starts text generation once the control is loaded. Close requests from the view model and from
 * the error screen's OK button are passed on as a single RequestClose event for the hosting popup.
 * The top strip drags the host popup around, and AnyButtonClicked records whether any button was
 * pressed during the current showing, so the host can tell a plain dismissal apart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRITENO.UI;
using BrideDor.PritenoService;
using BrideDor.Views;
using MelmeFen;
using MelmeFen.Office;
using MelmeFen.SmartTemplate;
using BrideDor.Views.Controls;
using MelmeFen.Utils;
using PRITENOOfficeMonitor;
using PritenoButton = BrideDor.Views.Controls.PritenoButton;

namespace BrideDor.SmartTemplate
{
    public partial class SmartTemplateControl
    {
        private readonly SmartTemplateOptions _options;
        private readonly Popup _popup;

        public SmartTemplateControl(IAnalysisContext analysisContext, SmartTemplateOptions options, IOfficeRange targetRange, Popup popup)
        {
            // Options and popup are required, but analysisContext and targetRange are passed on
            // unchecked; the popup in this document passes a null targetRange.
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _popup = popup ?? throw new ArgumentNullException(nameof(popup));

            // Must run before the Update calls below, because they read the named VisualState
            // fields and LayoutRoot that it creates.
            InitializeComponent();

            ViewModel = new SmartTemplatePopupViewModel(
                analysisContext,
                options,
                targetRange,
                PritenoApiFactory.SmartTemplateApi());
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            ViewModel.RequestClose += OnRequestClose;

            DataContext = ViewModel;

            // PropertyChanged only reports later changes, so the starting values are applied once
            // here; feedback starts without transitions.
            UpdateModeState();
            UpdateViewState();
            UpdateCopyState();
            UpdateFeedbackState(false);

            // Each new showing resets AnyButtonClicked, so the close metric reflects only the
            // current showing.
            IsVisibleChanged += OnIsVisibleChanged;

            // Generation waits for Loaded rather than starting in the constructor.
            Loaded += OnLoaded;
        }

        public SmartTemplatePopupViewModel ViewModel { get; }

        /// <summary>
        /// Set by any ButtonBase.Click that bubbles up to this control (wired in the markup) and
        /// cleared whenever the control becomes visible.
        /// </summary>
        public bool AnyButtonClicked { get; private set; }

        public event EventHandler RequestClose;

        private void UpdateModeState()
        {
            // Each mode shows exactly one of the Insert, Replace or Copy buttons. An unknown mode
            // throws, and on first use that makes the constructor fail.
            var newState = ViewModel.Mode switch
            {
                SmartTemplatePopupMode.Insert => Insert,
                SmartTemplatePopupMode.Replace => Replace,
                SmartTemplatePopupMode.Copy => Copy,
                _ => throw new InvalidOperationException(),
            };

            // The state groups are declared on LayoutRoot itself, not in a template, so
            // GoToElementState must target that grid.
            VisualStateManager.GoToElementState(LayoutRoot, newState.Name, useTransitions: false);
        }

        private void UpdateViewState()
        {
            VisualStateManager.GoToElementState(LayoutRoot, DetermineViewState().Name, useTransitions: false);
        }

        private VisualState DetermineViewState()
        {
            // Any state not listed here, including a finished result, falls back to Default, which
            // shows the text and the footer buttons.
            var viewState = ViewModel.State switch
            {
                SmartTemplatePopupViewState.Loading => Loading,
                SmartTemplatePopupViewState.Error => Error,
                SmartTemplatePopupViewState.OutOfCredits => OutOfCredits,
                SmartTemplatePopupViewState.ReachedLimit => ReachedLimit,
                _ => Default
            };
            return viewState;
        }

        private void UpdateCopyState()
        {
            VisualStateManager.GoToElementState(LayoutRoot, DetermineCopyState().Name, useTransitions: false);
        }

        private VisualState DetermineCopyState()
        {
            return ViewModel.HasCopied
                ? HasCopied
                : HasNotCopied;
        }

        private void UpdateFeedbackState(bool useTransitions)
        {
            var state = ViewModel.HasVoted
                ? HasSentFeedback
                : HasNotSentFeedback;
            VisualStateManager.GoToElementState(LayoutRoot, state.Name, useTransitions);
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.State):
                {
                    UpdateViewState();
                    break;
                }
                case nameof(ViewModel.HasCopied):
                {
                    UpdateCopyState();
                    break;
                }
                case nameof(ViewModel.HasVoted):
                {
                    UpdateFeedbackState(true);
                    break;
                }
                case nameof(ViewModel.GeneratedText):
                    // A new text is scrolled back to its start so it isn't shown from the old
                    // scroll position.
                    DefaultContent.ScrollToTop();
                    break;
            }
        }

        private void OnRequestClose(object sender, EventArgs e)
        {
            RaiseRequestClose();
        }

        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var handle = PopupHelper.GetHandle(_popup);
            // Without a window handle the drag is ignored, because the movement check below needs
            // the real window rectangle.
            if (handle == IntPtr.Zero)
            {
                return;
            }

            // If we're trying to move beyond the screen, revert it!
            var oldRect = WindowsApi.GetWindowRectangle(handle);

            _popup.HorizontalOffset += e.HorizontalChange;
            _popup.VerticalOffset += e.VerticalChange;

            var newRect = WindowsApi.GetWindowRectangle(handle);
            // If an axis was dragged but the window did not actually move on that axis (for
            // example at the screen edge), the offset change is undone, so hidden offset does not
            // pile up. For example, a 10-pixel drag right with X unchanged adds 10 and then
            // removes 10.
            if (e.HorizontalChange != 0 && newRect.X == oldRect.X)
            {
                _popup.HorizontalOffset -= e.HorizontalChange;
            }
            if (e.VerticalChange != 0 && newRect.Y == oldRect.Y)
            {
                _popup.VerticalOffset -= e.VerticalChange;
            }
        }

        private void Thumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Clicks on the strip without movement are not tracked.
            if (e.HorizontalChange != 0 || e.VerticalChange != 0)
            {
                AppInsights.TrackEvent(ProductMetricsType.UI, "Sparks Corebox Drag-n-Drop", ProductMetricsLocation.MSWord, _options.FeatureName);
            }
        }

        private void ErrorScreen_OkButtonClick(object sender, EventArgs e)
        {
            ViewModel.TrackUIAction("OK, got it (Something Went Wrong)");

            RaiseRequestClose();
        }

        private void OnAnyButtonClick(object sender, RoutedEventArgs e)
        {
            AnyButtonClicked = true;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                AnyButtonClicked = false;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The call is not awaited; results reach the view through the property changes handled
            // above.
            ViewModel.GenerateTextAsync();
        }

        private void RaiseRequestClose()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }
}

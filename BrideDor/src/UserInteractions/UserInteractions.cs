/*
 * Base implementation of user interactions for an overlaid document window: confirmation and
 * message dialogs, the suggestions popup, the rephrase popup, help, and the report-incorrect
 * dialog. The suggestions popup is created lazily on the task runner and then cached. The rephrase
 * flow highlights a target range and stores it in RephraseTarget, which owns that range. Replacing
 * the target disposes the old range, disposing the current range clears the property, and clearing
 * it hides the popup. Derived classes create the target range and handle editor focus loss, and
 * may override dialog placement and popup behaviour.
 */
using GalaSoft.MvvmLight.Ioc;
using MelmeFen;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;
using MelmeFen.Rephrase;
using MelmeFen.Utils;
using MelmeFen.UserInteractions;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Tags;
using BrideDor.Settings;
using BrideDor.Utils;
using BrideDor.Views.AACommon;
using BrideDor.Views.Dialogs;
using BrideDor.Views.PopupWindow;
using PRITENOTextObjectModel;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Point = System.Drawing.Point;

namespace BrideDor.UserInteractions
{
    public abstract class UserInteractions : IUserInteractions
    {
        private readonly IOverlaidWindow _window;
        private readonly Func<bool> _getSelectionChangeTracking;
        private readonly IAnalysisContext _analysisContext;
        private IPopupWindow _popup;
        private IOfficeRange _rephraseTarget;

        protected UserInteractions(
            IOverlaidWindow window,
            Func<bool> getSelectionChangeTracking,
            IAnalysisContext analysisContext)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            _getSelectionChangeTracking = getSelectionChangeTracking ?? throw new ArgumentNullException(nameof(getSelectionChangeTracking));
            _analysisContext = analysisContext ?? throw new ArgumentNullException(nameof(analysisContext));
        }

        public IOverlaidWindow Window => _window;

        public void ConfirmWithUser(object message, string caption, Action<bool> onResponse, string primaryButtonText = null, string secondaryButtonText = null)
        {
            // A plain TextBlock message receives the "body-medium" style resource. Any other
            // message object is shown as given.
            if (message is TextBlock messageBlock)
            {
                messageBlock.SetResourceReference(Control.StyleProperty, "body-medium");
            }

            var result = new ConfirmationDialog
            {
                Title = caption,
                Content = message,
                PrimaryButtonText = primaryButtonText ?? "Yes",
                SecondaryButtonText = secondaryButtonText ?? "No",
                OwnerHandle = GetDialogOwner(),
                PlacementTargetHandle = GetDialogPlacementTarget()
            }.ShowDialog();

            // ShowDialog returns a nullable bool. Null, as when the dialog is closed without
            // pressing a button, is reported to onResponse as false.
            onResponse(result ?? false);
        }

        public void ShowExclamation(string message, string caption)
        {
            new Views.Controls.ContentDialog
            {
                Title = caption,
                Content = message,
                PrimaryButtonText = "OK",
                OwnerHandle = GetDialogOwner(),
                PlacementTargetHandle = GetDialogPlacementTarget()
            }.ShowDialog();
        }

        public void ShowSuggestionsPopup(DocTagViewModel docTagViewModel, Point point)
        {
            // Windows without highlight support never get a suggestions popup.
            if (!_window.SupportsHighlights)
            {
                return;
            }
            // The work is posted to the shared task runner. Selection-change tracking is read when
            // the work runs, so a request made while tracking is off is dropped.
            TaskRunner.Instance.BeginInvoke(() =>
            {
                if (!_getSelectionChangeTracking()) return;

                // The popup is created once per instance and reused. Its IsOpenChanged handler is
                // attached only at creation, so it is never subscribed twice.
                if (_popup == null)
                {
                    _popup = PopupWindow.FromDocumentWindow(_window);
                    _popup.IsOpenChanged += OnPopupIsOpenChanged;
                }
                ShowSuggestionsPopupCore(docTagViewModel, point, _window, _popup);
            }, false);
        }

        protected virtual void ShowSuggestionsPopupCore(DocTagViewModel docTagViewModel, Point point, IOverlaidWindow window, IPopupWindow popup)
        {
            popup.ShowPopup(docTagViewModel, point);
        }

        public async Task ShowRephrasePopupAsync(IRange targetRange, RephraseOptionsBase options, CancellationToken cancellationToken)
        {
            IOfficeRange highlight = null;

            try
            {
                // The highlight is created and styled on the range's own task runner, and the
                // await then resumes on the UI context.
                await SynchronizationContextHelper.WithUIContext(targetRange.TaskRunner.InvokeAsync(() =>
                {
                    var range = CreateRephraseTargetRange(targetRange);
                    range.UnderlineStyle = RangeUnderlineStyle.SingleLine;
                    range.BackgroundStyle = RangeBackgroundStyle.Highlight;
                    range.UnderlineColor = Color.FromArgb(40, 0, 121, 242);

                    // If cancellation arrives during styling, the new range is disposed at once
                    // and never becomes RephraseTarget.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        range.Dispose();
                        return;
                    }

                    // Assigning RephraseTarget disposes any earlier target range through
                    // OnRephraseTargetChanged.
                    highlight = range;
                    RephraseTarget = range;
                }, cancellationToken));
            }
            catch (OperationCanceledException)
            {
                // Do nothing
            }

            // Cancellation is checked again after the await, because it can arrive after the range
            // was stored. Disposing that highlight also clears RephraseTarget through its Disposed
            // handler.
            if (cancellationToken.IsCancellationRequested)
            {
                if (highlight != null)
                {
                    // Make sure underline is removed, in case it was applied
                    targetRange.TaskRunner.BeginInvoke(highlight.Dispose);
                }

                return;
            }

            // The rephrase popup is obtained through PopupWindow.FromDocumentWindow rather than
            // from the cached field, and it shows the current RephraseTarget.
            PopupWindow.FromDocumentWindow(Window).ShowPopup(RephraseTarget, options);
        }

        public bool PopupIsVisible() => _popup?.IsVisible == true;

        public virtual bool ShowPopupWindow => PwaSettings.Instance.ShowCorrectionPopup;

        public virtual bool AllowReportIncorrect { get { return true; } }
        public virtual bool AllowViewReportForGoal { get { return true; } }

        public event EventHandler RephraseTargetChanged;
        public event EventHandler<HidePopupEventArgs> HidingPopup;

        public bool IsMouseOverSuggestionsPopup => _popup?.IsMouseOver == true;

        public IOfficeRange RephraseTarget
        {
            get { return _rephraseTarget; }
            protected set
            {
                // Assigning the same range again does nothing, so the range is not disposed by
                // accident.
                if (_rephraseTarget != value)
                {
                    var oldValue = _rephraseTarget;
                    _rephraseTarget = value;
                    OnRephraseTargetChanged(oldValue, value);
                }
            }
        }

        protected abstract IOfficeRange CreateRephraseTargetRange(IRange range);

        protected IPopupWindow Popup => _popup;

        public virtual void HelpPopup(HelpPageViewModel help, Rect helpLocation)
        {
            HelpPopupWindow.Popup(help, helpLocation);
        }

        public virtual void HidePopup(HidePopupReason reason = HidePopupReason.Other)
        {
            // HidingPopup is raised first, whether or not a popup exists for this window.
            HidingPopup?.Invoke(this, new HidePopupEventArgs(reason));
            if (PopupWindow.TryGetForOfficeWindow(_window, out var popup))
            {
                popup.HidePopup();
            }
        }

        public void ReportIncorrectSuggestion(DocTagViewModel tag, bool moveNext)
        {
            // The suggestions popup is hidden before the modal dialog opens.
            _popup?.HidePopup();

            new ReportIncorrectSuggestionDialog(tag, moveNext)
            {
                OwnerHandle = GetDialogOwner(),
                PlacementTargetHandle = GetDialogPlacementTarget()
            }.ShowDialog();
        }

        public abstract void NotifyEditorLostFocus();

        protected virtual IntPtr GetDialogOwner() => SimpleIoc.Default.GetInstance<IDialogOwnerProvider>().GetDialogOwner();

        /// <summary>
        /// IntPtr.Zero means no placement target. Derived classes override this to position
        /// dialogs.
        /// </summary>
        protected virtual IntPtr GetDialogPlacementTarget() => IntPtr.Zero;

        protected virtual void OnPopupIsOpenChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private void OnRephraseTargetChanged(IOfficeRange oldValue, IOfficeRange newValue)
        {
            // The old range is unsubscribed before it is disposed. Otherwise its Disposed event
            // would run OnRephraseTargetDisposed and set RephraseTarget to null, wiping the value
            // just assigned.
            if (oldValue != null)
            {
                oldValue.Disposed -= OnRephraseTargetDisposed;
                oldValue.Dispose();
            }
            if (newValue != null)
            {
                newValue.Disposed += OnRephraseTargetDisposed;
            }
            else
            {
                // Clearing the target hides the popup by posting the hide to the task runner, not
                // by hiding it inline.
                TaskRunner.Instance.BeginInvoke(() => HidePopup(), false);
            }

            RephraseTargetChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnRephraseTargetDisposed(object sender, EventArgs e)
        {
            RephraseTarget = null;
        }

        private void OnPopupIsOpenChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnPopupIsOpenChanged(e);
        }
    }
}

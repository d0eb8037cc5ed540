/*
 * Drives a popup that asks a template API for generated text and lets the user insert it, replace
 * the current selection with it, or copy it. The caller builds the view model and calls
 * GenerateTextAsync. That call reads the selection text when there is a target range, checks its
 * length and posts the request. It then chooses the active credit bundle and either shows a limit
 * or out-of-credits state or stores the first result. The command handlers send tracking events
 * and most of them raise RequestClose for the view to handle, while the fixed Mode decides how
 * results are tracked and applied.
 */
using MethodBoundaryAspect;
using TelroRia.SDK.Api;
using TelroRia.SDK.Model;
using BrideDor.Resources;
using PRITENOOfficeMonitor;
using MelmeFen;
using MelmeFen.Office;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.SmartTemplate;
using MelmeFen.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BrideDor.SmartTemplate
{
    public class SmartTemplatePopupViewModel : ViewModelBase
    {
        private readonly IAnalysisContext _analysisContext;
        private readonly SmartTemplateOptions _options;
        /// <summary>
        /// May be null, which selects Insert mode and sends no selection text in the request.
        /// </summary>
        private readonly IOfficeRange _targetRange;
        private readonly ISmartTemplateApi _api;
        private string _generatedText;
        private bool _hasCopied;
        private SmartTemplatePopupViewState _state;
        /// <summary>
        /// Starts with the generic rephrasing error title, and the too-long-text check can replace
        /// it together with ErrorContent.
        /// </summary>
        private string _errorTitle = AppStrings.RephrasingErrorTitle;
        private string _errorContent;
        private string _outOfCreditsMessage;
        /// <summary>
        /// Bundle marked active in the last response, read by the footer, purchase and daily-limit
        /// properties.
        /// </summary>
        private SparksBundle _activeBundle;
        private bool _votedUp;
        private bool _votedDown;

        /// <summary>
        /// Raised by insert, replace, purchase, cancel, OK and read-about-limits, but not by Copy
        /// or TryAgain, so the popup stays open after those two.
        /// </summary>
        public event EventHandler RequestClose;

        public SmartTemplatePopupViewModel(IAnalysisContext analysisContext, SmartTemplateOptions options,
            IOfficeRange targetRange, ISmartTemplateApi api)
        {
            _analysisContext = analysisContext ?? throw new ArgumentNullException(nameof(analysisContext));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            // Not null-checked, because a null range is a valid input meaning there is no
            // selection to replace.
            _targetRange = targetRange;
            _api = api ?? throw new ArgumentNullException(nameof(api));

            // Must run after the fields are assigned, since DetermineMode reads _targetRange and
            // _options, and it is computed once because both are readonly.
            Mode = DetermineMode();

            InsertCommand = new RelayCommand(Insert);
            ReplaceCommand = new RelayCommand(Replace);
            TryAgainCommand = new RelayCommand(TryAgain);
            CopyCommand = new RelayCommand(Copy);
            // Both vote commands share CanVote, so casting either vote disables both buttons.
            VoteUpCommand = new RelayCommand(VoteUp, CanVote);
            VoteDownCommand = new RelayCommand(VoteDown, CanVote);
            OutOfCreditsPurchaseCommand = new RelayCommand(() => Purchase("Out Of Credits Upgrade Clicked"));
            OutOfCreditsCancelCommand = new RelayCommand(OutOfCreditsCancel);
            ReachedLimitOKCommand = new RelayCommand(ReachedLimitOK);
            FooterPurchaseCommand = new RelayCommand(() => Purchase("Footer's Upgrade Clicked"));
            ReadAboutLimitsCommand = new RelayCommand(ReadAboutLimits);

            // Default message for generic failures, which stays in place when an API error or
            // exception moves the state to Error.
            ErrorContent = AppStrings.RephrasingErrorContent;
        }

        public string PopupTitle => _options.PopupTitle;

        public string GeneratedText
        {
            get => _generatedText;
            private set
            {
                // Ordinal comparison skips change notifications for identical text, and the
                // parameterless RaisePropertyChanged reports this property by caller name.
                if (string.Equals(_generatedText, value, StringComparison.Ordinal))
                    return;
                _generatedText = value;
                RaisePropertyChanged();
            }
        }

        public bool HasCopied
        {
            get => _hasCopied;
            private set
            {
                if (_hasCopied == value)
                    return;
                _hasCopied = value;
                RaisePropertyChanged();
            }
        }

        public SmartTemplatePopupMode Mode { get; }

        public SmartTemplatePopupViewState State
        {
            get => _state;
            private set
            {
                if (_state == value)
                    return;
                _state = value;
                RaisePropertyChanged();
            }
        }

        public string LoadingText => "Generating...";

        public string ErrorTitle
        {
            get => _errorTitle;
            private set
            {
                if (string.Equals(_errorTitle, value, StringComparison.Ordinal))
                    return;
                _errorTitle = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorContent
        {
            get => _errorContent;
            private set
            {
                if (string.Equals(_errorContent, value, StringComparison.Ordinal))
                    return;
                _errorContent = value;
                RaisePropertyChanged();
            }
        }

        public string OutOfCreditsMessage
        {
            get => _outOfCreditsMessage;
            private set
            {
                if (string.Equals(_outOfCreditsMessage, value, StringComparison.Ordinal))
                    return;
                _outOfCreditsMessage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// With 3 remaining of 10 allowed this gives "3/10", and with no active bundle it is null,
        /// which also hides the footer through ShowFooterMessage.
        /// </summary>
        public string RemainingCreditsText =>
            ActiveBundle == null ? null : $"{ActiveBundle.RemainingCredits}/{ActiveBundle.AllowedCredits}";

        public string DailyLimitsResetMessage
        {
            get
            {
                // With no active bundle the null-conditional gives null, which is not Daily, so
                // the message is null.
                if (ActiveBundle?.Type != SparksBundle.TypeEnum.Daily)
                    return null;

                DateTime now = DateTime.UtcNow;
                // Time left until the next UTC midnight, so at 21:30 UTC the interval is 2h30m and
                // the text reads "2 hours". It is recomputed on every get, but bindings are
                // notified only when ActiveBundle changes.
                TimeSpan interval = now.Date.AddDays(1) - now;
                return "Daily limits reset in " + TimeSpanToDisplayText(interval) + ".";
            }
        }

        public string DailyLinkTooltip => DailyLimitsResetMessage + " Read about the limits";

        public bool ShowFooterMessage => !string.IsNullOrWhiteSpace(RemainingCreditsText);

        /// <summary>
        /// Upgrade is offered only when an active bundle exists and it is not the daily type.
        /// </summary>
        public bool CanPurchase => ActiveBundle != null && ActiveBundle.Type != SparksBundle.TypeEnum.Daily;

        public bool HasVotedUp
        {
            get => _votedUp;
            private set
            {
                if (_votedUp == value)
                    return;
                _votedUp = value;
                // HasVoted is derived from both flags, so its notification goes out alongside this
                // one.
                RaisePropertyChanged(nameof(HasVoted));
                RaisePropertyChanged();
            }
        }

        public bool HasVotedDown
        {
            get => _votedDown;
            private set
            {
                if (_votedDown == value)
                    return;
                _votedDown = value;
                RaisePropertyChanged(nameof(HasVoted));
                RaisePropertyChanged();
            }
        }

        public bool HasVoted => HasVotedUp || HasVotedDown;

        public ICommand InsertCommand { get; }
        public ICommand ReplaceCommand { get; }
        public ICommand TryAgainCommand { get; }
        public ICommand CopyCommand { get; }
        public RelayCommand VoteUpCommand { get; }
        public RelayCommand VoteDownCommand { get; }
        public RelayCommand OutOfCreditsPurchaseCommand { get; }
        public RelayCommand OutOfCreditsCancelCommand { get; }
        public RelayCommand ReachedLimitOKCommand { get; }
        public RelayCommand FooterPurchaseCommand { get; }
        public RelayCommand ReadAboutLimitsCommand { get; }

        /// <summary>
        /// Maps the fixed Mode to the action names sent with tracking, and DetermineMode yields
        /// only these three values, so the default branch is reached only by some other enum value.
        /// </summary>
        private string ModeForTracking
        {
            get
            {
                switch (Mode)
                {
                    case SmartTemplatePopupMode.Insert:
                        return "insert-smart-template";
                    case SmartTemplatePopupMode.Replace:
                        return "replace-smart-template";
                    case SmartTemplatePopupMode.Copy:
                        return "copy-smart-template";
                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Private, but every public property derived from the bundle is notified here, so a new
        /// derived property needs its own RaisePropertyChanged in this setter. The equality check
        /// is by reference.
        /// </summary>
        private SparksBundle ActiveBundle
        {
            get => _activeBundle;
            set
            {
                if (_activeBundle == value)
                    return;
                _activeBundle = value;
                RaisePropertyChanged(nameof(RemainingCreditsText));
                RaisePropertyChanged(nameof(ShowFooterMessage));
                RaisePropertyChanged(nameof(DailyLimitsResetMessage));
                RaisePropertyChanged(nameof(DailyLinkTooltip));
                RaisePropertyChanged(nameof(CanPurchase));
                RaisePropertyChanged();
            }
        }

        public static string TimeSpanToDisplayText(TimeSpan timeSpan)
        {
            // Truncates rather than rounds: 1h59m gives "1 hour", 59m59s gives "59 minutes", and
            // 30s or any negative span gives "less than a minute".
            int hours = (int) timeSpan.TotalHours;
            if (hours >= 1)
            {
                return $"{hours} hour" + (hours > 1 ? "s" : "");
            }

            int minutes = (int) timeSpan.TotalMinutes;
            if (minutes >= 1)
            {
                return $"{minutes} minute" + (minutes > 1 ? "s" : "");
            }

            return "less than a minute";
        }

        /// <summary>
        /// Public entry point, and failures inside are caught and turned into the Error state
        /// rather than faulting the returned task.
        /// </summary>
        public Task GenerateTextAsync()
        {
            return GenerateTextAsyncImpl();
        }

        /// <summary>
        /// A null range means Insert whatever the feature, a range with RephraseCopy means Copy,
        /// and any other range means Replace.
        /// </summary>
        private SmartTemplatePopupMode DetermineMode()
        {
            if (_targetRange == null)
                return SmartTemplatePopupMode.Insert;

            if (_options.FeatureName == FeatureName.RephraseCopy)
                return SmartTemplatePopupMode.Copy;

            return SmartTemplatePopupMode.Replace;
        }

        private async Task GenerateTextAsyncImpl()
        {
            // Ignores calls while a request is in flight, so repeated Try Again clicks do not
            // start parallel requests.
            if (State == SmartTemplatePopupViewState.Loading)
                return;

            // Clears the copied indicator so it does not carry over from the previous result.
            HasCopied = false;
            State = SmartTemplatePopupViewState.Loading;

            try
            {
                var context = _options.Context;

                // Only use the current selection for smart templates
                if (_targetRange != null)
                {
                    // The selection is read through the range's own task runner, and the
                    // continuation resumes on the UI context before bound properties are set.
                    var text = await _targetRange.TaskRunner.InvokeAsync(() => _targetRange.GetText(false))
                        .WithUIContext();

                    if (SmartTemplateHelper.IsTextTooLong(text, _options, out string errorTitle, out string errorContent))
                    {
                        ErrorTitle = errorTitle;
                        ErrorContent = errorContent;
                        State = SmartTemplatePopupViewState.Error;
                        return;
                    }

                    // When options already carry a dictionary, that same instance gets the Text
                    // key, so each retry overwrites it rather than adding a new one.
                    if (context == null)
                        context = new Dictionary<string, string>();

                    context["Text"] = text;
                }

                var request = new SmartTemplateRequest { TemplateName = _options.TemplateName, Context = context };

                SmartTemplateResponse response = null;

                if (response == null)
                    response = await _api.PostAsync(request).WithUIContext();

                // Takes the first bundle whose nullable IsActive is true, and the result is null
                // when Bundles is null or none is active.
                ActiveBundle = response.Bundles?.FirstOrDefault(b => b.IsActive == true);
                // Clears any message left over from an earlier attempt before the credit branches
                // set a new one.
                OutOfCreditsMessage = null;

                // Daily bundles go to ReachedLimit, pay-as-you-go bundles get an upgrade offer,
                // and any other type gets a generic upgrade message.
                if (response.AnalysisStatus == SmartTemplateResponse.AnalysisStatusEnum.InsufficientCredits)
                {
                    if (ActiveBundle.Type == SparksBundle.TypeEnum.Daily)
                    {
                        State = SmartTemplatePopupViewState.ReachedLimit;
                        return;
                    }

                    if (ActiveBundle.Type == SparksBundle.TypeEnum.Payg)
                    {
                        // Offers the bundle with the largest allowance, so with allowances 50 and
                        // 1500 the message quotes 1500, formatted with group separators in the
                        // current culture, such as "1,500".
                        var creditBundle = response.Bundles
                            .OrderByDescending(x => x.AllowedCredits)
                            .First();

                        OutOfCreditsMessage = String.Format(
                            "You've run out of Sparks for the day. \r\nUpgrade to get {0:N0} Sparks a day.",
                            creditBundle.AllowedCredits);
                        State = SmartTemplatePopupViewState.OutOfCredits;
                        return;
                    }

                    OutOfCreditsMessage = "Upgrade to get more Sparks and unlock all other Premium features too.";
                    State = SmartTemplatePopupViewState.OutOfCredits;
                    return;
                }

                // An API error becomes an exception so that the catch below logs it and shows the
                // Error state.
                if (!string.IsNullOrEmpty(response.Error))
                    throw new Exception(response.Error);

                // Only the first result is shown.
                GeneratedText = response.Results[0];

                // Reset the vote for each new result
                HasVotedUp = false;
                HasVotedDown = false;
                // The flags changed without a command running, so the commands are told to
                // re-query CanVote and both buttons re-enable for the new result.
                OnCanVoteChanged();

                State = SmartTemplatePopupViewState.Default;
            }
            catch (OperationCanceledException)
            {
                // Cancellation shows the error state without logging.
                State = SmartTemplatePopupViewState.Error;
            }
            catch (Exception e)
            {
                GlobalExceptionHandler.LogError(e);
                State = SmartTemplatePopupViewState.Error;
            }
        }

        private void Insert()
        {
            TrackAccept("SmartTemplateInsert");

            // The text is captured before queueing, because the queued action runs later and
            // GeneratedText could change by then.
            var textToInsert = GetTextForInsertion();
            _analysisContext.TextTaskRunner.BeginInvoke(() =>
            {
                bool isRephrase = _options.FeatureName == FeatureName.RephraseCopy;

                _analysisContext.Window.TextEditor.TypeText(textToInsert, false, isRephrase);
            });

            // The close is raised right away, without waiting for the queued typing to finish.
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        private void Replace()
        {
            TrackAccept("SmartTemplateReplace");

            var textToInsert = GetTextForInsertion();
            // Used only in Replace mode, which DetermineMode picks only when _targetRange is
            // non-null.
            _analysisContext.TextTaskRunner.BeginInvoke(() => { _targetRange.SetText(textToInsert, true); });

            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        private void TryAgain()
        {
            TrackUIAction("SmartTemplateTryAgain");

            // Fire and forget, but log errors
            GenerateTextAsync();
        }

        [LogAndIgnoreException]
        private void Copy()
        {
            TrackUIAction("SmartTemplateCopy");

            Clipboard.SetText(GeneratedText);
            // Set only after SetText returns, so a throwing clipboard call leaves the indicator
            // off.
            HasCopied = true;
        }

        private void VoteUp()
        {
            TrackUIAction("SmartTemplateQuickFeedbackPositive");
            // The flag stays set until the next successful generation resets both votes.
            HasVotedUp = true;
            OnCanVoteChanged();
        }

        private void VoteDown()
        {
            TrackUIAction("SmartTemplateQuickFeedbackNegative");
            HasVotedDown = true;
            OnCanVoteChanged();
        }

        private bool CanVote() => !HasVoted;

        private void OnCanVoteChanged()
        {
            VoteUpCommand.RaiseCanExecuteChanged();
            VoteDownCommand.RaiseCanExecuteChanged();
        }

        private void Purchase(string eventName)
        {
            AppInsights.TrackEvent(ProductMetricsType.Default, eventName, ProductMetricsLocation.PopupSmartTemplate, _options.FeatureName);

            PurchaseHelper.RequestPurchase(ProductMetricsLocation.PopupSmartTemplate, "Sparks",
                PritenoSettings.Instance.GetWebsiteUrl(ActiveBundle.Type == SparksBundle.TypeEnum.Free
                    ? "sparks-pricing"
                    : "sparks-profile"));

            RaiseRequestClose();
        }

        private void OutOfCreditsCancel()
        {
            AppInsights.TrackEvent(ProductMetricsType.Default, "Out Of Credits No Thanks Clicked",
                ProductMetricsLocation.PopupSmartTemplate, _options.FeatureName);
            RaiseRequestClose();
        }

        private void ReachedLimitOK()
        {
            AppInsights.TrackEvent(ProductMetricsType.Default, "Reached Limit OK Clicked",
                ProductMetricsLocation.PopupSmartTemplate, _options.FeatureName);
            RaiseRequestClose();
        }

        private void ReadAboutLimits()
        {
            Process.Start(PritenoSettings.Instance.GetWebsiteUrl("sparks-limits"));
            RaiseRequestClose();
        }

        private void RaiseRequestClose()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends an accept action with the mode name to the realtime API, then records the same UI
        /// event as the other actions.
        /// </summary>
        private void TrackAccept(string eventName)
        {
            _analysisContext.RealtimeApi.SendUserAction(
                ApiActionTypeEnum.Accept,
                ModeForTracking,
                feature: "smart-template",
                beaconName: "smart-template",
                source: ApiActionSourceEnum.MicrosoftOffice,
                documentType: _analysisContext.DocumentSettings.DocumentType);

            TrackUIAction(eventName);
        }

        internal void TrackUIAction(string eventName)
        {
            // Each UI event carries the tracking mode and the template name as extra properties.
            AppInsights.TrackEvent(ProductMetricsType.Default, eventName,
                ProductMetricsLocation.SmartTemplate,
                _options.FeatureName,
                new Dictionary<string, string>
                {
                    {"mode", ModeForTracking},
                    {"templateName", _options.TemplateName}
                });
        }

        private string GetTextForInsertion()
        {
            // Insert and Replace pass the text through MergeNewlines with a carriage return, while
            // Copy puts the raw GeneratedText on the clipboard.
            return ExtensionUtils.MergeNewlines(GeneratedText, "\r");
        }
    }
}

/*
 * Drives the intro popup shown before a story-edit report runs. On creation it fetches the current
 * document and then the user's credit balance, moving through StoryEditIntroPopupState values. The
 * title, body, button labels, button type and image are all computed from that state. The two
 * button commands act on the current state: they start generation, open purchase or credit pages,
 * or raise Dismissed. Subclasses supply the feature name, metrics identifiers, body text and the
 * generation step itself through GenerateAsyncCore. While generation runs, IsGenerating disables
 * both commands, and a run that completes raises GenerationStarted.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using BrideDor.Dashboard;
using BrideDor.PritenoService;
using BrideDor.Views.Controls;
using PRITENOOfficeMonitor;
using MelmeFen.Utils;

namespace BrideDor.StoryEdit
{
    public enum StoryEditIntroPopupState
    {
        CheckingDocument,
        EmptyDocument,
        ErrorToDismiss,
        CheckingCredits,
        HasCredits,
        NoCreditsFree,
        NoCreditsPremium,
        TryAgain
    }

    public abstract class StoryEditIntroViewModel : ViewModelBase
    {
        private readonly IDocumentProvider _documentProvider;
        /// <summary>
        /// The user reference is captured once, when the instance is created; IsFreeUser reads
        /// IsPremium from this reference on each access.
        /// </summary>
        private readonly User _user = AuthenticationService.Current.User;
        private StoryEditIntroPopupState _state;
        private bool _isGenerating;

        public abstract string FeatureName { get; }
        public abstract ProductMetricsLocation MetricsLocation { get; }
        public abstract string MetricsReportId { get; }

        /// <summary>
        /// Both commands share the same guard, which is that no generation is running.
        /// InitializeAsync is started but not awaited, so the constructor returns while the
        /// document check may still be in progress and the state advances later.
        /// </summary>
        protected StoryEditIntroViewModel(IDocumentProvider documentProvider, bool isDialogBox)
        {
            _documentProvider = documentProvider ?? throw new ArgumentNullException(nameof(documentProvider));
            IsDialogBox = isDialogBox;

            PrimaryButtonCommand = new RelayCommand(
                PrimaryButtonCommand_Execute,
                PrimaryButtonCommand_CanExecute);

            SecondaryButtonCommand = new RelayCommand(
                SecondaryButtonCommand_Execute,
                SecondaryButtonCommand_CanExecute);

            InitializeAsync();
        }

        public StoryEditIntroPopupState State
        {
            get => _state;
            private set
            {
                if (_state == value) return;
                _state = value;

                // IsLoading, Title, Body, the button texts, the button type and the image have no
                // backing fields and are computed from State, so each is notified here or bindings
                // would keep showing the previous state's values.
                RaisePropertyChanged(nameof(IsLoading));
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(Body));
                RaisePropertyChanged(nameof(PrimaryButtonText));
                RaisePropertyChanged(nameof(SecondaryButtonText));
                RaisePropertyChanged(nameof(SecondaryButtonType));
                RaisePropertyChanged(nameof(ImageSource));

                RaisePropertyChanged(nameof(State));
            }
        }

        public bool IsDialogBox { get; }
        public bool IsLoading => State == StoryEditIntroPopupState.CheckingCredits;
        public bool IsGenerating
        {
            get => _isGenerating;
            private set
            {
                if (_isGenerating == value) return;

                _isGenerating = value;

                // Re-queries both commands' CanExecute so the buttons disable while a generation
                // runs and re-enable when it ends.
                OnIsGeneratingChanged();
                RaisePropertyChanged(nameof(IsGenerating));
            }
        }

        public event EventHandler GenerationStarted;
        public event EventHandler Dismissed;


        /// <summary>
        /// CheckingDocument and CheckingCredits have no title and yield null.
        /// </summary>
        public string Title => State switch
        {
            StoryEditIntroPopupState.HasCredits => "A few notes for best results…",
            StoryEditIntroPopupState.NoCreditsFree => $"Get {FeatureName} for less with Premium and Premium Pro",
            StoryEditIntroPopupState.NoCreditsPremium => "You need more credits",
            StoryEditIntroPopupState.TryAgain or StoryEditIntroPopupState.ErrorToDismiss => "Something went wrong",
            StoryEditIntroPopupState.EmptyDocument => "Let's get started",
            _ => null
        };

        public FlowDocument Body => GetBody(State);
        protected abstract FlowDocument GetBody(StoryEditIntroPopupState state);

        private void OnIsGeneratingChanged()
        {
            PrimaryButtonCommand.RaiseCanExecuteChanged();
            SecondaryButtonCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Outside a dialog box, ErrorToDismiss has no primary label. The two checking states never
        /// have one, which is also why the command's default branch throws for them.
        /// </summary>
        public string PrimaryButtonText => State switch
        {
            StoryEditIntroPopupState.HasCredits => "Run Analysis",
            StoryEditIntroPopupState.NoCreditsFree => "Upgrade to Premium",
            StoryEditIntroPopupState.NoCreditsPremium => "Get Credits",
            StoryEditIntroPopupState.TryAgain => "Try Again",
            StoryEditIntroPopupState.ErrorToDismiss => IsDialogBox ? "Close" : null,
            StoryEditIntroPopupState.EmptyDocument => "Start Writing",
            _ => null
        };

        public RelayCommand PrimaryButtonCommand { get; }

        public string SecondaryButtonText
        {
            get
            {
                if (IsDialogBox)
                    return State switch
                    {
                        StoryEditIntroPopupState.HasCredits => "Dismiss",
                        StoryEditIntroPopupState.NoCreditsFree => "Get Credits",
                        StoryEditIntroPopupState.NoCreditsPremium => "Maybe Later",
                        StoryEditIntroPopupState.TryAgain => "Close",
                        _ => null
                    };

                // Outside a dialog box, only NoCreditsFree offers a secondary action: Get Credits
                // beside Upgrade to Premium.
                return State == StoryEditIntroPopupState.NoCreditsFree ? "Get Credits" : null;
            }
        }

        public RelayCommand SecondaryButtonCommand { get; }
        /// <summary>
        /// Only NoCreditsFree, where the secondary button is a purchase option, gets the more
        /// prominent Secondary look.
        /// </summary>
        public ButtonType SecondaryButtonType => State == StoryEditIntroPopupState.NoCreditsFree
            ? ButtonType.Secondary
            : ButtonType.Tertiary;

        public string ImageSource => State switch
        {
            StoryEditIntroPopupState.HasCredits => "/BrideDor;component/Assets/InfoBandit.png",

            StoryEditIntroPopupState.NoCreditsFree
                or StoryEditIntroPopupState.NoCreditsPremium
                or StoryEditIntroPopupState.TryAgain
                or StoryEditIntroPopupState.ErrorToDismiss
                => "/BrideDor;component/Assets/deflated_ghost.png",

            StoryEditIntroPopupState.EmptyDocument => "/BrideDor;component/Assets/Icon_Starting.png",

            _ => null
        };

        protected bool IsFreeUser => _user.IsPremium == false;

        public void TrackUIAction(string eventName)
        {
            AppInsights.TrackEvent(
                ProductMetricsType.Action,
                eventName,
                MetricsLocation);
        }

        private async Task InitializeAsync()
        {
            // _state starts at CheckingDocument, the enum's first value, so this assignment
            // changes nothing and raises no notifications.
            State = StoryEditIntroPopupState.CheckingDocument;

            try
            {
                var doc = await _documentProvider.GetDocumentAsync().WithUIContext();
                // Whitespace-only text counts as empty, so a blank document stops here and the
                // credit check is skipped.
                if (string.IsNullOrWhiteSpace(doc.Text))
                {
                    State = StoryEditIntroPopupState.EmptyDocument;
                    return;
                }
            }
            catch
            {
                // Any failure while fetching the document ends in ErrorToDismiss without checking
                // credits.
                State = StoryEditIntroPopupState.ErrorToDismiss;
                return;
            }

            await CheckCreditsAsync().WithUIContext();
        }

        private async Task CheckCreditsAsync()
        {
            // Returns early if a credit check is already in flight, so overlapping calls do not
            // issue a second request.
            if (State == StoryEditIntroPopupState.CheckingCredits) return;

            State = StoryEditIntroPopupState.CheckingCredits;

            try
            {
                var result = await PritenoApiFactory.CreditsApi().GetUserCreditsAsync(BundleType.OxygenBetaPracticeSkills).WithUIContext();
                // The toggle overrides the balance. With 0 credits and UnlimitedAICredits enabled,
                // the result is HasCredits. With 0 credits and the toggle off, a non-premium user
                // gets NoCreditsFree and any other user gets NoCreditsPremium.
                var hasCredits = result.CurrentCredits > 0 || FeatureToggleManager.Instance.IsFeatureEnabled("UnlimitedAICredits");

                State = hasCredits
                    ? StoryEditIntroPopupState.HasCredits
                    : (IsFreeUser
                        ? StoryEditIntroPopupState.NoCreditsFree
                        : StoryEditIntroPopupState.NoCreditsPremium);
            }
            catch
            {
                // Any error from the credits request or the toggle lookup leaves the popup in
                // ErrorToDismiss.
                State = StoryEditIntroPopupState.ErrorToDismiss;
            }
        }

        private void PrimaryButtonCommand_Execute()
        {
            switch (State)
            {
                case StoryEditIntroPopupState.HasCredits:
                    TrackUIAction("Generate Report");
                    // GenerateAsync is not awaited. It handles its own errors by changing State,
                    // and IsGenerating blocks repeat clicks meanwhile.
                    GenerateAsync();
                    break;
                case StoryEditIntroPopupState.NoCreditsFree:
                    TrackUIAction("Upgrade");
                    // Requests the purchase and then dismisses the popup.
                    PurchaseHelper.RequestPurchase(ProductMetricsLocation.Spotlight, null, null, null);
                    Dismissed?.Invoke(this, EventArgs.Empty);
                    break;
                case StoryEditIntroPopupState.NoCreditsPremium:
                    GetCredits();
                    break;
                case StoryEditIntroPopupState.TryAgain:
                    TrackUIAction("Try Again");
                    break;
                case StoryEditIntroPopupState.ErrorToDismiss:
                case StoryEditIntroPopupState.EmptyDocument:
                    Dismissed?.Invoke(this, EventArgs.Empty);
                    break;
                default:
                    // Reached in CheckingDocument and CheckingCredits, which have no primary
                    // label.
                    throw new InvalidOperationException();
            }
        }

        private bool PrimaryButtonCommand_CanExecute() => !IsGenerating;

        private void SecondaryButtonCommand_Execute()
        {
            switch (State)
            {
                case StoryEditIntroPopupState.NoCreditsFree:
                    GetCredits();
                    break;
                case StoryEditIntroPopupState.HasCredits:
                case StoryEditIntroPopupState.NoCreditsPremium:
                case StoryEditIntroPopupState.TryAgain:
                    TrackUIAction("Go Back");
                    Dismissed?.Invoke(this, EventArgs.Empty);
                    break;
                default:
                    // Reached in states with no secondary label: CheckingDocument,
                    // CheckingCredits, EmptyDocument and ErrorToDismiss.
                    throw new InvalidOperationException();
            }
        }

        private bool SecondaryButtonCommand_CanExecute() => !IsGenerating;

        protected abstract Task GenerateAsyncCore(DocumentInfo document);

        private async Task GenerateAsync()
        {
            IsGenerating = true;

            try
            {
                // The document is fetched again rather than reused from InitializeAsync, so its
                // current text is what gets checked and sent.
                var doc = await _documentProvider.GetDocumentAsync().WithUIContext();
                // The run is recorded before the emptiness check, so runs on an emptied document
                // are still counted.
                AppInsights.TrackRunReport(MetricsLocation, MetricsReportId, doc.WordCount);
                if (string.IsNullOrWhiteSpace(doc.Text))
                {
                    State = StoryEditIntroPopupState.EmptyDocument;
                    return;
                }

                await GenerateAsyncCore(doc).WithUIContext();
                // Raised only when GenerateAsyncCore completes without throwing.
                GenerationStarted?.Invoke(this, EventArgs.Empty);
            }
            catch (ApiException ex) when (ex.ErrorCode == 402)
            {
                // A 402 (Payment Required) error from the API is treated as lacking credits. It
                // shows the no-credits state for the user's tier instead of the generic error.
                State = IsFreeUser
                    ? StoryEditIntroPopupState.NoCreditsFree
                    : StoryEditIntroPopupState.NoCreditsPremium;
            }
            catch
            {
                State = StoryEditIntroPopupState.ErrorToDismiss;
            }
            finally
            {
                // Runs on every path, including the early empty-document return, so the commands
                // are re-enabled.
                IsGenerating = false;
            }
        }

        private void GetCredits()
        {
            // Used by the premium primary button and the free secondary button. It opens the
            // subscription URL from a new PritenoService instance, then dismisses the popup.
            TrackUIAction("Get More");

            var purchase = new PritenoService.PritenoService();
            System.Diagnostics.Process.Start(purchase.SubscriptionInfoUrl);

            Dismissed?.Invoke(this, EventArgs.Empty);
        }
    }
}

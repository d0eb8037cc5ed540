/*
 * Holds the display state of one goal, identified by a fixed GoalId, for data binding. Callers set
 * the plain properties, and each setter ignores unchanged values and then raises its own change
 * plus those of the derived properties that read it (ShowScore, ShowDescription,
 * HelpButtonToolTip, PremiumRequired, CanViewReport, HasHelp, HasHint, NameToolTip). Three lazily
 * created commands act on that state. Help asks the realtime API for a help page and shows it
 * through the user-interaction service. View-report raises RequestViewReport with ReportNames.
 * Alert starts AlertLink as a process.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MelmeFen.Realtime;
using MelmeFen.UserInteractions;
using MelmeFen.Utils;
using MelmeFen.ViewModels;

namespace BrideDor.ViewModels.Goals
{
    public class GoalViewModel : ObservableObject
    {
        /// <summary>
        /// Supplies the permission checked by CanViewReport and shows the help popup.
        /// </summary>
        private readonly IUserInteractions _interactions;
        /// <summary>
        /// Used only by ShowHelp to fetch the help page for HelpId.
        /// </summary>
        private readonly IRealtimeApi _api;

        public GoalViewModel(long goalId, IUserInteractions interactions, IRealtimeApi api)
        {
            GoalId = goalId;
            // Both services are required; null for either throws before any state is set.
            _interactions = interactions ?? throw new ArgumentNullException(nameof(interactions));
            _api = api ?? throw new ArgumentNullException(nameof(api));
        }

        private string _displayName;
        public string DisplayName
        {
            get => _displayName;
            set
            {
                // Ordinal comparison, and null equals null, so repeating the same value, including
                // null, raises nothing.
                if (string.Equals(_displayName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _displayName = value;
                // NameToolTip is built from DisplayName, so it must be re-read too.
                RaisePropertyChanged(nameof(NameToolTip));
                RaisePropertyChanged(nameof(DisplayName));
            }
        }

        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }
                _description = value;
                // Description feeds ShowDescription, which in turn feeds HelpButtonToolTip.
                RaisePropertyChanged(nameof(ShowDescription));
                RaisePropertyChanged(nameof(HelpButtonToolTip));
                RaisePropertyChanged(nameof(Description));
            }
        }

        private string _hint;
        public string Hint
        {
            get => _hint;
            set
            {
                if (string.Equals(_hint, value, StringComparison.Ordinal))
                {
                    return;
                }
                _hint = value;
                // HasHint is derived from Hint.
                RaisePropertyChanged(nameof(HasHint));
                RaisePropertyChanged(nameof(Hint));
            }
        }

        private string _targetAreaTooltip;
        public string TargetAreaTooltip
        {
            get => _targetAreaTooltip;
            set
            {
                if (string.Equals(_targetAreaTooltip, value, StringComparison.Ordinal))
                {
                    return;
                }

                _targetAreaTooltip = value;
                RaisePropertyChanged(nameof(TargetAreaTooltip));
            }
        }

        private bool _isAchieved;
        public bool IsAchieved
        {
            get => _isAchieved;
            set
            {
                if (_isAchieved == value)
                {
                    return;
                }

                _isAchieved = value;
                // Achieving the goal hides the description and so changes the help tooltip.
                RaisePropertyChanged(nameof(ShowDescription));
                RaisePropertyChanged(nameof(HelpButtonToolTip));
                RaisePropertyChanged(nameof(IsAchieved));
            }
        }

        public long GoalId { get; }

        private double _scaledUpperBound;
        public double ScaledUpperBound
        {
            get => _scaledUpperBound;
            set
            {
                // Exact double equality; NaN never equals itself, so assigning NaN raises a
                // notification every time. The same holds for the other scaled values below.
                if (_scaledUpperBound == value)
                {
                    return;
                }

                _scaledUpperBound = value;
                RaisePropertyChanged(nameof(ScaledUpperBound));
            }
        }

        private double _scaledLowerBound;
        public double ScaledLowerBound
        {
            get => _scaledLowerBound;
            set
            {
                if (_scaledLowerBound == value)
                {
                    return;
                }

                _scaledLowerBound = value;
                RaisePropertyChanged(nameof(ScaledLowerBound));
            }
        }

        private double _scaledUpperCloseBound;
        public double ScaledUpperCloseBound
        {
            get => _scaledUpperCloseBound;
            set
            {
                if (_scaledUpperCloseBound == value)
                {
                    return;
                }

                _scaledUpperCloseBound = value;
                RaisePropertyChanged(nameof(ScaledUpperCloseBound));
            }
        }

        private double _scaledLowerCloseBound;
        public double ScaledLowerCloseBound
        {
            get => _scaledLowerCloseBound;
            set
            {
                if (_scaledLowerCloseBound == value)
                {
                    return;
                }

                _scaledLowerCloseBound = value;
                RaisePropertyChanged(nameof(ScaledLowerCloseBound));
            }
        }

        private bool _isClose;
        public bool IsClose
        {
            get => _isClose;
            set
            {
                if (_isClose == value)
                {
                    return;
                }

                _isClose = value;
                RaisePropertyChanged(nameof(IsClose));
            }
        }

        private double _scaledValue;
        public double ScaledValue
        {
            get => _scaledValue;
            set
            {
                if (_scaledValue == value)
                {
                    return;
                }

                _scaledValue = value;
                RaisePropertyChanged(nameof(ScaledValue));
            }
        }

        private string _displayValue;
        public string DisplayValue
        {
            get => _displayValue;
            set
            {
                if (string.Equals(_displayValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                _displayValue = value;
                RaisePropertyChanged(nameof(DisplayValue));
            }
        }

        private string _displayValueLowerBound;
        public string DisplayValueLowerBound
        {
            get => _displayValueLowerBound;
            set
            {
                if (string.Equals(_displayValueLowerBound, value, StringComparison.Ordinal))
                {
                    return;
                }
                _displayValueLowerBound = value;
                RaisePropertyChanged(nameof(DisplayValueLowerBound));
            }
        }

        private string _displayValueUpperBound;
        public string DisplayValueUpperBound
        {
            get => _displayValueUpperBound;
            set
            {
                if (string.Equals(_displayValueUpperBound, value, StringComparison.Ordinal))
                {
                    return;
                }
                _displayValueUpperBound = value;
                RaisePropertyChanged(nameof(DisplayValueUpperBound));
            }
        }

        private long? _helpId;

        public long? HelpId
        {
            get => _helpId;
            set
            {
                // Lifted nullable comparison: null to null returns early, and null to a number
                // counts as a change.
                if (HelpId == value)
                {
                    return;
                }

                _helpId = value;
                // HasHelp drives the command's CanExecute, so the command is raised too and
                // bindings re-query it.
                RaisePropertyChanged(nameof(HelpCommand));
                RaisePropertyChanged(nameof(HasHelp));
                RaisePropertyChanged(nameof(HelpId));
            }
        }

        private int? _priority;

        public int? Priority
        {
            get => _priority;
            set
            {
                // Same nullable comparison as HelpId: assigning null twice raises nothing.
                if (Priority == value)
                {
                    return;
                }

                _priority = value;
                RaisePropertyChanged(nameof(Priority));
            }
        }

        private string _reportNames;
        public string ReportNames
        {
            get => _reportNames;
            set
            {
                if (string.Equals(_reportNames, value, StringComparison.Ordinal))
                {
                    return;
                }

                _reportNames = value;
                // CanViewReport needs a non-empty ReportNames, so the command and its flag are
                // raised with it.
                RaisePropertyChanged(nameof(ViewReportCommand));
                RaisePropertyChanged(nameof(CanViewReport));
                RaisePropertyChanged(nameof(ReportNames));
            }
        }

        private string _alertText;
        public string AlertText
        {
            get => _alertText;
            set
            {
                if (string.Equals(_alertText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _alertText = value;
                RaisePropertyChanged(nameof(AlertText));
            }
        }

        private string _alertLink;
        public string AlertLink
        {
            get => _alertLink;
            set
            {
                if (string.Equals(_alertLink, value, StringComparison.Ordinal))
                {
                    return;
                }

                _alertLink = value;
                // The alert command reads AlertLink when it runs, so its binding is refreshed.
                RaisePropertyChanged(nameof(AlertCommand));
                RaisePropertyChanged(nameof(AlertLink));
            }
        }

        private bool _alertCanShowAnyway;
        public bool AlertCanShowAnyway
        {
            get => _alertCanShowAnyway;
            set
            {
                if (_alertCanShowAnyway == value)
                {
                    return;
                }

                _alertCanShowAnyway = value;
                // ShowScore depends on this flag, and ShowDescription and HelpButtonToolTip depend
                // on ShowScore.
                RaisePropertyChanged(nameof(ShowScore));
                RaisePropertyChanged(nameof(ShowDescription));
                RaisePropertyChanged(nameof(HelpButtonToolTip));
                RaisePropertyChanged(nameof(AlertCanShowAnyway));
            }
        }

        private bool _showAlert;
        public bool ShowAlert
        {
            get => _showAlert;
            set
            {
                if (_showAlert == value)
                {
                    return;
                }

                _showAlert = value;
                RaisePropertyChanged(nameof(ShowScore));
                RaisePropertyChanged(nameof(ShowDescription));
                RaisePropertyChanged(nameof(HelpButtonToolTip));
                // Besides the ShowScore chain, ShowAlert is half of PremiumRequired.
                RaisePropertyChanged(nameof(PremiumRequired));
                RaisePropertyChanged(nameof(ShowAlert));
            }
        }

        /// <summary>
        /// The score is hidden only when an alert is showing and does not allow the score anyway.
        /// Example: ShowAlert true with AlertCanShowAnyway false gives false; setting either flag
        /// to favour the score gives true.
        /// </summary>
        public bool ShowScore => !ShowAlert || AlertCanShowAnyway;

        private bool _premiumOnly;
        public bool PremiumOnly
        {
            get => _premiumOnly;
            set
            {
                if (_premiumOnly == value)
                {
                    return;
                }

                _premiumOnly = value;
                RaisePropertyChanged(nameof(PremiumRequired));
                RaisePropertyChanged(nameof(PremiumOnly));
            }
        }

        /// <summary>
        /// True only when the goal is premium-only and an alert is currently shown.
        /// </summary>
        public bool PremiumRequired => PremiumOnly && ShowAlert;
        private ICommand _helpCommand;
        /// <summary>
        /// Created once on first read. The Rect parameter is where the popup is placed, and
        /// CanExecute follows HasHelp, so bound controls are disabled while HelpId is null.
        /// </summary>
        public ICommand HelpCommand => _helpCommand ?? (_helpCommand = new RelayCommand<Rect>(ShowHelp, _ => HasHelp));

        private ICommand _viewReportCommand;
        public ICommand ViewReportCommand => _viewReportCommand ?? (_viewReportCommand = new RelayCommand(ViewReport, () => CanViewReport));

        private ICommand _alertCommand;
        /// <summary>
        /// No CanExecute predicate, so the command is always enabled regardless of AlertLink.
        /// </summary>
        public ICommand AlertCommand => _alertCommand ?? (_alertCommand = new RelayCommand(OnAlert));

        public bool HasHelp => HelpId.HasValue;

        public bool HasHint => !string.IsNullOrEmpty(Hint);

        /// <summary>
        /// Example: Description "Use shorter sentences" with IsAchieved false and ShowScore true
        /// gives true; achieving the goal or hiding the score gives false.
        /// </summary>
        public bool ShowDescription => !string.IsNullOrEmpty(Description) && !IsAchieved && ShowScore;

        /// <summary>
        /// Both the service permission and a non-empty ReportNames are required.
        /// </summary>
        public bool CanViewReport => _interactions.AllowViewReportForGoal && !string.IsNullOrEmpty(ReportNames);

        /// <summary>
        /// Raised only by ViewReport; the subscriber decides how to open the named reports.
        /// </summary>
        public event EventHandler<RequestViewReportEventArgs> RequestViewReport;

        private bool _isGettingHelp;
        /// <summary>
        /// True from the start of a help request until its callback runs; the private setter keeps
        /// outside code from changing it.
        /// </summary>
        public bool IsGettingHelp
        {
            get => _isGettingHelp;
            private set
            {
                if (_isGettingHelp == value)
                {
                    return;
                }

                _isGettingHelp = value;
                RaisePropertyChanged(nameof(HelpCommand));
                RaisePropertyChanged(nameof(IsGettingHelp));
            }
        }

        private void ShowHelp(Rect location)
        {
            // A second request is ignored while one is outstanding.
            if (IsGettingHelp)
            {
                return;
            }

            IsGettingHelp = true;

            // The callback's work is passed to TaskRunner.Instance.BeginInvoke before it touches
            // state or shows the popup.
            _api.GetHelpForErrorQueued(HelpId.Value, (HelpPageViewModel help) =>
            {
                TaskRunner.Instance.BeginInvoke(() =>
                {
                    // Cleared before the null check, so a lookup that returns no page still allows
                    // another attempt.
                    IsGettingHelp = false;

                    if (help != null)
                    {
                        _interactions.HelpPopup(help, location);
                    }

                }, false);
            });
        }

        private void ViewReport()
        {
            // The null-conditional call means nothing happens when no handler is attached.
            RequestViewReport?.Invoke(this, new RequestViewReportEventArgs(ReportNames));
        }

        private void OnAlert()
        {
            // AlertLink is passed as the file name to start.
            System.Diagnostics.Process.Start(AlertLink);
        }

        /// <summary>
        /// Example: DisplayName "Clarity" gives "Clarity: Run the specific report for this goal"; a
        /// null DisplayName leaves the text starting with ": ".
        /// </summary>
        public string NameToolTip => DisplayName + ": Run the specific report for this goal";
        /// <summary>
        /// Example: with ShowDescription true and Description "Too wordy", the result is "Too
        /// wordy\nClick this button to read more."; otherwise only the second sentence.
        /// </summary>
        public string HelpButtonToolTip => (ShowDescription ? Description + "\n" : "") + "Click this button to read more.";

        private string _actionToResolve;
        public string ActionToResolve
        {
            get => _actionToResolve;
            set
            {
                if (string.Equals(_actionToResolve, value, StringComparison.Ordinal))
                {
                    return;
                }

                _actionToResolve = value;
                RaisePropertyChanged(nameof(ActionToResolve));
            }
        }

        private string _comparisonToTarget;
        public string ComparisonToTarget
        {
            get => _comparisonToTarget;
            set
            {
                if (string.Equals(_comparisonToTarget, value, StringComparison.Ordinal))
                {
                    return;
                }

                _comparisonToTarget = value;
                RaisePropertyChanged(nameof(ComparisonToTarget));
            }
        }
    }

    /// <summary>
    /// Carries the ReportNames value read when ViewReport raised the event.
    /// </summary>
    public class RequestViewReportEventArgs
    {
        public RequestViewReportEventArgs(string reportNames)
        {
            ReportNames = reportNames;
        }

        public string ReportNames { get; }
    }
}

/*
 * Keeps a list of goal view models for the selected document type in step with the text statistics
 * of a highlight tag cache, and derives a percentage score and a congratulations banner from that
 * list. Goals are fetched in the background through a SelfCancelRestartOperation when document
 * types load, when the selected type changes or when the service reports refreshed goals. A
 * finished fetch, and every later stats change, runs an evaluation pass under an async lock, and
 * that pass reconciles the list on the UI thread and recomputes the score. Tone goals are
 * evaluated alongside through a second operation. Cleanup detaches the handlers and disposes both
 * operations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using BrideDor.Goals;
using BrideDor.PritenoService;
using BrideDor.Utils;
using BrideDor.ViewModels.DocumentType;
using MelmeFen;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Realtime;
using MelmeFen.Realtime.Scores;
using MelmeFen.Utils;

namespace BrideDor.ViewModels.Goals
{
    public class GoalsViewModel : ViewModelBase
    {
        /// <summary>
        /// This object has two roles: LockAsync keeps evaluation passes from overlapping, and the
        /// object itself is the monitor that collection synchronization and every Goals mutation
        /// lock on.
        /// </summary>
        private readonly AsyncLock _updateLock = new AsyncLock();
        private readonly AnalysisViewModelBase _parent;
        private readonly HighlightTagCache _tagCache;
        private readonly IRealtimeApi _realtimeApi;
        private readonly IDocumentTypeService _documentTypeService;
        private readonly SelfCancelRestartOperation<object> _loadGoals;
        /// <summary>
        /// Null means no goals are loaded for the current document type, and evaluation passes do
        /// nothing while it is null.
        /// </summary>
        private DocumentTypeGoal[] _goals;
        private bool _goalsLoaded;
        /// <summary>
        /// Unrounded percentage, or null while the list is empty; its previous value decides
        /// whether the banner may appear.
        /// </summary>
        private double? _score;
        private int _roundedScore;
        /// <summary>
        /// Lets the banner appear at most once for the life of this instance.
        /// </summary>
        private bool _congratulationsHaveNeverBeenShown = true;
        private bool _showCongratulations;
        private bool _changesLogged;
        private bool _updating;
        private ToneGoalViewModel _toneGoal;
        private readonly ToneGoalEvaluator _toneGoalEvaluator = new ToneGoalEvaluator();
        private readonly SelfCancelRestartOperation<ApiTextStats> _updateTones;
        private bool _hasQueueItems;

        public GoalsViewModel(
            AnalysisViewModelBase parent,
            HighlightTagCache tagCache,
            IRealtimeApi realtimeApi,
            IDocumentTypeService documentTypeService = null)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
            _tagCache = tagCache ?? throw new ArgumentNullException(nameof(tagCache));
            _realtimeApi = realtimeApi ?? throw new ArgumentNullException(nameof(realtimeApi));

            _tagCache.StatsChanged += OnStatsChanged;

            Goals = new ObservableCollection<GoalViewModel>();
            // WPF can enumerate Goals from other threads only while it holds this same lock, which
            // is why every Add, RemoveAt and Clear below takes it.
            BindingOperations.EnableCollectionSynchronization(Goals, _updateLock);
            GoalsView = new ListCollectionView(Goals);

            _loadGoals = new SelfCancelRestartOperation<object>(LoadGoalsImpl);
            _documentTypeService = documentTypeService ?? SimpleIoc.Default.GetInstance<IDocumentTypeService>();
            _documentTypeService.GoalsRefreshed += DocumentTypeService_GoalsRefreshed;
            _updateTones = new SelfCancelRestartOperation<ApiTextStats>(UpdateTones);

            HideCongratulationsCommand = new RelayCommand(() => ShowCongratulations = false);

            // With the list still empty this sets the score to null and Score to 0, and it hides
            // the banner.
            UpdateScore();

            DocumentTypesVM = parent.DocumentTypesVM;
            DocumentTypesVM.DocumentTypesLoaded += OnDocumentTypesLoaded;
            DocumentTypesVM.SelectedDocumentTypeChanged += OnDocumentTypeChanged;

            AuthenticationService.Current.User.IsPremiumChanged += OnUserIsPremiumChanged;

            // Loading starts here only if the types are already present; otherwise
            // OnDocumentTypesLoaded starts it.
            if (!DocumentTypesVM.DocumentTypes.IsEmpty)
            {
                _loadGoals.Start(null);
            }
        }

        public DocumentTypesViewModel DocumentTypesVM { get; }

        public ICollectionView GoalsView { get; }

        public int Score
        {
            get => _roundedScore;
            private set
            {
                if (_roundedScore == value)
                {
                    return;
                }

                _roundedScore = value;
                // CongratulationsContent embeds Score, so both are raised together.
                RaisePropertyChanged(nameof(CongratulationsContent));
                RaisePropertyChanged(nameof(Score));
            }
        }

        public bool ShowCongratulations
        {
            get => _showCongratulations;
            private set
            {
                if (_showCongratulations == value)
                {
                    return;
                }

                _showCongratulations = value;
                RaisePropertyChanged(nameof(ShowCongratulations));
            }
        }

        public string CongratulationsContent => $"You’ve achieved {Score}% of the goals for this doc.";

        public ToneGoalViewModel ToneGoal
        {
            get => _toneGoal;
            private set
            {
                if (Equals(_toneGoal, value))
                {
                    return;
                }

                _toneGoal = value;
                RaisePropertyChanged(nameof(ToneGoal));
            }
        }

        public ICommand HideCongratulationsCommand { get; }

        public string NoVisibleText
        {
            get
            {
                // Shows "Processing..." until all blocks have been checked, goals have loaded, no
                // evaluation pass is running and the tag cache has no pending stats change.
                return !_changesLogged || !_goalsLoaded || _updating || _tagCache.StatsChangedPending
                    ? "Processing..."
                    : "Goals shows you where your writing could be better.";
            }
        }

        private bool HasQueueItems
        {
            get => _hasQueueItems;
            set
            {
                if (_hasQueueItems == value)
                {
                    return;
                }

                _hasQueueItems = value;
                RaisePropertyChanged(nameof(HasQueueItems));
            }
        }

        private ObservableCollection<GoalViewModel> Goals { get; }

        public void AllBlocksChecked()
        {
            _changesLogged = true;
            RaisePropertyChanged(nameof(NoVisibleText));
        }

        public override void Cleanup()
        {
            AuthenticationService.Current.User.IsPremiumChanged -= OnUserIsPremiumChanged;
            _tagCache.StatsChanged -= OnStatsChanged;
            _documentTypeService.GoalsRefreshed -= DocumentTypeService_GoalsRefreshed;
            DocumentTypesVM.DocumentTypesLoaded -= OnDocumentTypesLoaded;
            DocumentTypesVM.SelectedDocumentTypeChanged -= OnDocumentTypeChanged;
            _loadGoals.Dispose();
            _updateTones.Dispose();

            base.Cleanup();
        }

        private async Task LoadGoalsImpl(object obj, CancellationToken cancellationToken)
        {
            // The fetch and the sort run off the UI thread.
            await ThreadSwitcher.ResumeBackground();

            // With no selected type, or a null Id, nothing is fetched and the loaded flag keeps
            // its previous value.
            if (DocumentTypesVM.SelectedDocumentType?.Id is long documentTypeId)
            {
                var goals = await _documentTypeService.GetGoalsAsync(documentTypeId);
                goals = goals.OrderBy(x => x.Priority).ThenBy(x => x.DisplayName).ToList();

                // Cancellation is checked both before and after the switch to the UI thread, so a
                // restart during either await discards this older result instead of overwriting
                // newer goals.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await ThreadSwitcher.ResumeForeground(DispatcherPriority.Normal);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                _goals = goals.ToArray();
                _goalsLoaded = true;
                RaisePropertyChanged(nameof(NoVisibleText));

                UpdateEvaluations();
            }
        }

        private void DocumentTypeService_GoalsRefreshed(object sender, EventArgs e)
        {
            _loadGoals.Start(null);
        }

        private void OnStatsChanged(object sender, StatsChangedEventArgs e)
        {
            UpdateEvaluations();
        }

        /// <summary>
        /// Takes a snapshot of the stats, evaluates the goals on a background thread and starts the
        /// tone update, then applies the results on the UI thread. The async lock stays held across
        /// the thread switch, so one pass finishes applying before the next one begins.
        /// </summary>
        private async void UpdateEvaluations()
        {
            await ThreadSwitcher.ResumeBackground();
            using (await _updateLock.LockAsync())
            {
                if (_goals is DocumentTypeGoal[] goals)
                {
                    var stats = _tagCache.GetTextStats();
                    SetUpdating(true);
                    try
                    {
                        var evaluations = GoalsEvaluator.UpdateFromStats(goals, stats);
                        _updateTones.Start(stats);

                        await ThreadSwitcher.ResumeForeground(DispatcherPriority.Normal);

                        // If the document-level stats are empty, the list is cleared and the score
                        // reset instead of applying the evaluations.
                        if (stats.ForDocument.Count > 0)
                        {
                            if (goals != null)
                            {
                                ApplyEvaluations(evaluations);
                            }
                        }
                        else
                        {
                            lock (_updateLock)
                            {
                                Goals.Clear();
                            }

                            UpdateScore();
                        }
                    }
                    finally
                    {
                        // Runs even when evaluation throws, so NoVisibleText does not stay on
                        // "Processing...".
                        SetUpdating(false);
                    }
                }
            }
        }

        private void SetUpdating(bool value)
        {
            if (_updating != value)
            {
                _updating = value;
                RaisePropertyChanged(nameof(NoVisibleText));
            }
        }

        /// <summary>
        /// Reuses an existing view model when its goal id matches, so bound instances persist. New
        /// goals get a subscribed view model appended, and any entry that no evaluation touched is
        /// removed. For example, with goals 1, 2 and 3 shown and evaluations for 2 and 4, goal 2 is
        /// updated, 4 is added, and 1 and 3 are removed.
        /// </summary>
        private void ApplyEvaluations(List<GoalEvaluation> evaluations)
        {
            // An unknown premium state counts as not premium here.
            var isPremium = AuthenticationService.Current.User.IsPremium ?? false;
            var updatedGoals = new List<GoalViewModel>();
            foreach (var eval in evaluations)
            {
                var goal = Goals.FirstOrDefault(x => x.GoalId == eval.Goal.Id);
                if (goal == null)
                {
                    goal = new GoalViewModel(eval.Goal.Id, _parent.Interactions, _realtimeApi);
                    goal.RequestViewReport += OnRequestViewReport;
                    lock (_updateLock)
                    {
                        Goals.Add(goal);
                    }
                }

                goal.DisplayValue = eval.DisplayValue;
                goal.DisplayValueLowerBound = eval.DisplayValueLowerBound;
                goal.DisplayValueUpperBound = eval.DisplayValueUpperBound;
                goal.IsAchieved = eval.IsAchieved;
                goal.DisplayName = eval.DisplayName;
                goal.Description = eval.Description;
                goal.ScaledUpperBound = eval.ScaledUpperBound;
                goal.ScaledLowerBound = eval.ScaledLowerBound;
                goal.ScaledUpperCloseBound = eval.ScaledUpperCloseBound;
                goal.ScaledLowerCloseBound = eval.ScaledLowerCloseBound;
                goal.IsClose = eval.IsClose;
                goal.ScaledValue = eval.ScaledValue;
                goal.HelpId = eval.Goal.HelpId;
                goal.Priority = eval.Goal.Priority;
                goal.ReportNames = eval.Goal.ReportNames;
                goal.AlertText = eval.Goal.AlertText;
                goal.AlertLink = eval.Goal.AlertLink;
                goal.AlertCanShowAnyway = eval.Goal.AlertCanShowAnyway;
                // Marks a premium-only goal whose alert depends only on the user's premium state;
                // OnUserIsPremiumChanged later refreshes these alerts.
                if (eval.Goal.AlertStat == "PremiumUser")
                {
                    goal.PremiumOnly = true;
                    goal.ShowAlert = !isPremium;
                }
                else
                {
                    goal.ShowAlert = eval.NeedsAlert;
                }

                goal.ActionToResolve = eval.GetActionToResolve();
                goal.ComparisonToTarget = eval.GetComparisonToTarget(false);
                updatedGoals.Add(goal);
            }

            // The loop walks backwards so that RemoveAt does not shift the indexes it has not
            // visited yet.
            for (var n = Goals.Count - 1; n >= 0; --n)
            {
                if (!updatedGoals.Contains(Goals[n]))
                {
                    lock (_updateLock)
                    {
                        Goals.RemoveAt(n);
                    }
                }
            }

            UpdateScore();
        }

        private void OnRequestViewReport(object sender, RequestViewReportEventArgs e)
        {
            RequestViewReport?.Invoke(this, e);
        }

        public event EventHandler<RequestViewReportEventArgs> RequestViewReport;

        private void OnDocumentTypesLoaded(object sender, EventArgs e)
        {
            if (_goals == null)
            {
                _loadGoals.Start(null);
            }
        }

        /// <summary>
        /// A null new value is ignored. Switching between two different ids clears the list and
        /// score at once so that old goals are not scored against the new type. Any non-null new
        /// value, including a first selection or the same id, starts a reload.
        /// </summary>
        private void OnDocumentTypeChanged(object sender, DocumentTypeChangedEventArgs e)
        {
            var oldValue = e.OldValue;
            var newValue = e.NewValue;
            if (newValue != null)
            {
                if (oldValue != null)
                {
                    if (oldValue.Id != newValue.Id)
                    {
                        _goals = null;
                        lock (_updateLock)
                        {
                            Goals.Clear();
                        }

                        UpdateScore();
                    }
                }

                _loadGoals.Start(null);
            }
        }

        private void OnUserIsPremiumChanged(object sender, IsPremiumChangedEventArgs e)
        {
            foreach (var goal in Goals.Where(g => g.PremiumOnly))
            {
                // A null NewValue negates to null, and the fallback then shows the alert, so an
                // unknown premium state is treated like a non-premium user.
                goal.ShowAlert = !e.NewValue ?? true;
            }
        }

        /// <summary>
        /// Computes the percentage of achieved goals; the IsEmpty check avoids dividing by zero.
        /// For example, 7 of 8 achieved gives 87.5, and Score becomes 87 because the cast
        /// truncates.
        /// </summary>
        private void UpdateScore()
        {
            var oldScore = _score;
            if (!GoalsView.IsEmpty)
            {
                _score = Goals.Count(g => g.IsAchieved) / (double) Goals.Count * 100;
            }
            else
            {
                _score = null;
            }

            Score = (int) (_score ?? 0);

            UpdateCongratulationsVisibility(oldScore);
        }

        /// <summary>
        /// The banner opens only when the score crosses 90 from a lower, non-null value, and only
        /// once. For example, 85 to 92 shows it, while null to 95 does not because the lifted
        /// comparison with null is false. Any score below 90, or null, hides it.
        /// </summary>
        private void UpdateCongratulationsVisibility(double? oldScore)
        {
            if (_score >= 90)
            {
                if (oldScore < 90 && _congratulationsHaveNeverBeenShown)
                {
                    _congratulationsHaveNeverBeenShown = false;
                    ShowCongratulations = true;
                }
            }
            else
            {
                ShowCongratulations = false;
            }
        }

        /// <summary>
        /// Skipped while the queue reports items. An evaluator exception leaves ToneGoal unchanged.
        /// A non-empty result creates or reuses ToneGoal, and an empty one removes it.
        /// </summary>
        private async Task UpdateTones(ApiTextStats stats, CancellationToken ct)
        {
            if (HasQueueItems)
            {
                return;
            }

            IReadOnlyList<string> tones;
            try
            {
                tones = await _toneGoalEvaluator.EvaluateAsync(stats, ct);
            }
            catch (Exception)
            {
                return;
            }

            if (ct.IsCancellationRequested)
            {
                return;
            }

            await ThreadSwitcher.ResumeForeground(DispatcherPriority.Normal);
            if (ct.IsCancellationRequested)
            {
                return;
            }

            if (tones.Count > 0)
            {
                if (ToneGoal == null)
                {
                    ToneGoal = new ToneGoalViewModel();
                }

                ToneGoal.SetTones(tones, DocumentTypesVM.SelectedDocumentType?.Id);
            }
            else
            {
                ToneGoal = null;
            }
        }

        /// <summary>
        /// Later tone updates skip themselves while this flag is set, and an existing tone goal is
        /// told as well.
        /// </summary>
        internal void NotifyQueueBusy()
        {
            HasQueueItems = true;
            ToneGoal?.NotifyQueueBusy();
        }

        internal void NotifyQueueEmpty()
        {
            HasQueueItems = false;
        }
    }
}

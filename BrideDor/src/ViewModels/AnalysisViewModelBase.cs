/*
 * Coordinates grammar and style analysis of one editor document, in two modes: a blocking
 * whole-document analysis that fills a sidebar, and realtime checking that marks tags as the user
 * edits. Analyze pulls the document text on the text thread, sends it through GetEditsAsync to the
 * text service, and turns the returned tags into highlights through the shared HighlightTagCache
 * and a rebuilt SidebarVM. StartRealtimeChecking instead creates a RealtimeGrammarChecker, a
 * RealtimeViewModel and a GoalsViewModel, wires their events, and StopRealtimeChecking unwires and
 * disposes them in reverse. SetCurrentPosition and SetCurrentEdit map the caret to the tag under
 * it, whichever mode is active, and manage its strong marking and scrolling. The document type
 * chosen in DocumentTypesVM feeds WritingStyle and DocumentType, which the nested DocumentSettings
 * mirrors for the realtime checker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using TelroRia.SDK.Client;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using BrideDor.Goals;
using BrideDor.PwaService;
using BrideDor.Realtime;
using BrideDor.Resources;
using BrideDor.Utils;
using BrideDor.ViewModels.DocumentType;
using BrideDor.ViewModels.Goals;
using BrideDor.ViewModels.Realtime;
using BrideDor.ViewModels.Sidebar;
using BrideDor.ViewModels.WordCloud;
using PRITENOOfficeMonitor;
using MelmeFen;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.UserInteractions;
using MelmeFen.Utils;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.ViewModels.Tags;
using PRITENOTextObjectModel;
using TelroRia.SDK.Model;
using PRITENOServiceShared;

namespace BrideDor.ViewModels 
{
    /// <summary>
    /// Abstract base for the editor-specific analysis view models; subclasses supply the dirty
    /// checker and the document type load and save, and may override the tag cache, interactions,
    /// default language and the email flag.
    /// </summary>
    public abstract class AnalysisViewModelBase : ViewModelBase, ITagsParent, IDisposable, IAnalysisContext
    {
        private string _selectedSuggestion;

        private static int _vmInstances;

        #region Properties

        /// <summary>
        /// Captured once at construction, so sign-out handling and the user passed to the tag cache
        /// refer to the service current at that moment.
        /// </summary>
        private readonly AuthenticationService _authService = AuthenticationService.Current;

        /// <summary>
        /// Tags from the last blocking analysis; DisposeTags disposes each one and sets the list to
        /// null, so readers use null-conditional access.
        /// </summary>
        private List<DocTagViewModel> _sdkTags = new List<DocTagViewModel>();
        /// <summary>
        /// Only OnInForeground counts as RealtimeEnabled; Paused keeps the checker alive but
        /// reports realtime as disabled to SetCurrentPosition and UnMarkCurrentTags.
        /// </summary>
        private RealtimeStatus _realtimeStatus = RealtimeStatus.Off;
        private RealtimeViewModel _realtimeViewModel;
        /// <summary>
        /// Coalesces the processing of queued changed paragraphs so rapid caret moves over dirty
        /// text trigger one processing pass per 500 ms quiet period.
        /// </summary>
        private readonly Debouncer _updateCurrentDebouncer = new Debouncer();
        private bool _canSdkReportCancel;
        private SidebarViewModel _sidebarViewModel;
        private SettingsWordCloud.RegenState _currentWordCloudRegenState;
        private ICommand _cmdCancelCurrentOperation;
        private RealtimeGrammarChecker _realtimeChecker;
        private readonly RealtimeApi _realtimeApi;
        /// <summary>
        /// Cached start task, so repeated StartRealtimeChecking calls share one start; cleared on
        /// cancel, on a declined long-document prompt and by StopRealtimeChecking.
        /// </summary>
        private Task<bool> _startRealtimeCheckingTask;
        private readonly Action _forceRedraw;
        private readonly IOverlaidWindow _window;
        private bool _inProgress;
        private readonly bool _canScrollIntoView;
        private readonly IUserInteractions _userInteractions;
        private ITag _currentTag;
        private PwaSettings _globalSettings;
        private IPwaService _pwaService;
        /// <summary>
        /// When tracking is turned off the three positions below are reset to -1, which is their
        /// "unknown" value from the start.
        /// </summary>
        private bool _selectionChangeTracking;
        private int _selectionStart = -1;
        private int _currentParagraphEnd = -1;
        private int _documentEnd = -1;
        private readonly string _documentName;
        private readonly string _appName;
        private readonly bool _adjustTagPositions;
        /// <summary>
        /// Used by the default CreateInteractions; when left null, the base CreateInteractions
        /// throws unless a subclass overrides it.
        /// </summary>
        private readonly Func<AnalysisViewModelBase, IUserInteractions> _userInteractionsFactory;
        /// <summary>
        /// Decides whether the text under the caret has changed since it was last checked, which
        /// drives requeuing in realtime mode and redraws in both modes.
        /// </summary>
        private readonly IEditorDirtyChecker _editorDirtyChecker;
        private readonly DocumentSettings _documentSettings;
        private DocumentTypeData _documentTypeData;
        private GoalsViewModel _viewModel;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Order matters: the realtime API and the settings must exist before the tag cache and
        /// document type view model, and CreateInteractions and CreateEditorDirtyChecker are
        /// virtual calls made before subclass constructors have run, so overrides must not rely on
        /// subclass fields.
        /// </summary>
        protected AnalysisViewModelBase(PwaSettings settings, IPwaService pwaService, Action forceRedraw, IOverlaidWindow window,
            bool canScrollIntoView, string documentName, string appName, bool adjustTagPositions, Func<AnalysisViewModelBase, IUserInteractions> userInteractionsFactory = null)
        {
            GlobalSettings = settings;
            PwaService = pwaService;

            _forceRedraw = forceRedraw;
            _window = window;
            _canScrollIntoView = canScrollIntoView;
            _documentName = documentName;
            _appName = appName;
            _adjustTagPositions = adjustTagPositions;
            _userInteractionsFactory = userInteractionsFactory;
            _realtimeApi = new RealtimeApi(_appName, false);
            // The default implementation invokes the factory with this partly constructed
            // instance.
            _userInteractions = CreateInteractions(window);
            _editorDirtyChecker = CreateEditorDirtyChecker(window);
            // DocumentSettings reads WritingStyle and DocumentType right away; with no document
            // type data yet, it takes the style from PwaSettings.Instance and a null document
            // type.
            _documentSettings = new DocumentSettings(this);
            lock (this)
            {
                _vmInstances++;
                if (_vmInstances == 2)
                {
                    Console.WriteLine("");
                }
            }
            // The cache's StatsChanged only refreshes RealtimeVM, which stays null until realtime
            // starts, so the handler uses a null-conditional call.
            TagCache = CreateTagCache(_canScrollIntoView, _window.CanGetRangeEndpoints, _authService.User);
            TagCache.StatsChanged += RealtimeTagsChanged;
            // These subscriptions are removed again in Dispose; without that, the long-lived auth
            // service would keep this view model reachable.
            _authService.SignedOut += OnSignedOut;
            DocumentTypesVM = new DocumentTypesViewModel(this, null);
            DocumentTypesVM.SelectedDocumentTypeChanged += OnSelectedDocumentTypeChanged;
        }

        /// <summary>
        /// Called from the base constructor, before the derived constructor body runs.
        /// </summary>
        protected abstract IEditorDirtyChecker CreateEditorDirtyChecker(IOverlaidWindow window);

        public virtual ApiLanguageEnum DefaultAnalysisLanguage => ApiLanguageEnum.En;

        public string SelectedSuggestion
        {
            get => _selectedSuggestion;
            set
            {
                // Ordinal comparison so only a real text change raises the notification; null and
                // null count as equal.
                if (string.Equals(_selectedSuggestion, value, StringComparison.Ordinal)) return;
                _selectedSuggestion = value;
                RaisePropertyChanged("SelectedSuggestion");
            }
        }

        public HighlightTagCache TagCache { get; }

        /// <summary>
        /// Called from the constructor; an override receives the user but the base version ignores
        /// it.
        /// </summary>
        protected virtual HighlightTagCache CreateTagCache(bool canScrollIntoView, bool canGetDistanceBetweenRangeEndpoints, IUser user)
        {
            return new HighlightTagCache(canScrollIntoView, canGetDistanceBetweenRangeEndpoints, this);
        }

        #region Interactions

        public IUserInteractions Interactions => _userInteractions;

        /// <summary>
        /// Requires a non-null factory unless overridden; Invoke on null throws
        /// NullReferenceException during construction.
        /// </summary>
        protected virtual IUserInteractions CreateInteractions(IOverlaidWindow window) => _userInteractionsFactory.Invoke(this);

        #endregion


        public IOverlaidWindow Window => _window;

        public bool InProgress
        {
            get => _inProgress;
            set
            {
                if (value != _inProgress)
                {
                    _inProgress = value;
                    RaisePropertyChanged("InProgress");
                }
            }
        }

        /// <summary>
        /// Exists only while realtime checking runs; created in StartRealtimeCheckingImpl and set
        /// back to null by StopRealtimeChecking.
        /// </summary>
        public RealtimeViewModel RealtimeVM
        {
            get => _realtimeViewModel;
            private set
            {
                if (Equals(_realtimeViewModel, value)) return;
                _realtimeViewModel = value;
                RaisePropertyChanged("RealtimeVM");
            }
        }

        /// <summary>
        /// All reads and marks of document ranges go through this runner, and SetCurrentEdit
        /// verifies it is on that runner's thread.
        /// </summary>
        public ITaskRunner TextTaskRunner => _window.TextTaskRunner;

        /// <summary>
        /// Picks the realtime tag under the caret, makes it current, and returns it only if its
        /// range is unchanged; if the text under the caret is dirty it also queues that paragraph
        /// for a recheck.
        /// </summary>
        private DocTagViewModel SetCurrentPositionForRealtime(IOfficeRange current, bool bringIntoView = true)
        {
            // The filter is wrapped in try/catch because a tag or range may be disposed while it
            // is inspected; any exception just excludes that tag. At most two candidates are kept,
            // enough to detect the adjacent pair below.
            var visibleTags = RealtimeVM.VisibleTags.Where(x =>
                    {
                        try
                        {
                            return !x.IsDisposed && !x.Range.IsDisposed && x.IsVisibleOnScreen && x.ShouldBeVisible() && current.InRange(x.Range);
                        }
                        catch
                        {
                            return false;
                        }
                    })
                .OrderByPrecedence()
                .Take(2).ToList();
            // Example: the first-ranked tag spans 10..14 and the second 5..9; 9 + 1 == 10, so the
            // two touch and the caret at 10 fits both. If the current tag is one of them it is
            // kept, avoiding flicker between the two.
            if (CurrentTag is DocTagViewModel cur && visibleTags.Contains(cur) && visibleTags.Count == 2 && visibleTags[1].EndPos + 1 == visibleTags[0].StartPos)
            {
                // Sometimes the "Acronyms" get merged with the "Hidden Gem", in which case 
                //  the cursor will go in between - so we can't tell for sure which one we 
                //  want to show.  In that case, stick with the existing one
                return cur;
            }

            // We want the highest precedence, but if 2 are the same, we want the smaller
            //  (e.g. the "S" in "man'S shoe" suggestion would have a precedence of 3 
            //  for the apostrophe, but we want the "S")
            var currentEdit = visibleTags.FirstOrDefault();
            // Stays null when the chosen tag's range has changed, so the caller gets null for a
            // tag that SetCurrentEdit just removed.
            DocTagViewModel altTag = null;
            // Computed once and passed on, so SetCurrentEdit and the branch below agree on the
            // same answer.
            var hasRangeChanged = currentEdit?.Range?.HasChanged() == true;
            SetCurrentEdit(currentEdit, hasRangeChanged, bringIntoView);
            if (currentEdit != null)
            {
                if (currentEdit.Range != null && hasRangeChanged)
                    SelectedSuggestion = null;
                else
                    altTag = currentEdit;
            }

            // Called even when currentEdit is null, so the realtime view also clears its current
            // item when the caret leaves every tag.
            RealtimeVM.SetCurrent(currentEdit, bringIntoView);
            // The dirty paragraph is queued at once with high priority, but processing waits for
            // the debounce; a checker disposed in between is skipped by the null check inside the
            // callback.
            if (IsCurrentDirty(current))
            {
                try
                {
                    _realtimeChecker.AddQueuedChanged(current.GetParagraphRange(), BlockPriority.HighPriority);
                    // The async lambda is an async void Action; BeginInvoke only starts it, so
                    // exceptions inside it are not observed here.
                    _updateCurrentDebouncer.Debounce(500, a => TextTaskRunner.BeginInvoke(new Action(async () =>
                    {
                        if (_realtimeChecker != null)
                            await _realtimeChecker.ProcessQueuedChangesAsync();
                    })));
                }
                catch
                {
                    // Ignore - may have been disposed
                }

                _forceRedraw.Invoke();
            }

            return altTag;
        }

        /// <summary>
        /// Returns the tag at the caret: through the realtime path when realtime is on, otherwise
        /// from the sidebar's tags. Outside realtime a null caret range or a missing sidebar yields
        /// null with no change.
        /// </summary>
        public DocTagViewModel SetCurrentPosition(IOfficeRange current, bool bringIntoView = true)
        {
            if (!RealtimeEnabled && (current == null || SidebarVM == null))
                return null;

            if (RealtimeEnabled)
            {
                return SetCurrentPositionForRealtime(current, bringIntoView);
            }
            // Among sidebar tags containing the caret, the one starting latest wins, then the
            // shortest. Example: tags 4..20 and 12..15 both contain 13; 12..15 starts later and is
            // chosen.
            var tag = SidebarVM.Items.SelectMany(x => x.SubItems).SelectMany(x => x.Tags)
                .Where(x => !x.IsDisposed && current.InRange(x.Range))
                .OrderByDescending(x => x.StartPos)
                .ThenBy(x => x.EndPos - x.StartPos)
                .FirstOrDefault();

            // Uses the overload that works out whether the range has changed.
            SetCurrentEdit(tag, bringIntoView);

            // The sidebar's tag, not the document tag, is what the caller receives.
            var sidebarTag = SidebarVM?.SetCurrentPosition(tag, null, bringIntoView);
            ForceRedrawIfDirty(current);
            return sidebarTag;
        }

        /// <summary>
        /// Used in blocking mode when it's ok not to have a sidebar loaded for a tag in case it's Realtime mode
        /// </summary>
        public bool CanSetCurrentPosition => RealtimeEnabled || SidebarVM != null;

        /// <summary>
        /// Setting a non-null tag raises OnSelectionChanged; a tag that is not a DocTagViewModel is
        /// passed as null. Clearing to null raises no selection event, only the property change.
        /// </summary>
        public ITag CurrentTag
        {
            get => _currentTag;
            set
            {
                // Reference comparison, so an equal but distinct tag object still counts as a
                // change.
                if (ReferenceEquals(value, _currentTag)) return;
                _currentTag = value;
                if (value != null)
                    OnSelectionChanged?.Invoke(this, value as DocTagViewModel);
                RaisePropertyChanged("CurrentTag");
            }
        }

        private bool IsCurrentDirty(IOfficeRange current)
        {
            return _editorDirtyChecker.IsDirty(current);
        }

        /// <summary>
        /// Redraw only when the dirty checker reports the caret's range as changed, to avoid
        /// redrawing on every caret move.
        /// </summary>
        private void ForceRedrawIfDirty(IOfficeRange current)
        {
            if (IsCurrentDirty(current))
                _forceRedraw.Invoke();
        }

        public void ForceRedraw()
        {
            // to force the missing highlight to go away even if things appear back-in-sync!?
            _forceRedraw?.Invoke();
        }

        /// <summary>
        /// Bound by the UI to show or hide the cancel option; SetLoadingState sets it along with
        /// InProgress.
        /// </summary>
        public bool CanSdkReportCancel
        {
            get => _canSdkReportCancel;

            set
            {
                if (_canSdkReportCancel == value)
                    return;

                _canSdkReportCancel = value;
                RaisePropertyChanged("CanSdkReportCancel");
            }
        }

        /// <summary>
        /// Replacing the list does not dispose the old items; DisposeTags must run first, as
        /// Analyze does.
        /// </summary>
        public List<DocTagViewModel> SdkTags
        {
            get => _sdkTags;
            set
            {
                if (Equals(SdkTags, value)) return;
                _sdkTags = value;
                RaisePropertyChanged("SdkTags");
            }
        }

        /// <summary>
        /// Besides its own change, notifies the two derived properties that read SidebarVM so
        /// bindings to them refresh.
        /// </summary>
        public SidebarViewModel SidebarVM
        {
            get => _sidebarViewModel;
            set
            {
                if (Equals(_sidebarViewModel, value))
                    return;

                _sidebarViewModel = value;
                RaisePropertyChanged("CanSetCurrentPosition");
                RaisePropertyChanged("AllowRephraseAndSparks");
                RaisePropertyChanged("SidebarVM");
            }
        }

        /// <summary>
        /// Also notifies CmdCancelCurrentOperation so bindings to the command pick up the new
        /// state.
        /// </summary>
        public SettingsWordCloud.RegenState CurrentRegenState
        {
            get => _currentWordCloudRegenState;
            set
            {
                if (Equals(_currentWordCloudRegenState, value))
                    return;

                _currentWordCloudRegenState = value;
                RaisePropertyChanged("CmdCancelCurrentOperation");
                RaisePropertyChanged("CurrentRegenState");
            }
        }


        /// <summary>
        /// Created lazily once; cancelling marks the current regen state cancelled, which Analyze
        /// checks, and clears the loading flags.
        /// </summary>
        public ICommand CmdCancelCurrentOperation => _cmdCancelCurrentOperation ?? (_cmdCancelCurrentOperation = new DelegateCommand(
            p =>
            {
                CurrentRegenState?.SetCancelled();

                SetLoadingState(false);
            }));

        public PwaSettings GlobalSettings
        {
            get => _globalSettings;
            set
            {
                if (Equals(_globalSettings, value)) return;
                _globalSettings = value;
                RaisePropertyChanged("GlobalSettings");
            }
        }

        public IPwaService PwaService
        {
            get => _pwaService;
            set
            {
                if (Equals(_pwaService, value)) return;
                _pwaService = value;
                RaisePropertyChanged("PwaService");
            }
        }

        #endregion

        #region Realtime stuff

        /// <summary>
        /// Paused and Off both make RealtimeEnabled false.
        /// </summary>
        public bool RealtimeEnabled => _realtimeStatus == RealtimeStatus.OnInForeground;
        public bool RealtimePaused => _realtimeStatus == RealtimeStatus.Paused;

        /// <summary>
        /// Raised from the CurrentTag setter with the newly selected document tag.
        /// </summary>
        public event EventHandler<DocTagViewModel> OnSelectionChanged;

        public bool SelectionChangeTracking
        {
            get => _selectionChangeTracking;
            set
            {
                if (_selectionChangeTracking != value)
                {
                    _selectionChangeTracking = value;
                    RaisePropertyChanged("SelectionChangeTracking");

                    // Turning tracking off discards stale positions so later readers see -1 rather
                    // than an old selection.
                    if (!_selectionChangeTracking)
                    {
                        SelectionStart = -1;
                        CurrentParagraphEnd = -1;
                        DocumentEnd = -1;
                    }
                }
            }
        }

        public int SelectionStart
        {
            get => _selectionStart;
            set
            {
                if (_selectionStart == value) return;
                _selectionStart = value;
                RaisePropertyChanged("SelectionStart");
            }
        }

        public int CurrentParagraphEnd
        {
            get => _currentParagraphEnd;
            set
            {
                if (_currentParagraphEnd == value) return;
                _currentParagraphEnd = value;
                RaisePropertyChanged("CurrentParagraphEnd");
            }
        }

        public int DocumentEnd
        {
            get => _documentEnd;
            set
            {
                if (_documentEnd == value) return;
                _documentEnd = value;
                RaisePropertyChanged("DocumentEnd");
            }
        }

        /// <summary>
        /// Shared by the realtime checker, goals view model and tag cache; disposed in Dispose.
        /// </summary>
        public IRealtimeApi RealtimeApi => _realtimeApi;

        /// <summary>
        /// This impacts whether the rephrase and Sparks menu items are enabled.
        /// </summary>
        public virtual bool AllowRephraseAndSparks => SidebarVM == null;

        /// <summary>
        /// Requires a started checker; calling it before StartRealtimeChecking throws
        /// NullReferenceException.
        /// </summary>
        public void PauseRealtimeChecking()
        {
            _realtimeChecker.Pause();
            _realtimeStatus = RealtimeStatus.Paused;
        }

        /// <summary>
        /// Status is set before the checker restarts, so anything reacting to the restart already
        /// sees realtime as enabled.
        /// </summary>
        public void ResumeRealtimeChecking()
        {
            _realtimeStatus = RealtimeStatus.OnInForeground;
            _realtimeChecker.Start();
        }

        /// <summary>
        /// The finally block runs as soon as the task object is returned, not when it completes. In
        /// Office the cached task is therefore dropped unless realtime was already enabled at that
        /// moment, so a later call may start a new attempt.
        /// </summary>
        public Task<bool> StartRealtimeChecking(IEditorWrapper wrapper)
        {
            try
            {
                return _startRealtimeCheckingTask ??= StartRealtimeCheckingImpl(wrapper);
            }
            finally 
            {
                // Clear if it failed
                if (PwaConfig.IsOffice && !RealtimeEnabled)
                {
                    _startRealtimeCheckingTask = null;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation on long documents, clears blocking-mode highlights, builds the
        /// checker and the realtime and goals view models, then starts the first full check on the
        /// text thread. The token lets StopRealtimeChecking abort before the long-document answer
        /// is used.
        /// </summary>
        private async Task<bool> StartRealtimeCheckingImpl(IEditorWrapper wrapper)
        {
            using (var cts = new CancellationTokenSource())
            {
                // Exposed so StopRealtimeChecking can cancel it; the finally block below clears it
                // once this start finishes or fails.
                _startRealtimeCheckingCts = cts;
                try
                {
                    var ct = _startRealtimeCheckingCts.Token;

                    var continueStart = true;
                    // Starts signalled, so when no confirmation is needed WaitOne returns at once.
                    var msr = new ManualResetEvent(true);
                    // The length check runs on the text thread because it reads the document.
                    if (await TextTaskRunner.InvokeAsync(() => { return wrapper.TooLongForRealtime(); }, ct))
                    {
                        // Reset before asking so WaitOne below blocks the calling thread until the
                        // callback reports the user's answer.
                        msr.Reset();
                        _userInteractions.ConfirmWithUser("This looks like a very long document. Realtime may slow performance. Are you sure you want to start realtime checking?",
                            "Long Document", x =>
                            {
                                if (!x) continueStart = false;
                                msr.Set();
                            });
                    }

                    // A stop requested while the length check was running ends the start here with
                    // OperationCanceledException.
                    ct.ThrowIfCancellationRequested();

                    msr.WaitOne();
                    msr.Dispose();
                    // A declined prompt ends the start with false and drops the cache, so the next
                    // call asks again.
                    if (!continueStart)
                    {
                        _startRealtimeCheckingTask = null;
                        return false;
                    }

                    // Removes the blocking-mode marks and sidebar before realtime tags go into the
                    // shared tag cache.
                    UnMarkCurrentTags();
                    ClearAll();

                    // Kept in a field so StopRealtimeChecking can remove this handler from the
                    // same wrapper.
                    wrapper.OnAllBlocksChecked += RealtimeAllBlocksChecked;
                    _realtimeWrapper = wrapper;
                    _realtimeChecker = new RealtimeGrammarChecker(wrapper, _documentName, TagCache, _realtimeApi, _documentSettings);
                    _realtimeChecker.OnConnectionStatusChanged += HandleRealtimeConnectionStatusChanged;
                    _realtimeChecker.PropertyChanged += OnRealtimeCheckerPropertyChanged;

                    // The checker's cache-removal callbacks are handed over so dismissing a tag in
                    // the realtime view also drops it, or similar tags, from the checker's cache.
                    RealtimeVM = new RealtimeViewModel(_window, this,
                        _realtimeChecker.RemoveSimilarFromCache, _realtimeChecker.RemoveFromCache, TagCache,
                        DocumentTypesVM);
                    // Seeded once here; later changes arrive through
                    // OnRealtimeCheckerPropertyChanged.
                    RealtimeVM.IsDocumentEmpty = _realtimeChecker.IsDocumentEmpty;

                    // The view-report request is forwarded to this class's RequestViewReport event
                    // through OnRequestViewReport.
                    GoalsVM = new GoalsViewModel(this, TagCache, _realtimeApi, null);
                    GoalsVM.RequestViewReport += OnRequestViewReport;

                    _realtimeChecker.OnQueueEmpty += RealtimeQueueEmpty;
                    _realtimeChecker.OnQueueBusy += RealtimeQueueBusy;

                    // Queue events are subscribed before the checker starts so the first
                    // queue-empty notification is not missed.
                    await TextTaskRunner.InvokeAsync(() => { _realtimeChecker.Start(); _realtimeChecker.Check(initial: true); });

                    // Realtime only counts as enabled after the initial check has been started
                    // successfully.
                    _realtimeStatus = RealtimeStatus.OnInForeground;
                    RaisePropertyChanged(() => RealtimeEnabled);

                    return true;
                }
                finally
                {
                    _startRealtimeCheckingCts = null;
                }
            }
        }


        /// <summary>
        /// Assumes RealtimeVM exists, which holds while the checker that raises this event is
        /// subscribed.
        /// </summary>
        private void HandleRealtimeConnectionStatusChanged(object sender, ConnectionStatus e)
        {
            RealtimeVM.ConnectionStatus = e;
        }

        /// <summary>
        /// Only IsDocumentEmpty is mirrored to the realtime view; other checker properties are
        /// ignored.
        /// </summary>
        private void OnRealtimeCheckerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(RealtimeGrammarChecker.IsDocumentEmpty):
                    RealtimeVM.IsDocumentEmpty = _realtimeChecker.IsDocumentEmpty;
                    break;
            }
        }

        private void RealtimeTagsChanged(object sender, EventArgs e)
        {
            RealtimeVM?.StatsHaveChanged();
        }

        /// <summary>
        /// Reacts only when the flag is false; with false, the realtime view is told whether the
        /// checker queue is also empty.
        /// </summary>
        private void RealtimeAllBlocksChecked(object sender, bool e)
        {
            if (!e)
            {
                RealtimeVM?.AllBlocksChecked(_realtimeChecker.QueueEmpty());
                GoalsVM?.AllBlocksChecked();
            }
        }

        /// <summary>
        /// Reports completion to both realtime and goals views; the goals view model may be absent,
        /// so it is accessed conditionally.
        /// </summary>
        private void RealtimeQueueEmpty(object sender, EventArgs e)
        {
            RealtimeVM.AllBlocksChecked(true);
            RealtimeVM.NotifyQueueEmpty();
            GoalsVM?.AllBlocksChecked();
            GoalsVM?.NotifyQueueEmpty();
        }

        private void RealtimeQueueBusy(object sender, QueueBusyEventArgs e)
        {
            RealtimeVM.NotifyQueueBusy(e);
            GoalsVM?.NotifyQueueBusy();
        }

        /// <summary>
        /// Safe to call when realtime never started: every step checks for null. Handlers are
        /// removed before Stop and Dispose so no checker event reaches this view model afterwards.
        /// </summary>
        public void StopRealtimeChecking()
        {
            // Cancels a start still waiting on the long-document check, making
            // StartRealtimeCheckingImpl throw OperationCanceledException.
            _startRealtimeCheckingCts?.Cancel();
            _startRealtimeCheckingCts = null;
            _startRealtimeCheckingTask = null;
            if (_realtimeWrapper != null)
            {
                _realtimeWrapper.OnAllBlocksChecked -= RealtimeAllBlocksChecked;
                _realtimeWrapper = null;
            }
            if (_realtimeChecker != null)
            {
                _realtimeChecker.OnConnectionStatusChanged -= HandleRealtimeConnectionStatusChanged;
                _realtimeChecker.PropertyChanged -= OnRealtimeCheckerPropertyChanged;
                _realtimeChecker.OnQueueEmpty -= RealtimeQueueEmpty;
                _realtimeChecker.OnQueueBusy -= RealtimeQueueBusy;

                // Stop comes before Dispose so the checker ends its processing before its
                // resources are released.
                _realtimeChecker.Stop();
                _realtimeChecker.Dispose();
                _realtimeChecker = null;
            }

            // Status changes to Off before the view models are torn down, so handlers reading
            // RealtimeEnabled see realtime as off.
            _realtimeStatus = RealtimeStatus.Off;
            RaisePropertyChanged(() => RealtimeEnabled);
            RealtimeVM?.UnMarkTags();
            RealtimeVM?.Dispose();
            RealtimeVM = null;
            GoalsVM?.Cleanup();
            GoalsVM = null;
        }

        #endregion

        #region Generic analysis methods

        /// <summary>
        /// Set only while StartRealtimeCheckingImpl is running.
        /// </summary>
        private CancellationTokenSource _startRealtimeCheckingCts;
        private IEditorWrapper _realtimeWrapper;

        /// <summary>
        /// Drives the progress indicator and whether cancel is offered.
        /// </summary>
        private void SetLoadingState(bool isLoading, bool canCancel = true)
        {
            InProgress = isLoading;
            CanSdkReportCancel = canCancel;
        }

        /// <summary>
        /// Works out whether the tag's range has changed; a tag or range of null counts as
        /// unchanged.
        /// </summary>
        public void SetCurrentEdit(ITag edit, bool bringIntoView = true)
        {
            SetCurrentEdit(edit, edit?.Range?.HasChanged() ?? false, bringIntoView);
        }

        /// <summary>
        /// Makes the given tag current: the previous tag loses its strong mark and the new one
        /// gains it. If the new tag's range has changed, the tag is removed from its parent,
        /// unmarked and CurrentTag is cleared, so nothing is scrolled to.
        /// </summary>
        internal void SetCurrentEdit(ITag edit, bool editRangeHasChanged, bool bringIntoView)
        {
            // Range marking must happen on the text runner's thread; VerifyAccess guards against
            // calls from other threads.
            TextTaskRunner.VerifyAccess();

            // Re-selecting the same tag keeps its strong mark instead of briefly dropping it.
            if (CurrentTag != null && !ReferenceEquals(CurrentTag, edit))
            {
                CurrentTag.Range?.MarkNotStrong();
            }

            if (edit != null)
            {
                edit.Range?.MarkStrong();
            }
            CurrentTag = edit;
            // A changed range no longer matches the text the tag was made for, so the tag is
            // dropped rather than shown.
            if (edit?.Range != null && editRangeHasChanged)
            {
                edit.TagParent?.TagRemoved(edit);
                SelectedSuggestion = null;
                edit.Range.MarkNotStrong();
                edit.Range.UnMark();
                CurrentTag = null;
            }

            // Windows that can scroll scroll the range into view; otherwise a range without
            // bounding rectangles is selected so the editor brings it into view itself.
            if (bringIntoView)
            {
                if (_canScrollIntoView)
                    CurrentTag?.Range?.ScrollIntoView();
                else if (CurrentTag?.Range?.SupportsBoundingRectangles == false)
                    CurrentTag?.Range?.Select();
            }
        }

        /// <summary>
        /// async void, so exceptions from IgnoreTagAsync escape to the synchronization context; the
        /// finally still queues the tag's block for a recheck.
        /// </summary>
        public async void TagIgnored(DocTagViewModel tag)
        {
            try
            {
                await _realtimeApi.IgnoreTagAsync(tag.Tag).WithUIContext();
            }
            finally
            {
                // Has an effect only while realtime checking runs and the tag belongs to a
                // document block.
                RecheckTag(tag);
            }
        }

        /// <summary>
        /// Runs one blocking analysis: reads the text, returns DocumentEmpty for blank text, calls
        /// GetEditsAsync, then swaps in the new tags and sidebar. Cancellation and other exceptions
        /// become Fault; the text map is always disposed on the text thread.
        /// </summary>
        public async Task<AnalysisResult> Analyze(IProgress progress, ISelectionWrapper activeDoc,
            CancellationToken ct, List<string> reportsToRun, bool initiatedFromRealtime, bool legacyMode = true)
        {
            try
            {
                progress?.UpdateStatus(AppStrings.AnalysisViewModel_Analyze_Loading_Text);
                // Text extraction runs on the text runner; activeDoc of null yields null text,
                // which counts as an empty document below.
                var text = await TextTaskRunner.InvokeAsync(() =>
                    {
                        return activeDoc?.GetText(progress, ct, false);
                    })
                    .WithUIContext();
                try
                {
                    // In legacy mode the user is also told the document is empty; otherwise only
                    // the result code reports it.
                    if (string.IsNullOrWhiteSpace(text?.Text))
                    {
                        if (legacyMode) _userInteractions.ShowExclamation(AppStrings.DocumentEmptyMessage, AppStrings.EmptyDocument);
                        return AnalysisResult.DocumentEmpty;
                    }
                    progress?.UpdateStatus(AppStrings.AnalysisViewModel_Analyze_Processing_Text, 1);
                    EditsResult result = null;
                    try
                    {
                        result = await GetEditsAsync(activeDoc, text, ct, reportsToRun, initiatedFromRealtime).WithUIContext();
                    }
                    catch
                    {
                    }
                    // A null result means GetEditsAsync threw or was cancelled. Outside legacy
                    // mode any unsuccessful result is a Fault, so a 401 there gives Fault rather
                    // than AuthorizationFailure; in legacy mode a 401 reaches the license check
                    // below.
                    if (result == null || !legacyMode && !result.Succeeded)
                    {
                        return AnalysisResult.Fault;
                    }
                    if (result.InvalidLicense)
                        return AnalysisResult.AuthorizationFailure;
                    // Old tags are disposed on the text thread before the new list replaces them.
                    await TextTaskRunner.InvokeAsync(DisposeTags).WithUIContext();
                    SdkTags = result.DocTags;
                    SidebarVM?.RemoveHighlights();
                    // The old sidebar's highlights are removed before the new sidebar replaces it.
                    SidebarVM = result.SidebarVm;
                    var sdkTags = SdkTags?.ToArray();
                    if (CurrentRegenState?.IsCancelled ?? false)
                        return AnalysisResult.Fault; // don't reset the SidebarVm nor the regen state because it is the right one at this point.
                    // The final status is shown unless cancelled; a non-null but empty tag list
                    // skips it.
                    if (!ct.IsCancellationRequested && (sdkTags == null || sdkTags.Any()))
                        progress?.UpdateStatus(AppStrings.AnalysisViewModel_Analyze_Editing_Text, 1, 1);
                }
                finally
                {
                    // The text map is disposed on the text runner whatever path exits the inner
                    // block.
                    if (text != null)
                        await TextTaskRunner.InvokeAsync(text.Dispose).WithUIContext();
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore
                return AnalysisResult.Fault;
            }
            catch (Exception ex)
            {
                // Ignore
                GlobalExceptionHandler.LogError(ex);
                return AnalysisResult.Fault;
            }
            return AnalysisResult.Success;
        }

        /// <summary>
        /// Builds an analysis request from the text, formatting, writing style, document type and
        /// detected language, then converts the response into document tags and a sidebar. It
        /// returns null on cancellation, an error sidebar on a missing tag list or exception, and
        /// sets Succeeded only on the full path.
        /// </summary>
        private async Task<EditsResult> GetEditsAsync(ISelectionWrapper doc, ITextPositionMap text, CancellationToken ct,
            List<string> reportsToRun, bool initiatedFromRealtime)
        {
            try
            {
                TextAnalysisResponse result;
                try
                {
                    var style = WritingStyle;
                    var documentType = DocumentType?.Id;
                    var api = text.Text;
                    var formatting = text.GetFormatting();
                    // UK English maps to the UK API language, US English to the US one, and
                    // anything else to DefaultAnalysisLanguage.
                    var predominantLanguage = LanguageUtils.IsLanguageEnUk(text.PredominantLanguage) ? ApiLanguageEnum.eLangEnUk : LanguageUtils.IsLanguageEnUs(text.PredominantLanguage) ? ApiLanguageEnum.eLangEnUs : DefaultAnalysisLanguage;
                    // A fresh text service is taken from the container for every call rather than
                    // a cached one.
                    var textService = SimpleIoc.Default.GetInstanceWithoutCaching<ITextService>();
                    var request = new TextAnalysisRequest(
                        api,
                        formatting.Select(BrideDor.Realtime.RealtimeApi.ToFormatting).ToList(),
                        false,
                        reportsToRun,
                        (TextAnalysisRequest.StyleEnum?)style,
                        documentType,
                        (TextAnalysisRequest.LanguageEnum?) predominantLanguage,
                        null);
                    // WithCancellation lets the token end the wait; the cancellation exception
                    // becomes a null result.
                    result = await textService.AnalyzeAsync(request).WithUIContext().WithCancellation(ct);
                }
                catch (OperationCanceledException)
                {
                    // Ignore
                    return null;
                }

                // A cancel that arrives after the response is also treated as no result.
                if (ct.IsCancellationRequested)
                {
                    // Ignore
                    return null;
                }

                // Writes a debug dump only when a marker file is present on the desktop.
                DumpFormattingInformation(text);
                EditsResult sidebarResult = new EditsResult();
                // No tag list yields an empty tag set with the error sidebar; Succeeded is not set
                // here, so Analyze returns Fault outside legacy mode.
                if (result?.Tags == null)
                {
                    sidebarResult = new EditsResult(){DocTags = new List<DocTagViewModel>(), SidebarVm = SidebarViewModelBuilder.SidebarRebuildViewModelFromException(this,
                        CmdCancelCurrentOperation, initiatedFromRealtime)};
                    sidebarResult.SidebarVm.Reports = reportsToRun.ToArray();
                    sidebarResult.SidebarVm.ReportCode = reportsToRun?.FirstOrDefault() ?? "";
                    return sidebarResult;
                }

                // Display the tags using the tag cache to reduce tag re-creation
                var tagModels = await TagsToViewModels(result?.Tags ?? new List<ExternalTag>(), text, _adjustTagPositions);
                var extTags = tagModels.ToArray();
                TagCache.Clear();
                // Highlights are applied on the text runner's thread, and the finally returns to
                // the foreground so the sidebar is built there.
                await ThreadSwitcher.SwitchTo(TextTaskRunner, DispatcherPriority.Normal);
                try
                {
                    // The callback runs when a highlight is activated: it makes that tag current
                    // on the text thread and points the sidebar at it.
                    sidebarResult.DocTags = await TagCache.ApplyHighlightsAsync(new WholeDocumentRange(text, doc), extTags,
                        text.Text, false, new Dictionary<string, MelmeFen.Realtime.Scores.ApiTextStat>(), t =>
                        {
                            TextTaskRunner.BeginInvoke(new Action(() =>
                            {
                                SetCurrentEdit(t);
                            }));
                            SidebarVM?.SetCurrentTag(t, null);
                        }, _realtimeApi).WithUIContext();
                }
                finally
                {
                    await ThreadSwitcher.ResumeForeground(DispatcherPriority.Normal);
                }

                // The sidebar is built from the response and the newly applied tags, and records
                // the requested reports with the first as its code, or an empty code when none.
                sidebarResult.SidebarVm = SidebarViewModelBuilder.SidebarRebuildViewModel(this, result, CmdCancelCurrentOperation, _canScrollIntoView, sidebarResult.DocTags,
                    _window, initiatedFromRealtime);
                sidebarResult.SidebarVm.Reports = reportsToRun.ToArray();
                sidebarResult.SidebarVm.ReportCode = reportsToRun?.FirstOrDefault() ?? "";
                sidebarResult.Succeeded = true;
                return sidebarResult;
            }
            catch (Exception ex)
            {
                // Any failure yields an empty tag list and the error sidebar; reportsToRun must be
                // non-null here, since ToArray is called on it.
                var sidebarResult = new EditsResult(){DocTags = new List<DocTagViewModel>(), SidebarVm = SidebarViewModelBuilder.SidebarRebuildViewModelFromException(this,
                    CmdCancelCurrentOperation, initiatedFromRealtime)};
                sidebarResult.SidebarVm.Reports = reportsToRun.ToArray();
                sidebarResult.SidebarVm.ReportCode = reportsToRun?.FirstOrDefault() ?? "";
                // An API error code of 401 is reported as an invalid license rather than logged.
                if (ex is ApiException e && e.ErrorCode == 401)
                {
                    sidebarResult.InvalidLicense = true;
                }
                else
                {
                    GlobalExceptionHandler.LogError(ex);
                }

                return sidebarResult;
            }
        }

        /// <summary>
        /// The output holds the raw text and formatting serialized as JSON, using the DocumentDebug
        /// property names as keys.
        /// </summary>
        private void DumpFormattingInformation(ITextPositionMap text)
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (File.Exists(Path.Combine(desktop, "pwadbg.txt")))
            {
                File.WriteAllText(Path.Combine(desktop, "pwa-document-debug.txt"),
                    JsonConvert.SerializeObject(new DocumentDebug { formats = text.GetFormatting(), text = text.Text }));
            }
        }

        /// <summary>
        /// Clears blocking-mode state only; realtime tags are untouched. The sidebar's highlights
        /// are removed before it is dropped.
        /// </summary>
        public void ClearAll()
        {
            SdkTags?.Clear();
            SidebarVM?.RemoveHighlights();
            SidebarVM = null;
            _forceRedraw.Invoke();
        }

        #region Converting Tags to View Models

        /// <summary>
        /// Converts API tags into extended document tags, one per input in the same order. Missing
        /// positions and flags become 0 or false, and the task runner yields after each tag so long
        /// lists do not hold the thread.
        /// </summary>
        internal static async Task<List<ExtendedDocTag>> TagsToViewModels(List<ExternalTag> tags, ITextPositionMap text, bool adjustPositions)
        {
            var results = new List<ExtendedDocTag>();

            foreach (var i in tags)
            {
                results.Add(new ExtendedDocTag(GetErroneousWord(text.Text,
                        i.StartPos.GetValueOrDefault(), i.EndPos.GetValueOrDefault()), i.StartPos.GetValueOrDefault(),
                    i.EndPos.GetValueOrDefault(), i.Report, i.Urls, i.Category, i.Subcategory, i.Hint, i.Suggestions, i.HelpId, i.Id,
                    i.Invisible.GetValueOrDefault(), i.Color, i.HelpArticleId, i.RealtimeCategory, i.RealtimeColor, i.RephraseContext, i.RephraseModel, i.AllowsOverlaps.GetValueOrDefault(), i.HashId,
                    i.PremiumState, i.Example, adjustPositions, text.Text));
                await TaskRunner.Instance.Yield();
            }

            return results;
        }

        /// <summary>
        /// The end index is inclusive. Example: text "hello world", start 6, end 10 gives
        /// Substring(6, 5) = "world". Null text gives an empty string, and positions outside the
        /// text throw ArgumentOutOfRangeException.
        /// </summary>
        public static string GetErroneousWord(string text, int start, int end)
        {
            return text?.Substring(start, 1 + end - start) ?? "";
        }

        #endregion

        #endregion

        /// <summary>
        /// Realtime mode stops the checker before unmarking its tags; otherwise the sidebar
        /// highlights are unmarked. A COM failure from the editor ends the method silently, and the
        /// tag cache is then left as it was.
        /// </summary>
        public void UnMarkCurrentTags()
        {
            try
            {
                if (RealtimeEnabled)
                {
                    _realtimeChecker.Stop();
                    RealtimeVM.UnMarkTags();
                }
                else
                {
                    SidebarVM?.UnmarkAllHighlights();
                }

                TagCache.Clear();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        /// <summary>
        /// Unsubscribes from the auth service first, then tears down realtime, tags, the API client
        /// and the document type view model, and finally runs the base Cleanup.
        /// </summary>
        public virtual void Dispose()
        {
            _authService.SignedOut -= OnSignedOut;
            _updateCurrentDebouncer.Dispose();
            StopRealtimeChecking();
            DisposeTags();
            _realtimeApi.Dispose();
            DocumentTypesVM.SelectedDocumentTypeChanged -= OnSelectedDocumentTypeChanged;
            DocumentTypesVM.Cleanup();
            Cleanup();
        }

        /// <summary>
        /// After this SdkTags is null, so later callers must handle a null list.
        /// </summary>
        private void DisposeTags()
        {
            if (SdkTags != null)
            {
                foreach (var vm in SdkTags)
                {
                    vm.Dispose();
                }

                SdkTags = null;
            }
        }

        /// <summary>
        /// Property names are lowercase because they become the JSON keys of the debug dump.
        /// </summary>
        public class DocumentDebug
        {
            public ApiTextFormatting[] formats { get; set; }

            public string text { get; set; }
        }

        #region Goals

        /// <summary>
        /// Raised only when the document type on the data actually changes through the DocumentType
        /// setter.
        /// </summary>
        public event EventHandler DocumentTypeDataChanged;

        /// <summary>
        /// DocumentType and WritingStyle are derived from this data, so they are notified along
        /// with it.
        /// </summary>
        protected DocumentTypeData DocumentTypeData
        {
            get => _documentTypeData;

            set
            {
                if (Equals(_documentTypeData, value))
                    return;

                _documentTypeData = value;
                RaisePropertyChanged("DocumentType");
                RaisePropertyChanged("WritingStyle");
                RaisePropertyChanged("DocumentTypeData");
            }
        }

        /// <summary>
        /// Subclasses read and write the per-document type data to the document through these two
        /// methods.
        /// </summary>
        public abstract void LoadDocumentTypeData(IDocument doc);

        public abstract void SaveDocumentTypeData(IDocument doc);

        protected DocumentSettings DocSettings => _documentSettings;

        /// <summary>
        /// Exposes the same settings instance that the realtime checker receives.
        /// </summary>
        IDocumentSettings IAnalysisContext.DocumentSettings => _documentSettings;

        IUser IAnalysisContext.User => _authService.User;

        public DocumentTypesViewModel DocumentTypesVM { get; }

        /// <summary>
        /// Used to access the 'GoalsVM.Goals' items, etc.
        /// </summary>
        public GoalsViewModel GoalsVM
        {
            get => _viewModel;
            private set
            {
                if (Equals(_viewModel, value))
                    return;

                _viewModel = value;
                RaisePropertyChanged("GoalsVM");
            }
        }

        /// <summary>
        /// General, Resume, Blog, Tech Spec, etc
        /// </summary>
        public DocumentTypeModel DocumentType
        {
            get => _documentTypeData?.DocumentType;

            // Creates the backing data on first use. Only a real change updates the settings and
            // raises DocumentTypeDataChanged, while the two property notifications are raised
            // whenever the value differs from the current one.
            private set
            {
                if (DocumentType == value)
                    return;

                EnsureDocumentTypeData();
                if (!Equals(_documentTypeData.DocumentType, value))
                {
                    _documentTypeData.DocumentType = value;
                    // The realtime checker holds these settings, so they must be refreshed before
                    // listeners react to the change.
                    _documentSettings.Update();
                    DocumentTypeDataChanged?.Invoke(this, EventArgs.Empty);
                }
                RaisePropertyChanged("WritingStyle");
                RaisePropertyChanged("DocumentType");
            }
        }

        /// <summary>
        /// Whether we're doing a General, Academic, or Creative check
        /// </summary>
        public WritingStyleShared WritingStyle => EnumUtils<WritingStyleShared>.TryParse(DocumentType?.StyleString) ?? PwaSettings.Instance.WritingStyle;

        protected virtual bool IsEmail => false;

        /// <summary>
        /// Lazily creates an empty data object so the DocumentType setter always has somewhere to
        /// store the value.
        /// </summary>
        private void EnsureDocumentTypeData()
        {
            if (_documentTypeData == null)
                _documentTypeData = new DocumentTypeData();
        }

        private void OnSelectedDocumentTypeChanged(object sender, DocumentTypeChangedEventArgs e)
        {
            OnSelectedDocumentTypeChanged(e);
        }

        /// <summary>
        /// A null new value leaves the current document type in place.
        /// </summary>
        protected virtual void OnSelectedDocumentTypeChanged(DocumentTypeChangedEventArgs e)
        {
            if (e.NewValue != null)
                DocumentType = e.NewValue.Model;
        }

        #endregion

        public event EventHandler<RequestViewReportEventArgs> RequestViewReport;

        public event EventHandler RequestClearAllHighlights;

        public event EventHandler RequestStartRealtime;

        public event EventHandler RequestRefreshReport;

        /// <summary>
        /// Non-email views get no default; email views get the first type with that id or display
        /// name, or null if none matches.
        /// </summary>
        public virtual DocumentTypeViewModel GetDefaultDocumentType(IEnumerable<DocumentTypeViewModel> allTypes)
        {
            if (!IsEmail)
                return null;

            return allTypes.FirstOrDefault(x => x.Id == 1000044 || x.DisplayName == "Email (General)");
        }

        private void OnRequestViewReport(object sender, RequestViewReportEventArgs e)
        {
            RequestViewReport?.Invoke(this, e);
        }

        /// <summary>
        /// Returns null once the window has been disposed.
        /// </summary>
        public IDocument GetDocument()
        {
            if (!_window.IsDisposed)
                return _window.GetDocument();

            return null;
        }

        internal void RaiseRequestStartRealtime()
        {
            RequestStartRealtime?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseRequestRefreshReport()
        {
            RequestRefreshReport?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Marks the tag's block changed so the realtime checker analyses it again.
        /// </summary>
        private void RecheckTag(DocTagViewModel tag)
        {
            if (_realtimeChecker != null && tag.Block is IDocumentBlock block)
            {
                _realtimeChecker.MarkBlockAsChanged(block);
            }
        }

        /// <summary>
        /// Sign-out is turned into a request for listeners to clear all highlights.
        /// </summary>
        private void OnSignedOut(object sender, EventArgs e)
        {
            RequestClearAllHighlights?.Invoke(this, EventArgs.Empty);
        }

        private void SelectTag(DocTagViewModel t)
        {
            TextTaskRunner.BeginInvoke(new Action(() =>
            {
                SetCurrentEdit(t, true);
            }));
            SidebarVM?.SetCurrentTag(t, null, true);
        }

        #region Document settings

        /// <summary>
        /// Snapshot of style and document type for the realtime checker; Changed fires only when
        /// Update finds a difference.
        /// </summary>
        protected class DocumentSettings : IDocumentSettings
        {
            private readonly AnalysisViewModelBase _analysisVM;

            /// <summary>
            /// Reads the view model's values at once, so the Academic initial value holds only
            /// until this first read.
            /// </summary>
            public DocumentSettings(AnalysisViewModelBase analysisVM)
            {
                _analysisVM = analysisVM;
                UpdateInternal();
            }

            /// <summary>
            /// Stays Academic only when the view model's style also maps to Academic.
            /// </summary>
            public ApiStyleEnum WritingStyle { get; private set; } = ApiStyleEnum.Academic; // defaults to this until told otherwise

            public long? DocumentType { get; private set; }

            public event EventHandler Changed;

            public void Update()
            {
                if (UpdateInternal())
                {
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Returns whether either value differed; both are compared and updated, so a change to
            /// both still raises Changed once.
            /// </summary>
            private bool UpdateInternal()
            {
                var dirty = false;
                // Cast by underlying value from the view model's style type to the API style type.
                var style = (ApiStyleEnum)_analysisVM.WritingStyle;
                if (WritingStyle != style)
                {
                    WritingStyle = style;
                    dirty = true;
                }
                var docType = _analysisVM.DocumentType?.Id;
                if (DocumentType != docType)
                {
                    DocumentType = docType;
                    dirty = true;
                }
                return dirty;
            }
        }

        #endregion

        #region RangesToRemove class

        /// <summary>
        /// Collects items to remove and removes them from the wrapped list on Dispose, so callers
        /// can mark items while enumerating the list and apply the removals after the enumeration
        /// ends.
        /// </summary>
        protected class RangesToRemove : IDisposable
        {
            private readonly IList<DocTagViewModel> _list;
            private readonly List<DocTagViewModel> _toRemove;

            public RangesToRemove(IList<DocTagViewModel> list)
            {
                _list = list ?? throw new ArgumentNullException(nameof(list));
                _toRemove = new List<DocTagViewModel>();
            }

            public void Add(DocTagViewModel item)
            {
                _toRemove.Add(item);
            }

            /// <summary>
            /// Items not present in the list are skipped by Remove; duplicates in the pending list
            /// remove one occurrence each.
            /// </summary>
            public void Dispose()
            {
                foreach (var v in _toRemove)
                {
                    _list.Remove(v);
                }
            }
        }

        #endregion
    }
}

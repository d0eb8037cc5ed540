/*
 * Drives grammar analysis of a document in two modes that share one HighlightTagCache. In sidebar
 * mode, Analyze reads the text, and GetEdits posts the text and its formatting to the text API,
 * turns the returned tags into highlights and builds a new SidebarViewModel; SetCurrentPosition
 * then maps the cursor to a sidebar tag. In realtime mode, StartRealtimeChecking builds a
 * RealtimeGrammarChecker and a RealtimeViewModel over the same cache, and SetCurrentPosition takes
 * the realtime path instead. Both modes consult the ignore list through ShouldIgnore, which
 * LoadIgnoreData and SaveIgnoreData persist per document path. Dispose stops realtime checking and
 * disposes the sidebar tags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using ManagedOffice;
using Newtonsoft.Json;
using BrideDor.IgnoreCache;
using BrideDor.Properties;
using BrideDor.PwaService;
using BrideDor.Realtime;
using BrideDor.Resources;
using BrideDor.Setups;
using BrideDor.Utils;
using BrideDor.ViewModels.Realtime;
using BrideDor.ViewModels.Sidebar;
using BrideDor.ViewModels.WordCloud;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.Realtime.Scores;
using MelmeFen.UserInteractions;
using MelmeFen.Utils;
using MelmeFen.Utils.Extensions;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.ViewModels.Tags;
using MelmeFen.WordHighlights;
using RestSharp;
using log4net;
using TelroRia.SDK.Api;
using TelroRia.SDK.Api.Async;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace BrideDor.ViewModels
{
    public sealed class AnalysisViewModel : ViewModelBase, ITagsParent, IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Starts as English. GetEdits reads it once per request, so a change during a running
        /// analysis affects only the next request.
        /// </summary>
        private TextAnalysisRequest.LanguageEnum _analysisLanguageEnum = TextAnalysisRequest.LanguageEnum.en;
        private string _selectedSuggestion;
        static int _vmInstances = 0;

        private RealtimeViewModel _realtimeVM;
        private List<DocTagViewModel> _sdkTags = new List<DocTagViewModel>();
        /// <summary>
        /// Changed, Ignored and Remaining back the progress texts. Their setters also raise the
        /// matching ProgressText property so that bound labels refresh.
        /// </summary>
        private int _changed;
        private int _ignored;
        private int _remaining;
        private bool _showTags;
        private bool _canSdkReportCancel;
        private SidebarViewModel _sidebarVM;
        private SettingsWordCloud.RegenState _currentRegenState;
        private bool _isSaving;

        private HelpPageViewModel _helpPage = new HelpPageViewModel();
        /// <summary>
        /// Only OnInForeground makes RealtimeEnabled true. Paused lets StartRealtimeChecking resume
        /// the existing checker.
        /// </summary>
        private RealtimeStatus _realtimeEnabled = RealtimeStatus.Off;
        /// <summary>
        /// Every DocTagViewModel this class creates (sidebar highlights and ignored-range copies)
        /// gets _realtimeApi. The realtime checker gets the separate _api instance.
        /// </summary>
        private readonly RealtimeApi _realtimeApi = new RealtimeApi();
        /// <summary>
        /// Collapses a burst of cursor moves over dirty text into one ProcessQueuedChanges call,
        /// 500 ms after the last move.
        /// </summary>
        private readonly Debouncer _updateCurrentDebouncer = new Debouncer();

        private ICommand _cmdCancelCurrentOperation;
        private RealtimeGrammarChecker _realtimeChecker;
        /// <summary>
        /// Each of these three is -1 until a caller sets it. This class only stores and announces
        /// the values.
        /// </summary>
        private int _selectionPositionStart = -1;
        private int _selectionPositionParaEnd = -1;
        private int _numberOfParagraphs = -1;
        /// <summary>
        /// ClearAll, ForceRedrawIfDirty and the realtime dirty path call this without a null check,
        /// so it must be non-null for them. Only ForceRedraw tolerates null.
        /// </summary>
        private readonly Action _forceRedraw;
        /// <summary>
        /// Holds copies of ignored tags, matched on start, end, category and subcategory.
        /// TagIgnored appends without checking for an existing match, and RemoveIgnore removes
        /// every matching copy.
        /// </summary>
        private readonly List<DocTagViewModel> _ignoredRanges = new List<DocTagViewModel>();
        private readonly IOverlaidWindow _window;
        private bool _inProgress;
        private readonly bool _canScrollIntoView;
        private readonly string _documentName;
        private readonly IUserInteractions _userInteractions;

        /// <summary>
        /// Built over the overlay window. It decides when the range under the cursor needs a redraw
        /// or a realtime recheck.
        /// </summary>
        private readonly EditorDirtyChecker _editorDirtyChecker;
        private readonly RealtimeApi _api;
        private ITag _currentTag;
        private PwaSettings _globalSettings;
        private IPwaService _pwaService;
        private Action<DocTagViewModel> _onSelectionChanged;
        private bool _selectionChangeTracking;
        /// <summary>
        /// Kept so that StopRealtimeChecking can unsubscribe RealtimeAllBlocksChecked from the same
        /// wrapper it was attached to.
        /// </summary>
        private IEditorWrapper _realtimeWrapper;

        #endregion
        #region Construction

        /// <summary>
        /// GlobalSettings and PwaService go through their setters, so PropertyChanged fires during
        /// construction. When no interactions object is given, one is built over this view model.
        /// The tag cache gets ShouldIgnore, so highlights consult this instance's ignore list.
        /// </summary>
        public AnalysisViewModel(PwaSettings settings, IPwaService pwaService, Action forceRedraw, IOverlaidWindow window,
            bool canScrollIntoView, string documentName, IUserInteractions userInteractions = null)
        {
            GlobalSettings = settings;
            PwaService = pwaService;
            ShowTags = true;
            _forceRedraw = forceRedraw;
            _window = window;
            _canScrollIntoView = canScrollIntoView;
            _documentName = documentName;
            _userInteractions = userInteractions;
            _editorDirtyChecker = new EditorDirtyChecker(window);
            if (_userInteractions == null)
                _userInteractions = new UserInteractions.UserInteractions(this);
            lock (this)
            {
                _vmInstances++;
                if (_vmInstances==2)
                {
                    System.Console.WriteLine("");
                }
            }
            TagCache = new HighlightTagCache(ShouldIgnore, _userInteractions, _canScrollIntoView);
            _api = new RealtimeApi();
        }

        #endregion
        #region Properties

        public TextAnalysisRequest.LanguageEnum AnalysisLanguage
        {
            get => _analysisLanguageEnum;
            set
            {
                if (_analysisLanguageEnum == value)
                    return;
                _analysisLanguageEnum = value;
                RaisePropertyChanged(nameof(AnalysisLanguage));
            }
        }

        public string SelectedSuggestion
        {
            get => _selectedSuggestion;
            set
            {
                // Ordinal comparison treats two nulls as equal, so clearing an already empty
                // suggestion raises nothing.
                if (string.Equals(_selectedSuggestion, value, StringComparison.Ordinal))
                    return;
                _selectedSuggestion = value;
                RaisePropertyChanged(nameof(SelectedSuggestion));
            }
        }

        public IUserInteractions Interactions => _userInteractions;

        /// <summary>
        /// SetLoadingState sets this together with CanSdkReportCancel. The cancel command turns it
        /// off.
        /// </summary>
        public bool InProgress
        {
            get => _inProgress;
            set
            {
                if (value != _inProgress)
                {
                    _inProgress = value;
                    this.RaisePropertyChanged(nameof(InProgress));
                }
            }
        }

        public RealtimeViewModel RealtimeVM
        {
            get => _realtimeVM;
            set
            {
                if (Equals(_realtimeVM, value))
                    return;
                _realtimeVM = value;
                RaisePropertyChanged(nameof(this.RealtimeVM));
            }
        }

        public RealtimeGrammarChecker RealtimeChecker => _realtimeChecker;

        public int Changed
        {
            get => _changed;
            set
            {
                if (_changed == value)
                    return;
                _changed = value;
                RaisePropertyChanged(nameof(this.ProgressText2));
                RaisePropertyChanged(nameof(Changed));
            }
        }

        public int Ignored
        {
            get => _ignored;
            set
            {
                if (_ignored == value)
                    return;
                _ignored = value;
                RaisePropertyChanged(nameof(this.ProgressText2));
                RaisePropertyChanged(nameof(Ignored));
            }
        }

        public int Remaining
        {
            get => _remaining;
            set
            {
                if (_remaining == value)
                    return;
                _remaining = value;
                RaisePropertyChanged(nameof(this.ProgressText1));
                RaisePropertyChanged(nameof(Remaining));
            }
        }

        /// <summary>
        /// The wording is singular only for exactly 1: Remaining 1 gives "1 item remaining", and 0
        /// gives "0 items remaining".
        /// </summary>
        public string ProgressText1 => string.Format(Remaining == 1 ? "{0} item remaining" : "{0} items remaining" ,Remaining);
        /// <summary>
        /// Applies the same singular rule to both counts. For example, Changed 1 and Ignored 3 give
        /// "1 change, 3 ignores".
        /// </summary>
        public string ProgressText2 => string.Format(Changed == 1 ? "{0} change" : "{0} changes", Changed)
                                       + ", "
                                       + string.Format(Ignored == 1 ? "{0} ignore" : "{0} ignores", Ignored);

        /// <summary>
        /// Both modes use this cache. GetEdits clears and refills it, realtime checking writes into
        /// it, and UnMarkCurrentTags clears it.
        /// </summary>
        public HighlightTagCache TagCache { get; }

        private DocTagViewModel SetCurrentPositionForRealtime(IOfficeRange current)
        {
            // Takes the first on-screen tag that has a range and for which current.InRange is
            // true. If none matches, visibleTag is null and SetCurrentEdit clears the current tag.
            var visibleTag = (RealtimeVM.VisibleTags).FirstOrDefault(x => x.IsVisibleOnScreen && current.InRange(x.Range) && x.Range != null);
            DocTagViewModel result = null;
            SetCurrentEdit(visibleTag);
            // A tag whose text was edited after checking is not returned, and the suggestion is
            // cleared. SetCurrentEdit has already dropped such a tag unless it is in undo state.
            if (visibleTag?.Range != null)
            {
                if (visibleTag.Range.HasChanged())
                    SelectedSuggestion = null;
                else
                    result = visibleTag;
            }

            // The realtime view model receives visibleTag even when it was rejected above.
            RealtimeVM.SetCurrent(visibleTag);
            // Only a dirty range triggers a recheck. The paragraph at index 1 of the current range
            // is queued, and each new call restarts the 500 ms wait before the queue is processed.
            // A failure while reading paragraphs is swallowed, and the redraw still happens.
            if(IsCurrentDirty(current))
            {
                try
                {
                    using (var paragraphs = current.GetRange().Paragraphs)
                        using (var realtimeParagraph = paragraphs[1])
                        {
                            _realtimeChecker.AddQueuedChanged(realtimeParagraph.Range);
                            _updateCurrentDebouncer.Debounce(500, a =>
                            {
                                _realtimeChecker.ProcessQueuedChanges();
                            }, null);
                        }
                }
                catch
                {
                }
                _forceRedraw();
            }
            return result;
        }



        /// <summary>
        /// Returns the tag under the cursor for the active mode, or null. With realtime off, it
        /// needs both a range and a sidebar.
        /// </summary>
        public DocTagViewModel SetCurrentPosition(IOfficeRange current)
        {
            if (!RealtimeEnabled && (current == null || SidebarVM == null))
                return null;
            if (RealtimeEnabled)
            {
                return SetCurrentPositionForRealtime(current);
            }
            // Among sidebar tags for which current.InRange is true, the latest start wins and ties
            // go to the shortest span. For example, tags [10,30], [15,40] and [15,20] yield
            // [15,20].
            var currentEdit =
                SidebarVM.Items.SelectMany(x => x.SubItems).SelectMany(x => x.Tags)
                    .Where(x => current.InRange(x.Range))
                    .OrderByDescending(x => x.StartPos)
                    .ThenBy(x => x.EndPos - x.StartPos)
                    .FirstOrDefault();
            SetCurrentEdit(currentEdit);
            var currentPosition = current?.GetStart() ?? -1;
            // The returned tag comes from the sidebar's lookup by start offset, not from
            // currentEdit. currentEdit only drives marking and CurrentTag.
            var result = SidebarVM?.SetCurrentPosition(currentPosition);
            ForceRedrawIfDirty(current);
            return result;
        }
        /// <summary>
        /// Compares by reference. A new non-null tag is also passed to OnSelectionChanged, as null
        /// when it is not a DocTagViewModel. Setting null raises PropertyChanged but does not call
        /// the callback.
        /// </summary>
        public ITag CurrentTag
        {
            get => _currentTag;
            set
            {
                if (value != _currentTag)
                {
                    _currentTag = value;
                    if (value != null)
                    {
                        OnSelectionChanged?.Invoke(value as DocTagViewModel);
                    }
                    this.RaisePropertyChanged(nameof(CurrentTag));
                }
            }
        }

        private bool IsCurrentDirty(IOfficeRange current)
        {
            return _editorDirtyChecker.IsDirty(current);
        }

        private void ForceRedrawIfDirty(IOfficeRange current)
        {
            if (IsCurrentDirty(current))
                _forceRedraw();
        }

        /// <summary>
        /// The only redraw entry point here that tolerates a null callback.
        /// </summary>
        public void ForceRedraw()
        {
            _forceRedraw?.Invoke();
        }

        public bool ShowTags
        {
            get => _showTags;
            set
            {
                if (_showTags == value)
                    return;
                _showTags = value;
                RaisePropertyChanged(nameof(this.ShowTags));
            }
        }

        public bool CanSdkReportCancel
        {
            get => _canSdkReportCancel;
            set
            {
                if (_canSdkReportCancel == value)
                    return;
                _canSdkReportCancel = value;
                RaisePropertyChanged(nameof(this.CanSdkReportCancel));
            }
        }


        public List<DocTagViewModel> SdkTags
        {
            get => _sdkTags;
            set
            {
                if (Equals(_sdkTags, value))
                    return;
                _sdkTags = value;
                RaisePropertyChanged(nameof(this.SdkTags));
            }
        }

        public SidebarViewModel SidebarVM
        {
            get { return _sidebarVM; }
            set
            {
                if (Equals(_sidebarVM, value))
                    return;
                _sidebarVM = value;
                RaisePropertyChanged(nameof(SidebarVM));
            }
        }
        /// <summary>
        /// Also raises a change for CmdCancelCurrentOperation, so bindings to the command are
        /// re-evaluated when a new regeneration state is set.
        /// </summary>
        public SettingsWordCloud.RegenState CurrentRegenState
        {
            get { return _currentRegenState; }
            set
            {
                if (Equals(_currentRegenState, value))
                    return;
                _currentRegenState = value;
                RaisePropertyChanged(nameof(CmdCancelCurrentOperation));
                RaisePropertyChanged(nameof(CurrentRegenState));
            }
        }
        public bool IsSaving
        {
            get { return _isSaving; }
            set
            {
                if (_isSaving == value)
                    return;
                _isSaving = value;
                RaisePropertyChanged(nameof(IsSaving));
            }
        }
        public HelpPageViewModel HelpPage
        {
            get { return _helpPage; }
            set
            {
                if (Equals(_helpPage, value))
                    return;
                _helpPage = value;
                RaisePropertyChanged(nameof(HelpPage));
            }
        }
        /// <summary>
        /// Created once, on first access. It marks the current regeneration state cancelled, which
        /// Analyze checks after the server answers. It also turns the loading indicator off while
        /// still allowing cancel.
        /// </summary>
        public ICommand CmdCancelCurrentOperation => _cmdCancelCurrentOperation ?? (_cmdCancelCurrentOperation=new DelegateCommand(p =>
        {
            CurrentRegenState?.SetCancelled();
            SetLoadingState(false, canCancel: true);            
        }));

        public int SelectionPositionStart
        {
            get { return _selectionPositionStart; }
            set
            {
                if (_selectionPositionStart == value)
                    return;
                _selectionPositionStart = value;
                RaisePropertyChanged(nameof(SelectionPositionStart));
            }
        }
        public int SelectionPositionParaEnd
        {
            get { return _selectionPositionParaEnd; }
            set
            {
                if (_selectionPositionParaEnd == value)
                    return;
                _selectionPositionParaEnd = value;
                RaisePropertyChanged(nameof(SelectionPositionParaEnd));
            }
        }
        public int NumberOfParagraphs
        {
            get { return _numberOfParagraphs; }
            set
            {
                if (_numberOfParagraphs == value)
                    return;
                _numberOfParagraphs = value;
                RaisePropertyChanged(nameof(NumberOfParagraphs));
            }
        }

        public PwaSettings GlobalSettings
        {
            get { return _globalSettings; }
            set
            {
                if (Equals(_globalSettings, value))
                    return;
                _globalSettings = value;
                RaisePropertyChanged(nameof(GlobalSettings));
            }
        }

        public IPwaService PwaService
        {
            get { return _pwaService; }
            set
            {
                if (Equals(_pwaService, value))
                    return;
                _pwaService = value;
                RaisePropertyChanged(nameof(PwaService));
            }
        }

        /// <summary>
        /// True only in OnInForeground. A paused checker therefore reports false, and
        /// SetCurrentPosition falls back to the sidebar path.
        /// </summary>
        public bool RealtimeEnabled => _realtimeEnabled == RealtimeStatus.OnInForeground;

        public bool RealtimePaused => _realtimeEnabled == RealtimeStatus.Paused;
        public Action<DocTagViewModel> OnSelectionChanged
        {
            get { return _onSelectionChanged; }
            set
            {
                if (Equals(_onSelectionChanged, value))
                    return;
                _onSelectionChanged = value;
                RaisePropertyChanged(nameof(OnSelectionChanged));
            }
        }
        public bool SelectionChangeTracking
        {
            get { return _selectionChangeTracking; }
            set
            {
                if (_selectionChangeTracking == value)
                    return;
                _selectionChangeTracking = value;
                RaisePropertyChanged(nameof(SelectionChangeTracking));
            }
        }

        #endregion
        #region Realtime 

        /// <summary>
        /// Needs a checker created by StartRealtimeChecking, because _realtimeChecker is
        /// dereferenced directly. The Paused status makes the next StartRealtimeChecking call
        /// resume this checker rather than build a new one.
        /// </summary>
        public void PauseRealtimeChecking()
        {
            _realtimeChecker.Pause();
            _realtimeEnabled = RealtimeStatus.Paused;
        }

        /// <summary>
        /// Returns true when checking runs and false when the user declines. When paused, the
        /// existing checker is restarted and the wrapper argument is not used.
        /// </summary>
        public bool StartRealtimeChecking(IEditorWrapper wrapper)
        {
            if (_realtimeEnabled == RealtimeStatus.Paused)
            {
                _realtimeEnabled = RealtimeStatus.OnInForeground;
                _realtimeChecker.Start();
                return true;
            }
            {
                bool continueStart = true;
                // The event starts signaled, so for documents of normal length WaitOne returns at
                // once. For a long document it is reset, and the calling thread blocks until the
                // confirmation callback records the answer and sets it.
                var msr = new ManualResetEvent(true);

                if (wrapper.TooLongForRealtime())
                {
                    msr.Reset();
                    _userInteractions.ConfirmWithUser(
                        "This looks like a very long document. Realtime may slow performance. Are you sure you want to start realtime checking?",
                        "Long Document",
                        x =>
                        {
                            // Any result other than Yes cancels the start.
                            if (x != MessageBoxResult.Yes)
                                continueStart = false;
                            msr.Set();
                        });
                }

                msr.WaitOne();
                msr.Dispose();
                if (!continueStart)
                    return false;
                // Runs while the status is not OnInForeground, so it takes the sidebar branch.
                // Sidebar highlights are unmarked and TagCache is cleared before realtime starts
                // filling it.
                UnMarkCurrentTags();
                TagCache.OnStatsChanged += RealtimeTagsChanged;
                wrapper.OnAllBlocksChecked += RealtimeAllBlocksChecked;
                _realtimeWrapper = wrapper;
                // The writing style is passed as a delegate rather than a value, so the checker
                // reads PwaSettings.Instance whenever it invokes it.
                _realtimeChecker = new RealtimeGrammarChecker(wrapper, _documentName, TagCache,
                    _api, () => PwaSettings.Instance.WritingStyle);
                _realtimeChecker.OnConnectionStatusChanged += HandleRealtimeConnectionStatusChanged;

                RealtimeVM = new RealtimeViewModel(_window, this, _realtimeChecker.RemoveSimilarFromCache, TagCache);
                // These two events drive the queue indicator. An empty queue marks all blocks
                // checked and hides the indicator; a busy queue shows "Processing...".
                _realtimeChecker.OnQueueEmpty += (sender, args) =>
                {
                    RealtimeVM.AllBlocksChecked(true);
                    RealtimeVM.HasQueueItems = false;
                };
                _realtimeChecker.OnQueueBusy += (sender, args) =>
                {
                    RealtimeVM.HasQueueItems = true;
                    RealtimeVM.QueueText = "Processing...";
                };
                // The checker is started and a full Check(true) is requested before the status
                // becomes OnInForeground and the RealtimeEnabled change is raised.
                _realtimeChecker.Start();
                _realtimeChecker.Check(true);
                _realtimeEnabled = RealtimeStatus.OnInForeground;
                this.RaisePropertyChanged(() => RealtimeEnabled);
                return true;
            }
        }

        private void HandleRealtimeConnectionStatusChanged(object sender, ConnectionStatus e)
        {
            RealtimeVM.ConnectionStatus = e;
        }

        /// <summary>
        /// Marks the paragraph's block changed, with false as the second argument. It needs an
        /// active checker.
        /// </summary>
        public void CheckParagraph(ManagedParagraph para)
        {
            _realtimeChecker.SetBlockChanged(para, false);
        }

        private void RealtimeTagsChanged(object sender, EventArgs e)
        {
            RealtimeVM?.StatsHaveChanged();
        }

        /// <summary>
        /// Acts only when the wrapper reports false, and then passes on whether the checker's queue
        /// is empty.
        /// </summary>
        private void RealtimeAllBlocksChecked(object sender, bool e)
        {
            if (!e)
                RealtimeVM?.AllBlocksChecked(_realtimeChecker.QueueEmpty());
        }

        /// <summary>
        /// Undoes StartRealtimeChecking: unsubscribes both handlers, stops and disposes the
        /// checker, and disposes the realtime view model. Every access is null-conditional or an
        /// event removal, so it also runs when realtime was never started, as Dispose requires.
        /// </summary>
        public void StopRealtimeChecking()
        {
            TagCache.OnStatsChanged -= RealtimeTagsChanged;
            if (_realtimeWrapper != null)
                _realtimeWrapper.OnAllBlocksChecked -= RealtimeAllBlocksChecked;
            _realtimeWrapper = null;
            _realtimeChecker?.Stop();
            _realtimeChecker?.Dispose();
            _realtimeChecker = null;
            _realtimeEnabled = RealtimeStatus.Off;
            this.RaisePropertyChanged(() => RealtimeEnabled);
            RealtimeVM?.Dispose();
            RealtimeVM = null;
        }

        #endregion Realtime

        private void SetLoadingState(bool isLoading, bool canCancel = true)
        {
            InProgress = isLoading;
            CanSdkReportCancel = canCancel;
        }

        /// <summary>
        /// Moves strong marking from the previous tag to edit, then sets CurrentTag. If edit's
        /// range changed since tagging and the tag is not in undo state, the tag is reported to its
        /// parent as removed, fully unmarked, and CurrentTag returns to null. Scrolling happens
        /// only when the constructor allowed it.
        /// </summary>
        public void SetCurrentEdit(ITag edit)
        {
            if (CurrentTag != null && CurrentTag != edit)
            {
                CurrentTag.Range?.MarkNotStrong();
            }
            edit?.Range?.MarkStrong();
            CurrentTag = edit;
            if (edit?.Range != null && edit.Range.HasChanged() && !edit.IsInUndoState)
            {
                edit?.TagParent?.TagRemoved(edit);
                SelectedSuggestion = null;
                edit?.Range?.MarkNotStrong();
                edit?.Range?.UnMark();
                CurrentTag = null;
            }

            if (_canScrollIntoView)
                CurrentTag?.Range?.ScrollIntoView();
        }

        /// <summary>
        /// Stores a separate DocTagViewModel over a duplicate of the tag's range, with a no-op
        /// selection callback. ShouldIgnore and RemoveIgnore match against this copy.
        /// </summary>
        public void TagIgnored(DocTagViewModel tag)
        {
            var range = new WordRange(tag.Range.GetRange().Duplicate(""), false, "");
            _ignoredRanges.Add(new DocTagViewModel(tag.Tag, range, _userInteractions, false, t=>{}, _realtimeApi));            
        }

        public void TagUnIgnored(DocTagViewModel tag)
        {
            RemoveIgnore(tag);
        }

        public void TagRemoved(ITag tag)
        {            
        }

        /// <summary>
        /// Returns Success, Fault or AuthorizationFailure, and any exception is logged and mapped
        /// to Fault. An empty or whitespace-only document shows a message and returns Fault before
        /// any request is sent.
        /// </summary>
        public async Task<AnalysisResult> Analyze(IProgress progress, ISelectionWrapper activeDoc, CancellationToken ct, List<string>reportsToRun = null)
        {
            var retVal = AnalysisResult.Fault;
            IsSaving = false;
            try
            {
                progress?.UpdateStatus(AppStrings.AnalysisViewModel_Analyze_Loading_Text, 0, 0);                
                using (var text = activeDoc?.GetText(progress, ct, false))
                {
                    if (string.IsNullOrWhiteSpace(text?.Text))
                    {
                        _userInteractions.ShowExclamation(AppStrings.DocumentEmptyMessage, AppStrings.EmptyDocument);
                        retVal = AnalysisResult.Fault;
                        return retVal;
                    }
                    progress?.UpdateStatus(AppStrings.AnalysisViewModel_Analyze_Processing_Text, 1, 0);
                    
                    retVal = AnalysisResult.Success;
                    // GetEdits is polled every 300 ms rather than awaited, so a cancellation
                    // returns within one interval. The request itself keeps running, and its
                    // result is dropped.
                    var getEditsTask =  GetEdits(activeDoc, text, ct, reportsToRun);
                    while (!getEditsTask.IsCompleted && !ct.IsCancellationRequested)
                        await Task.Delay(300);

                    // && binds tighter than ||. The result is Fault on cancellation, on a faulted
                    // task, or on a completed task with a null result; GetEdits returns null only
                    // when cancelled after the response arrives.
                    if (ct.IsCancellationRequested || getEditsTask.IsCompleted && getEditsTask.Result == null || getEditsTask.IsFaulted)
                    {
                        retVal = AnalysisResult.Fault;
                        return retVal;
                    }
                    // GetEdits turns an API 401 error into InvalidLicense, which is reported here
                    // as AuthorizationFailure.
                    if (getEditsTask.Result?.InvalidLicense == true)
                    {
                        retVal = AnalysisResult.AuthorizationFailure;
                        return retVal;
                    }
                    var result = getEditsTask.Result;
                    DisposeTags();   // this is just for removing the existing tags. The new tags are applied separately.
                    
                    SdkTags = result?.DocTags;
                    // The old sidebar's highlights are removed before the new sidebar replaces it;
                    // otherwise they would stay marked with no owner.
                    SidebarVM?.RemoveHighlights();
                    SidebarVM = result?.SidebarVm;

                    var sdkTagsArray = SdkTags?.ToArray();
                    // A cancel through CmdCancelCurrentOperation during the request gives Fault
                    // here, although the new tags and sidebar are already installed.
                    if (CurrentRegenState.IsCancelled)
                    {
                        retVal = AnalysisResult.Fault;
                        return retVal;
                    }
                    // The editing status is shown when the tag list is null or non-empty. An empty
                    // list skips it.
                    if (!ct.IsCancellationRequested)
                        if (sdkTagsArray == null || sdkTagsArray.Any())
                        {
                            progress?.UpdateStatus(AppStrings.AnalysisViewModel_Analyze_Editing_Text, 1, 1);
                        }
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogException(e);
                retVal = AnalysisResult.Fault;
            }

            return retVal;
        }

        /// <summary>
        /// The shape of the debug dump. The lowercase property names become the JSON keys.
        /// </summary>
        public class DocumentDebug
        {
            public ApiTextFormatting[] formats { get; set; }
            public string text { get; set; }
        }

        /// <summary>
        /// Builds one TextAnalysisRequest from the whole text, its formatting, the requested
        /// reports, the writing style and AnalysisLanguage, and posts it. Cancellation is checked
        /// only after the response arrives. It does not throw: failures return an empty tag list
        /// with an error sidebar.
        /// </summary>
        private async Task<EditsResult> GetEdits(ISelectionWrapper doc, ITextPositionMap text, CancellationToken ct, List<string> reportsToRun)
        {
            try
            {
                var languageEnum = AnalysisLanguage;
                var styleEnum = PwaSettings.Instance.WritingStyle;
                var allText = text.Text;
                var formats = text.GetFormatting();
                var api = PwaApiFactory.TextApi();
                var param = new TextAnalysisRequest(allText, formats.Select(RealtimeApi.ToFormatting).ToList(),
                    reportsToRun, styleEnum, null, languageEnum);
                var textAnalysisResponse = await api.PostAsync(param);
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                DumpFormattingInformation(text);
                var editsResult = new EditsResult();
                // Null start or end positions become 0. Each tag's word is cut from the full text
                // with an inclusive end.
                var editsResponse = textAnalysisResponse?.Tags?
                    .Select(x => new ExtendedDocTag(GetErroneousWord(allText, x.StartPos ?? 0, x.EndPos ?? 0),
                        x.StartPos ?? 0, x.EndPos ?? 0, x.Report, x.Urls, x.Category, x.CategoryDisplayName,
                        x.Subcategory, x.Hint, x.Suggestions, x.IsSubTag, x.HelpId, x.Id, x.Invisible, x.Color))
                    .ToList();

                // A response without a tag list gets the error sidebar, not an empty result
                // sidebar.
                if (editsResponse == null)
                {
                    editsResult = new EditsResult { DocTags = new List<DocTagViewModel>(),
                        SidebarVm = SidebarViewModelBuilder.SidebarRebuildViewModelFromException(this, CmdCancelCurrentOperation)};
                    editsResult.SidebarVm.ReportCode = reportsToRun?.FirstOrDefault() ?? "";
                    return editsResult;
                }

                // The cache is emptied before the new highlights go in. Selecting a highlight
                // makes it the current edit and tells the sidebar.
                TagCache.Clear();
                editsResult.DocTags = TagCache.ApplyHighlights(
                                        new WholeDocumentRange(text, doc),
                                        editsResponse.ToArray(), 
                                        true, text.Text, new ApiTextStats(), t =>
                                            {
                                                SetCurrentEdit(t);
                                                SidebarVM?.SetCurrentTag(t);
                                            },
                                        _realtimeApi);
                editsResult.SidebarVm = SidebarViewModelBuilder.SidebarRebuildViewModel(this, textAnalysisResponse, CmdCancelCurrentOperation, _canScrollIntoView, editsResult.DocTags, _window);
                // Uses the first requested report code, or an empty string when none was given.
                editsResult.SidebarVm.ReportCode = reportsToRun?.FirstOrDefault() ?? "";
                return editsResult;
            }
            catch (Exception e)
            {
                var editsResult = new EditsResult { DocTags = new List<DocTagViewModel>(),
                    SidebarVm = SidebarViewModelBuilder.SidebarRebuildViewModelFromException(this, CmdCancelCurrentOperation)};
                editsResult.SidebarVm.ReportCode = reportsToRun?.FirstOrDefault() ?? "";
                // A 401 is flagged and not logged; every other exception is logged.
                if (e is ApiException ae && ae.ErrorCode == 401)
                {
                    editsResult.InvalidLicense = true;
                }
                else
                    ExceptionUtils.LogException(e);
                return editsResult;
            }
        }


        /// <summary>
        /// Runs only when a file named pwadbg.txt exists on the desktop. It then writes the text
        /// and formatting as JSON to pwa-document-debug.txt on the desktop, overwriting any earlier
        /// dump.
        /// </summary>
        private void DumpFormattingInformation(ITextPositionMap text)
        {
            string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (File.Exists(Path.Combine(desktopFolder, "pwadbg.txt")))
                File.WriteAllText(Path.Combine(desktopFolder, "pwa-document-debug.txt"), JsonConvert.SerializeObject(new DocumentDebug
                {
                    text = text.Text,
                    formats = text.GetFormatting()
                }));
        }

        /// <summary>
        /// Empties the tag list in place without disposing the tags, unlike DisposeTags.
        /// </summary>
        public void ClearAll()
        {
            SdkTags?.Clear();
            SidebarVM?.RemoveHighlights();
            SidebarVM=null;           
            _forceRedraw();
        }

        /// <summary>
        /// end is inclusive. For "hello world", start 6 and end 10 give length 5 and "world", and
        /// start equal to end gives one character. Null text gives an empty string; offsets past
        /// the text throw, which GetEdits catches.
        /// </summary>
        public static string GetErroneousWord(string text, int start, int end)
        {
            return text?.Substring(start, 1 + end - start) ?? "";
        }

        public void ResetProgress()
        {
            Ignored = 0;
            Changed = 0;
            Remaining = 0;
        }

        /// <summary>
        /// In realtime mode the checker is stopped and not restarted here. Only a COMException is
        /// swallowed, and when one occurs first, TagCache.Clear is skipped.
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
                    SidebarVM?.UnmarkAllHighlights();                
                TagCache.Clear();
            }
            catch (COMException)
            {                
            }
        }

        public void MarkCurrentTags()
        {
            SidebarVM?.MarkAllHighlights();
        }

        /// <summary>
        /// Stops realtime first, then disposes the sidebar tags; both steps work when nothing was
        /// started.
        /// </summary>
        public void Dispose()
        {
            StopRealtimeChecking();
            DisposeTags();
        }

        /// <summary>
        /// Disposes every sidebar tag and sets SdkTags to null through its setter, which raises
        /// PropertyChanged.
        /// </summary>
        void DisposeTags()
        {
            if (SdkTags != null)
            {
                foreach (var t in SdkTags)
                {
                    t.Dispose();
                }
                SdkTags = null;
            }
        }

        /// <summary>
        /// Loads only for documents with a non-empty FullName. Items whose stored text no longer
        /// matches the document are dropped. Any exception ends loading silently, and items already
        /// added are kept.
        /// </summary>
        public void LoadIgnoreData(ManagedDocument doc)
        {
            try
            {
                if (doc != null && !string.IsNullOrEmpty(doc.FullName))
                foreach (var ignoreItem in IgnoreCache.IgnoreCache.LoadItems(doc.FullName))
                {
                    var range = CreateOfficeIgnoredRange(ignoreItem, doc);
                    if (range != null)
                        _ignoredRanges.Add(range);
                }
            }
            catch
            {                
            }
        }

        /// <summary>
        /// Writes every ignored range with its current offsets and text as the stored set for this
        /// path. Errors are swallowed.
        /// </summary>
        public void SaveIgnoreData(ManagedDocument doc)
        {
            try
            {
                if (doc != null && !string.IsNullOrEmpty(doc.FullName))
                {
                    var items = new List<IgnoreItem>();
                    foreach (var ignoreItem in _ignoredRanges)
                    {
                        var item = CreateIgnoreItem(ignoreItem);
                        if (item != null)
                            items.Add(item);
                    }
                    IgnoreCache.IgnoreCache.SaveItems(doc.FullName, items.ToArray());
                }
            }
            catch
            {                
            }
        }

        /// <summary>
        /// Stores text, category, subcategory and current offsets. Report is not filled in here.
        /// </summary>
        IgnoreItem CreateIgnoreItem(DocTagViewModel ignoreItem)
        {
            return new IgnoreItem
            {
                Text = ignoreItem.Range.GetText(),
                Category = ignoreItem.Category,
                RangeStart = ignoreItem.Range.GetStart(),
                RangeEnd = ignoreItem.Range.GetEnd(),
                SubCategory = ignoreItem.Subcategory,
            };
        }

        /// <summary>
        /// For example, an item stored for offsets 10 to 15 with text "hello" is restored only if
        /// the document text there is still "hello"; otherwise the method returns null. The rebuilt
        /// tag keeps only offsets, report, category and subcategory.
        /// </summary>
        DocTagViewModel CreateOfficeIgnoredRange(IgnoreItem ignoreItem, ManagedDocument doc)
        {
            var managedRange = doc.Range().Duplicate("");
            managedRange.Start = ignoreItem.RangeStart;
            managedRange.End = ignoreItem.RangeEnd;
            if (managedRange.Text != ignoreItem.Text)
                return null;
            var range = new WordRange(managedRange, false,"");
            return new DocTagViewModel(new ExtendedDocTag("", 
                                                          ignoreItem.RangeStart, 
                                                          ignoreItem.RangeEnd, 
                                                          ignoreItem.Report??"", 
                                                          null,
                                                          ignoreItem.Category,
                                                          "", 
                                                          ignoreItem.SubCategory,
                                                          "", 
                                                          null, 
                                                          false, 
                                                          "", "", true, 0), 
                                                          range, 
                                                          _userInteractions, 
                                                          false,
                                                          t => {}, _realtimeApi);
        }

        /// <summary>
        /// Removes every entry matching on start, end, category and subcategory. ToArray is needed
        /// because the list is modified inside the loop.
        /// </summary>
        void RemoveIgnore(DocTagViewModel range)
        {
            foreach (var tagToRemove in _ignoredRanges.Where(x => x.Range.GetStart() == range.Range.GetStart() && x.Range.GetEnd() == range.Range.GetEnd() && x.Category==range.Category && x.Subcategory==range.Subcategory).ToArray())
                _ignoredRanges.Remove(tagToRemove);
        }

        /// <summary>
        /// Uses the same match as RemoveIgnore, compared against the ranges' offsets at the time of
        /// the call. The tag cache receives this method at construction.
        /// </summary>
        public bool ShouldIgnore(DocTagViewModel range)
        {
            return _ignoredRanges.Any(x => x.Range.GetStart() == range.Range.GetStart() && x.Range.GetEnd() == range.Range.GetEnd() && x.Category == range.Category && x.Subcategory ==range.Subcategory);
        }
    }
}

/*
 * View model of one reported issue, tied to a live document range: it builds the suggestion view
 * models, opens the suggestions popup when a WordRange is clicked, and carries out the accept,
 * ignore and disable-rule actions. Each action sends its usage statistic to the realtime API
 * first. It then changes the range (replaces the text or removes the highlight) and sets the tag's
 * own flags. It tells TagParent so visibility is recomputed, and finally hands the list step to
 * ParentViewModel when one is set. Dispose unhooks the click handler, drops and disposes the range
 * and raises Disposed, after which the user actions return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.UserInteractions;
using MelmeFen.Utils;
using MelmeFen.WordHighlights;
using PRITENOTextObjectModel;

namespace MelmeFen.ViewModels.Tags
{
    /// <summary>
    /// One issue found in the text, shown over its range in the document: open it, accept one of its suggestions
    /// (the range's text is replaced), ignore it or disable its rule.
    /// </summary>
    public class DocTagViewModel : ObservableObject, ITag, IDisposable
    {
        /// <summary>
        /// May be null: calls go through ?., and the report command is enabled only when it is set.
        /// </summary>
        private readonly IUserInteractions _interactions;
        private readonly bool _canScrollIntoView;
        private readonly Action<DocTagViewModel> _onSelect;
        private readonly IRealtimeApi _api;
        /// <summary>
        /// Taken from the range at construction, so it outlives Dispose clearing the range.
        /// </summary>
        private readonly ITaskRunner _taskRunner;
        private IOfficeRange _range;
        private bool _isOpen;
        private bool _isIgnored;
        private bool _isFilteredOut;
        private bool _isHovered;
        private bool _isVisibleOnScreen = true;
        private bool _isApplied;
        private Rect _helpLocation;
        private ICommand _helpCommand;
        private ICommand _reportIncorrectCommand;

        public DocTagViewModel(IExtendedDocTag tag, IOfficeRange range, IUserInteractions interactions, bool canScrollIntoView,
            Action<DocTagViewModel> onSelect, IRealtimeApi api)
        {
            Tag = tag ?? throw new ArgumentNullException(nameof(tag));
            _range = range;
            _interactions = interactions;
            _canScrollIntoView = canScrollIntoView;
            _onSelect = onSelect;
            _api = api;
            _taskRunner = range?.TaskRunner;
            // Index i is each suggestion's place in the tag's list and is sent with the accept
            // statistic. A null list gives no suggestions, so CurrentSuggestion is null and
            // AcceptCurrentSuggestion does nothing.
            Suggestions = (tag.Suggestions ?? new List<string>()).Select((x, i) => new DocTagSuggestionViewModel(this, x, i)).ToList();
            IgnoreCommand = new DelegateCommand(_ => Ignore(true));
            DisableRuleCommand = new DelegateCommand(_ => DisableRule(true));
            // Only Word ranges raise clicks; Dispose removes this handler again.
            if (_range is WordRange wordRange)
            {
                wordRange.Clicked += OnRangeClicked;
            }
        }

        public event EventHandler<DocTagViewModelOpenedEventArgs> Opened;

        public event EventHandler Disposed;

        public IExtendedDocTag Tag { get; }

        public IOfficeRange Range
        {
            get => _range;
            // The private setter raises PropertyChanged; Dispose uses it to publish the null
            // range.
            private set => Set(ref _range, value);
        }

        public string Id => Tag.Id;

        public string Text => Tag.Text;

        public string HelpId => Tag.HelpId;

        public string Category => Tag.Category;

        public string Subcategory => Tag.Subcategory;

        public string RealtimeCategory => Tag.RealtimeCategory;

        public string Hint => Tag.Hint;

        /// <summary>Start of the tag in the text of its document range (its block, or the analysed text).</summary>
        public int StartPos => Tag.StartPosInDoc;

        /// <summary>Last character of the tag (inclusive) in the text of its document range.</summary>
        public int EndPos => Tag.EndPosInDoc;

        /// <summary>The block (paragraph) the tag was found in by the realtime checker; null for whole-text analyses.</summary>
        public IDocumentBlock Block { get; internal set; }

        /// <summary>
        /// Told of visibility changes, of text replacements with their length change, and of
        /// removal when no parent list is set.
        /// </summary>
        public HighlightTagCache TagParent { get; internal set; }

        /// <summary>
        /// When set, it takes over what happens to the list after an action. When null,
        /// ApplySuggestion closes the tag and removes it from the cache itself.
        /// </summary>
        public IDocTagParent ParentViewModel { get; set; }

        public IAnalysisContext AnalysisContext { get; internal set; }

        /// <summary>
        /// Falls back to the analysis context's runner when the range had none.
        /// </summary>
        public ITaskRunner TextTaskRunner => _taskRunner ?? AnalysisContext?.TextTaskRunner;

        public IReadOnlyList<DocTagSuggestionViewModel> Suggestions { get; }

        /// <summary>
        /// The first suggestion, or null when there are none.
        /// </summary>
        public DocTagSuggestionViewModel CurrentSuggestion => Suggestions.FirstOrDefault();

        public ICommand IgnoreCommand { get; }

        public ICommand DisableRuleCommand { get; }

        public ICommand HelpCommand => _helpCommand ?? (_helpCommand = new DelegateCommand(_ => ShowHelp()));

        public bool IsHelpAvailable => _api != null && Tag.HelpArticleId.HasValue;

        /// <summary>Opens the report-incorrect dialog for the tag, where the window's interactions allow it.</summary>
        public ICommand ReportIncorrectCommand => _reportIncorrectCommand ?? (_reportIncorrectCommand =
            new DelegateCommand(_ => _interactions.ReportIncorrectSuggestion(this, true), _ => AllowReportIncorrect));

        public bool AllowReportIncorrect => _interactions?.AllowReportIncorrect == true;

        /// <summary>
        /// Category strings are compared exactly, with case.
        /// </summary>
        public bool IsTermInformation => Tag.Category == "TERM_INFORMATION";

        public bool IsSpelling => Tag.Category == "grammarspelling" || Tag.Category == "TERM_DEPRECATED";

        public bool IsSimpleStyleGuideTag => Tag.IsSimpleStyleGuideTag();

        /// <summary>
        /// An empty or null state gives None. "locked" or "required" in any case gives Locked, and
        /// any other value gives Premium, e.g. "Required" gives Locked and "trial" gives Premium.
        /// </summary>
        public PremiumDocTagState PremiumState
        {
            get
            {
                var state = Tag.PremiumState;
                if (string.IsNullOrEmpty(state))
                {
                    return PremiumDocTagState.None;
                }
                return state.Equals("locked", StringComparison.OrdinalIgnoreCase) || state.Equals("required", StringComparison.OrdinalIgnoreCase)
                    ? PremiumDocTagState.Locked
                    : PremiumDocTagState.Premium;
            }
        }

        /// <summary>The suggestions are kept back until the user buys a plan.</summary>
        public bool PremiumRequired => PremiumState == PremiumDocTagState.Locked;

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Setting true goes through Open(null), so Opened fires with the default options (bring
        /// into view, no popup). Setting false only clears the flag.
        /// </summary>
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                if (value == _isOpen)
                {
                    return;
                }
                if (value)
                {
                    Open(null);
                }
                else
                {
                    Set(ref _isOpen, false);
                }
            }
        }

        public bool IsIgnored
        {
            get => _isIgnored;
            private set
            {
                // Set returns true only on a real change, so the cache is told once per change.
                if (Set(ref _isIgnored, value))
                {
                    TagParent?.TagVisibilityChanged(this);
                }
            }
        }

        public bool IsFilteredOut
        {
            get => _isFilteredOut;
            set
            {
                if (Set(ref _isFilteredOut, value))
                {
                    TagParent?.TagVisibilityChanged(this);
                }
            }
        }

        public bool IsHovered
        {
            get => _isHovered;
            set => Set(ref _isHovered, value);
        }

        /// <summary>Whether the tag lies in the part of the document shown on screen.</summary>
        public bool IsVisibleOnScreen
        {
            get => _isVisibleOnScreen;
            set => Set(ref _isVisibleOnScreen, value);
        }

        /// <summary>True once the text of the tag was replaced (by a suggestion or a rephrasing).</summary>
        public bool IsApplied => _isApplied;

        /// <summary>
        /// The replacement was made, but the live range again holds the tag's original text. For
        /// example, "teh" was replaced by "the" and an undo put "teh" back.
        /// </summary>
        public bool IsInUndoState => _isApplied && _range != null && !_range.IsDisposed && _range.GetText(false) == Tag.Text;

        /// <summary>
        /// Passing ignoreFiltering as true counts filtered-out tags as visible; clicks and
        /// ConsistencyTagGroup use that.
        /// </summary>
        public bool ShouldBeVisible(bool ignoreFiltering = false)
        {
            return !IsDisposed && !_isIgnored && !_isApplied && !Tag.Invisible && (ignoreFiltering || !_isFilteredOut)
                   && _range != null && !_range.IsDisposed;
        }

        public void Open(DocTagViewModelOpenOptions options)
        {
            if (IsDisposed)
            {
                return;
            }
            options = options ?? new DocTagViewModelOpenOptions();
            // The field is set directly, so PropertyChanged and Opened are raised on each call,
            // even when the tag is already open.
            _isOpen = true;
            RaisePropertyChanged(nameof(IsOpen));
            Opened?.Invoke(this, new DocTagViewModelOpenedEventArgs(options.BringIntoView, options.OpenPopup));
        }

        public void BringIntoView(bool select)
        {
            if (_range == null || _range.IsDisposed)
            {
                return;
            }
            if (_canScrollIntoView)
            {
                _range.ScrollIntoView();
            }
            // A range that can't report bounding rectangles is selected whatever select says.
            if (select || !_range.SupportsBoundingRectangles)
            {
                _range.Select();
            }
        }

        /// <summary>Replaces the text of the tag's range by the suggestion, then lets the list move on.</summary>
        public virtual void ApplySuggestion(DocTagSuggestionViewModel suggestion, bool moveNext, bool openPopup)
        {
            // Local copy, so the checked range is the one used even if Dispose clears the field
            // meanwhile.
            var range = _range;
            if (IsDisposed || range == null || range.IsDisposed || suggestion == null)
            {
                return;
            }

            // The length is measured before SetText. For a range 10..15 replaced by "ab", the
            // cache is told 2 - 5 = -3.
            var oldLength = range.GetEnd() - range.GetStart();
            // Sent before the text changes, so the statistic carries the tag's original text.
            SendUserActionStatistic(ApiActionTypeEnum.Accept, suggestion.Text, suggestion.Index, ApiActionSourceEnum.Inline, moveNext);
            range.SetText(suggestion.Text);
            TagParent?.TextReplaced(this, suggestion.Text.Length - oldLength);
            MarkAsApplied();

            if (ParentViewModel != null)
            {
                ParentViewModel.ApplySuggestion(this, suggestion, moveNext, openPopup);
            }
            else
            {
                // No parent list: the tag closes and leaves the cache on its own.
                IsOpen = false;
                TagParent?.Remove(this);
            }
        }

        public void AcceptCurrentSuggestion()
        {
            ApplySuggestion(CurrentSuggestion, false, false);
        }

        /// <summary>The text of the tag was replaced: its highlight goes.</summary>
        public void MarkAsApplied()
        {
            // Runs once: a repeat call neither unmarks nor notifies again.
            if (_isApplied)
            {
                return;
            }
            _isApplied = true;
            _range?.UnMark();
            RaisePropertyChanged(nameof(IsApplied));
            TagParent?.TagVisibilityChanged(this);
        }

        public void Ignore(bool moveNext, bool openPopup = false)
        {
            if (IsDisposed || _isIgnored)
            {
                return;
            }
            // An ignore is reported to the API as a Learn action.
            SendUserActionStatistic(ApiActionTypeEnum.Learn, null, null, ApiActionSourceEnum.Inline, moveNext);
            // The IsIgnored setter tells the cache; UnMark then removes the highlight.
            IsIgnored = true;
            _range?.UnMark();
            ParentViewModel?.Ignore(this, moveNext, openPopup);
        }

        /// <summary>Stops the rule behind the tag from flagging this text again.</summary>
        public void DisableRule(bool moveNext, bool openPopup = false)
        {
            if (IsDisposed)
            {
                return;
            }
            // The async call's task is not awaited; the tag is hidden at once. The parent is asked
            // with confirm as false.
            _api?.AddIgnorePatternAsync(Tag.Report, Category, Subcategory, Text, HelpId);
            IsIgnored = true;
            _range?.UnMark();
            ParentViewModel?.DisableRule(this, moveNext, false, openPopup);
        }

        public void SetHelpLocation(Rect location)
        {
            // Read when help is shown, so it should be set before HelpCommand runs.
            _helpLocation = location;
        }

        public void SendUserActionStatistic(ApiActionTypeEnum actionType, string suggestedText, int? suggestionIndex,
            ApiActionSourceEnum? source, bool? alsoMoveNext = null)
        {
            // The last flag is true for both Premium and Locked tags.
            _api?.SendUserAction(actionType, Category, Text, suggestedText, HelpId, Tag.Report, suggestionIndex, alsoMoveNext, source,
                AnalysisContext?.DocumentSettings?.DocumentType, PremiumState != PremiumDocTagState.None);
        }

        /// <summary>Marks the tag ignored without telling anyone (a tag the user ignored before).</summary>
        internal void SetIgnored()
        {
            // Sets the field only: no PropertyChanged, no cache notification and no statistic.
            _isIgnored = true;
        }

        private void ShowHelp()
        {
            if (!IsHelpAvailable)
            {
                return;
            }
            // Captured now, so a later SetHelpLocation doesn't move the popup for this request.
            // The callback hands the popup to TaskRunner.Instance.
            var location = _helpLocation;
            _api.GetHelpForErrorQueued(Tag.HelpArticleId.Value, help => TaskRunner.Instance.BeginInvoke(() => _interactions?.HelpPopup(help, location), false));
        }

        private void OnRangeClicked(object sender, RangeClickedEventArgs e)
        {
            // Clicks on disposed, ignored, applied or invisible tags do nothing; a filtered-out
            // tag still opens.
            if (IsDisposed || !ShouldBeVisible(true))
            {
                return;
            }
            _onSelect?.Invoke(this);
            _interactions?.ShowSuggestionsPopup(this, e.Point);
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // Set first, so calls made while disposing (for example from event handlers) return
            // early.
            IsDisposed = true;
            var range = _range;
            if (range != null)
            {
                if (range is WordRange wordRange)
                {
                    wordRange.Clicked -= OnRangeClicked;
                }
                // The property is cleared before the range is disposed, so observers see null and
                // ShouldBeVisible turns false.
                Range = null;
                range.Dispose();
            }
            IsOpen = false;
            // Lets owners such as ConsistencyTagGroup drop the tag.
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}

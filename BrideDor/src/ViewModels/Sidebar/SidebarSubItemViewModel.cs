/*
 * Keeps the sidebar entry for one analysis sub item, which groups the document highlight tags
 * (DocTagViewModel) that belong to it. It tracks which tag is current, steps between tags, hides
 * or shows their ranges, expands or collapses the entry, and handles accept, ignore and disable on
 * tags. Changes to Tags and CurrentTag re-raise every property computed from the list or the
 * index, and ParentGlobal is kept informed of position, filtering and removed tags. Range
 * visibility work is queued on the window's TextTaskRunner, and removals from Tags are queued on
 * TaskRunner.Instance. DisplayText and MoveNext dereference ParentGlobal directly, so it must be
 * set before those paths run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using BrideDor.PritenoService;
using BrideDor.ViewModels.Sidebar.CategoryVisuals;
using BrideDor.ViewModels.Tags;
using BrideDor.Views;
using PRITENOOfficeMonitor;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Utils;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Tags;
using TelroRia.SDK.Model;
using Task = System.Threading.Tasks.Task;

namespace BrideDor.ViewModels.Sidebar
{
    /// <summary>
    /// Acts as the IDocTagParent of its tags: SetIsExpanded assigns this instance as
    /// ParentViewModel of every tag.
    /// </summary>
    public class SidebarSubItemViewModel : ViewModelBase, IDocTagParent
    {
        /// <summary>
        /// Supplies the TextTaskRunner that range visibility changes are queued on, and is passed
        /// along when a range is clicked to open its popup.
        /// </summary>
        private readonly IOverlaidWindow _window;
        private DocTagViewModel _currentTag;
        private bool _isExpanded;
        private bool _isExpansionAllowed = true;
        private DelegateCommand _hideAllCommand;
        private bool _isFiltered;
        private bool _isHidden;
        private DelegateCommand _cmdUp;
        private DelegateCommand _cmdDown;
        private bool _isHovered;
        /// <summary>
        /// Together with Tags.Count this decides whether DisplayText shows a count and whether the
        /// entry is struck through.
        /// </summary>
        private int _initialNumberOfTags;
        private bool _isReportNode;
        private bool _isAutoSelectTag = true;
        private string _text;
        private bool? _isHelpAvailable;
        private SidebarViewModel _parentGlobal;
        private bool _hasNextItem;
        private bool _hasPrevItem;
        private ObservableCollection<string> _tagIds = new ObservableCollection<string>();
        private bool _isSuggestion;
        private bool _isRemoveTagOnAccept = true;
        private string _hint;

        public ObservableCollection<DocTagViewModel> Tags { get; } = new ObservableCollection<DocTagViewModel>();
        public ObservableCollection<DocTagViewModel> AcceptedTags { get; } = new ObservableCollection<DocTagViewModel>();

        public SidebarSubItemViewModel(ExternalAnalysisSummarySubItem item, IOverlaidWindow window)
        {
            // A null item throws at once; window is stored as given.
            Item = item ?? throw new ArgumentNullException(nameof(item));
            _window = window;

            // Counts, index, emptiness and expansion are all computed from Tags with no backing
            // field, so every add, remove or reset must announce them here. Reading CmdDown and
            // CmdUp also creates the commands if they do not exist yet.
            Tags.CollectionChanged += (sender, args) =>
            {
                RaisePropertyChanged(nameof(NumberOfTags));
                RaisePropertyChanged(nameof(CurrentTagIndex));
                RaisePropertyChanged(nameof(IsStrikeThrough));
                RaisePropertyChanged(nameof(IsEmpty));
                RaisePropertyChanged(nameof(IsEmptyOrHidden));
                RaisePropertyChanged(nameof(IsExpanded));
                RaisePropertyChanged(nameof(DisplayText));
                this.CmdDown.RaiseCanExecuteChanged();
                this.CmdUp.RaiseCanExecuteChanged();

            };
        }

        public ExternalAnalysisSummarySubItem Item { get; }

        public bool IsFiltered
        {
            get
            {
                return _isFiltered;
            }
            set
            {
                if (_isFiltered == value)
                    return;
                _isFiltered = value;
                RaisePropertyChanged(nameof(IsFiltered));
            }
        }

        public ICommand HideAllCommand
        {
            get
            {
                // The event name is chosen before toggling, and IsHidden is passed as the target
                // visibility, so a hidden entry is shown and a shown entry is hidden.
                return _hideAllCommand ?? (_hideAllCommand = new DelegateCommand(x =>
                {
                    var eventName = IsHidden ? "Error - show" : "Error - hide";
                    TrackEditAction(eventName);
                    OpSetVisibility(IsHidden, true);
                }));
            }
        }

        public DelegateCommand CmdUp
        {
            get
            {
                return _cmdUp ?? (_cmdUp = new DelegateCommand(CmdUpExecute, CmdUpCanExecute));
            }
        }

        public DelegateCommand CmdDown
        {
            get
            {
                return _cmdDown ?? (_cmdDown = new DelegateCommand(CmdDownExecute, CmdDownCanExecute));
            }
        }

        public int InitialNumberOfTags
        {
            get
            {
                return _initialNumberOfTags;
            }
            internal set
            {
                if (_initialNumberOfTags == value)
                    return;
                // DisplayText and IsStrikeThrough both test InitialNumberOfTags > 0, so they
                // change with it.
                _initialNumberOfTags = value;
                RaisePropertyChanged(nameof(DisplayText));
                RaisePropertyChanged(nameof(IsStrikeThrough));
                RaisePropertyChanged(nameof(InitialNumberOfTags));
            }
        }

        public int NumberOfTags
        {
            get
            {
                return Tags.Count;
            }
        }

        public string EyeImage
        {
            get
            {
                return IsHidden ? BrideDor.Resources.IconPathStrings.StrikedHideIcon : BrideDor.Resources.IconPathStrings.HideAllIcon;
            }
        }

        /// <summary>
        /// isVisible is the target state. The early return fires when IsHidden already equals
        /// !isVisible, e.g. IsHidden false with isVisible true.
        /// </summary>
        public void OpSetVisibility(bool isVisible, bool updateUi)
        {
            if (IsHidden == !isVisible)
                return;

            if (IsHidden)
            {
                // When revealing, the current tag is scrolled into view before its ranges are made
                // visible again.
                if (updateUi)
                    CurrentTag?.BringIntoView(false);

                _window.TextTaskRunner.BeginInvoke(() =>
                {
                    // ToList copies the list when the queued work runs, so the loop walks a fixed
                    // list of tags.
                    Tags?.ToList().ForEach((y) => y.Range?.SetInvisible(false));
                    
                });
            }
            else
            {
                _window.TextTaskRunner.BeginInvoke(() =>
                {
                    Tags?.ToList().ForEach((y) => y.Range?.SetInvisible(true));
                });
            }



            // The flip comes after the range work is queued, so the branch above was chosen from
            // the old state. A newly hidden entry is also collapsed.
            IsHidden = !IsHidden;
            if (IsHidden)
                SetIsExpanded(false);

            // IsFiltered mirrors IsHidden; with updateUi the parent re-applies its filter and
            // redraws.
            IsFiltered = IsHidden;
            if (updateUi)
            {
                ParentGlobal?.ItemFilterChanged();
                ParentGlobal?.AnalysisViewModel.ForceRedraw();
            }
        }

        /// <summary>
        /// Moving up needs a previous tag and a visible entry.
        /// </summary>
        private bool CmdUpCanExecute(object obj)
        {
            return HasPrevItem && !IsHidden;
        }

        private void CmdUpExecute(object obj)
        {
            var eventName = "Error - go to previous";
            TrackEditAction(eventName);
            if (Tags == null || Tags.Count == 0)
                return; // Not possible

            // IndexOf gives -1 when CurrentTag is null or not in Tags; that case and the first tag
            // both leave the selection as it is. With three tags and index 2, the current tag
            // becomes index 1.
            int currentIndex = Tags?.IndexOf(CurrentTag) ?? -1;
            if (currentIndex <= 0)
                return; // Not possible

            var toShow = Tags[--currentIndex];
            CurrentTag = toShow;


            // The parent learns the new position for this item, then the tag is scrolled into
            // view. Both commands are refreshed because their CanExecute depends on the new index.
            ParentGlobal?.SetCurrentPosition(CurrentTag, this, false);
            CurrentTag?.BringIntoView(true);
            _cmdUp.RaiseCanExecuteChanged();
            _cmdDown.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(NumberOfTags));
            RaisePropertyChanged(nameof(CurrentTagIndex));
        }
        private void CmdDownExecute(object obj)
        {
            var eventName = "Error - go to next";
            TrackEditAction(eventName);
            if (Tags == null || Tags.Count == 0)
                return; // Not possible

            int currentIndex = Tags?.IndexOf(CurrentTag) ?? -1;
            // With three tags, an index of 2 stops here, while -1 (no current tag) passes and ++
            // selects index 0.
            if (currentIndex >= Tags.Count - 1)
                return; // Not possible

            var toShow = Tags[++currentIndex];
            CurrentTag = toShow;

            ParentGlobal?.SetCurrentPosition(CurrentTag, this, false);
            CurrentTag?.BringIntoView(true);
            _cmdUp.RaiseCanExecuteChanged();
            _cmdDown.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(NumberOfTags));
            RaisePropertyChanged(nameof(CurrentTagIndex));
        }

        /// <summary>
        /// Moving down needs a following tag and a visible entry.
        /// </summary>
        private bool CmdDownCanExecute(object obj)
        {
            return HasNextItem && !IsHidden;
        }

        public bool IsReportNode
        {
            get
            {
                return _isReportNode;
            }
            set
            {
                if (_isReportNode == value)
                    return;
                _isReportNode = value;
                // Report nodes are not made the parent's current sub item when they expand.
                RaisePropertyChanged(nameof(HideAllCommand));
                RaisePropertyChanged(nameof(IsReportNode));
            }
        }

        public bool IsExpansionAllowed
        {
            get
            {
                return _isExpansionAllowed;
            }
            set
            {
                if (value == _isExpansionAllowed)
                    return;
                _isExpansionAllowed = value;
                RaisePropertyChanged(nameof(HideAllCommand));
                RaisePropertyChanged(nameof(IsExpansionAllowed));
                // Turning expansion off also collapses the entry.
                if (!_isExpansionAllowed)
                    SetIsExpanded(false);
            }
        }

        public bool IsExpanded
        {
            get
            {
                // An entry with no tags reads as collapsed even when the flag is set.
                return _isExpanded && Tags.Count > 0;
            }
            set
            {
                if (_isExpanded == value)
                    return;
                // The early return compares the raw field, but the event name uses the getter,
                // which also requires at least one tag.
                var eventName = IsExpanded ? "Error - collapse" : "Error - expand";
                TrackEditAction(eventName);
                // SetIsExpanded may refuse the change when expansion is not allowed; the
                // notifications are raised anyway.
                SetIsExpanded(value);
                RaisePropertyChanged(nameof(HideAllCommand));
                RaisePropertyChanged(nameof(IsHideVisible));
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Expands or collapses without tracking a metric; bringIntoView lets callers skip
        /// scrolling to the current tag.
        /// </summary>
        internal void SetIsExpanded(bool value, bool bringIntoView = true)
        {
            if (_isExpanded == value)
                return;
            // Expanding is refused while not allowed; collapsing always goes through.
            if (value && !IsExpansionAllowed)
                return;
            _isExpanded = value;
            if (_isExpanded)
            {
                foreach (var item in Tags)
                    item.ParentViewModel = this;
            }

            // An expanded non-report entry becomes the parent's current sub item, and its current
            // tag becomes the current position.
            if (!IsReportNode && _isExpanded && ParentGlobal != null)
            {
                ParentGlobal.CurrentSubItem = this;
                ParentGlobal.SetCurrentPosition(CurrentTag, this, false);
            }

            // IsAutoSelectTag is passed on to BringIntoView.
            if (bringIntoView && _isExpanded)
                CurrentTag?.BringIntoView(IsAutoSelectTag);

            RaisePropertyChanged(nameof(IsExpanded));
            RaisePropertyChanged(nameof(IsHideVisible));

        }

        public bool IsHovered
        {
            get
            {
                return _isHovered;
            }
            set
            {
                if (value == _isHovered)
                    return;
                _isHovered = value;
                RaisePropertyChanged(nameof(IsHovered));
                RaisePropertyChanged(nameof(IsHideVisible));
            }
        }

        public bool IsHideVisible
        {
            get
            {
                // The hide button shows while the entry is expanded or the pointer is over it.
                return IsExpanded || IsHovered;
            }
        }

        public bool IsAutoSelectTag
        {
            get
            {
                return _isAutoSelectTag;
            }
            set
            {
                if (_isAutoSelectTag == value)
                    return;
                _isAutoSelectTag = value;
                RaisePropertyChanged(nameof(HideAllCommand));
                RaisePropertyChanged(nameof(IsAutoSelectTag));
            }
        }

        public string Text
        {

            get
            {
                return _text;
            }
            set
            {
                // Ordinal comparison; DisplayText is built from Text, so it is refreshed too.
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;
                _text = value;
                RaisePropertyChanged(nameof(DisplayText));
                RaisePropertyChanged(nameof(Text));
            }
        }

        public bool? IsHelpAvailable
        {
            get
            {
                return _isHelpAvailable;
            }
            set
            {
                if (IsHelpAvailable == value)
                    return;
                _isHelpAvailable = value;
                RaisePropertyChanged(nameof(IsHelpAvailable));
            }
        }

        public SidebarViewModel ParentGlobal
        {
            get
            {
                return _parentGlobal;
            }
            set
            {
                // PritenoService, DisplayText and IsNextTagByGroup are all read through the
                // parent, so they are announced again when it changes.
                if (Equals(_parentGlobal, value))
                    return;
                _parentGlobal = value;
                RaisePropertyChanged(nameof(HideAllCommand));
                RaisePropertyChanged(nameof(CmdUp));
                RaisePropertyChanged(nameof(CmdDown));
                RaisePropertyChanged(nameof(PritenoService));
                RaisePropertyChanged(nameof(DisplayText));
                RaisePropertyChanged(nameof(IsNextTagByGroup));
                RaisePropertyChanged(nameof(ParentGlobal));
            }
        }

        public IPritenoService PritenoService
        {
            get
            {
                // Null when there is no parent or no analysis view model.
                return ParentGlobal?.AnalysisViewModel?.PwaService;
            }
        }

        public string DisplayText
        {
            get
            {
                // The count is appended only when the item started with tags and the report code
                // is not "rewrite": Text "Passive" with 3 tags shows "Passive(3)", and after every
                // tag is removed it shows "Passive(0)".
                if (InitialNumberOfTags > 0 && ParentGlobal.ReportCode != "rewrite")
                {
                    return $"{Text}({Tags.Count})";
                }
                return Text;
            }
        }

        public int CurrentTagIndex
        {
            get
            {
                if (Tags != null)
                {
                    // One-based position; a null or unknown CurrentTag gives 0.
                    return Tags.IndexOf(CurrentTag) + 1;
                }
                else
                    return 1;
            }
        }

        public bool HasNextItem
        {
            get
            {
                // Tags is created at construction and never replaced, so both HasValue checks
                // pass. With 3 tags, index 1 gives true, index 2 false, and -1 true. The setter
                // stores nothing; it only raises notifications when the given value differs from
                // the computed one.
                var indx = Tags?.IndexOf(CurrentTag);
                if (!indx.HasValue)
                    return false;
                var count = this.Tags?.Count;
                if (!count.HasValue)
                    return false;
                return indx.GetValueOrDefault(-1) < (count ?? -1) - 1;
            }
            set
            {
                if (HasNextItem == value)
                    return;
                RaisePropertyChanged(nameof(CmdDown));
                RaisePropertyChanged(nameof(CmdUp));
                RaisePropertyChanged(nameof(HasNextItem));
            }
        }

        public bool HasPrevItem
        {
            get
            {
                var indx = Tags?.IndexOf(CurrentTag);
                if (!indx.HasValue)
                    return false;
                var count = this.Tags?.Count;
                if (!count.HasValue)
                    return false;
                // True for any index above 0, e.g. index 1 of 2. A missing current tag (-1) gives
                // false.
                return indx.GetValueOrDefault(-1) > 0 && (count ?? -1) > 1;
            }
            set
            {
                if (HasPrevItem == value)
                    return;
                RaisePropertyChanged(nameof(CmdUp));
                RaisePropertyChanged(nameof(CmdDown));
                RaisePropertyChanged(nameof(HasPrevItem));
            }
        }

        public ObservableCollection<string> TagIds
        {
            get { return _tagIds; }
            set
            {
                // ObservableCollection does not override Equals, so only a different instance is
                // stored and announced.
                if (Equals(TagIds, value))
                    return;
                _tagIds = value;
                RaisePropertyChanged(nameof(TagIds));
            }
        }

        public bool IsSuggestion
        {
            get { return _isSuggestion; }
            set
            {
                if (_isSuggestion == value)
                    return;

                _isSuggestion = value;
                RaisePropertyChanged(nameof(IsSuggestion));
            }
        }

        public bool CanAddToDictionary
        {
            get
            {
                // True only when there is a current tag and it is a spelling tag.
                return CurrentTag?.IsSpelling ?? false;
            }
        }

        public bool IsSpellingCategory
        {
            get
            {
                return CurrentTag?.IsSpelling ?? false;
            }
        }

        /// <summary>
        /// Sets both flags directly, so unlike OpSetVisibility it neither collapses nor redraws. It
        /// queues all ranges visible and lets the parent re-filter.
        /// </summary>
        internal void UnFilter()
        {
            IsHidden = false;
            IsFiltered = false;
            _window.TextTaskRunner.BeginInvoke(() =>
            {
                Tags?.ToList().ForEach(y =>
                {
                    y?.Range?.SetInvisible(false);
                });
            });
            ParentGlobal?.ItemFilterChanged();
        }

        public DocTagViewModel CurrentTag
        {
            get
            {
                return _currentTag;
            }
            set
            {
                // Reference comparison; setting the same tag raises nothing.
                if (_currentTag == value)
                    return;
                _currentTag = value;
                RaisePropertyChanged(nameof(HideAllCommand));
                RaisePropertyChanged(nameof(CmdUp));
                RaisePropertyChanged(nameof(CmdDown));
                RaisePropertyChanged(nameof(CurrentTagIndex));
                RaisePropertyChanged(nameof(HasNextItem));
                RaisePropertyChanged(nameof(HasPrevItem));
                RaisePropertyChanged(nameof(CanAddToDictionary));
                RaisePropertyChanged(nameof(IsSpellingCategory));
                RaisePropertyChanged(nameof(CurrentTag));
                // The command states, count and index are raised once more from work queued on
                // TaskRunner.Instance.
                TaskRunner.Instance.BeginInvoke(() =>
                {
                    CmdUp.RaiseCanExecuteChanged();
                    CmdDown.RaiseCanExecuteChanged();
                    RaisePropertyChanged(nameof(NumberOfTags));
                    RaisePropertyChanged(nameof(CurrentTagIndex));

                }, false);

            }
        }

        public bool IsRemoveTagOnAccept
        {
            get { return _isRemoveTagOnAccept; }
            set
            {
                if (_isRemoveTagOnAccept == value)
                    return;

                _isRemoveTagOnAccept = value;
                RaisePropertyChanged(nameof(IsRemoveTagOnAccept));
            }
        }

        public bool IsHidden
        {
            get
            {
                return _isHidden;
            }
            set
            {
                if (_isHidden == value)
                    return;
                _isHidden = value;
                RaisePropertyChanged(nameof(HideAllCommand));
                RaisePropertyChanged(nameof(CmdUp));
                RaisePropertyChanged(nameof(CmdDown));
                RaisePropertyChanged(nameof(EyeImage));
                RaisePropertyChanged(nameof(IsHidden));
                // The null-conditional calls refresh only commands that exist, without creating
                // them.
                _cmdUp?.RaiseCanExecuteChanged();
                _cmdDown?.RaiseCanExecuteChanged();
                RaisePropertyChanged(nameof(IsStrikeThrough));
                RaisePropertyChanged(nameof(IsEmptyOrHidden));
            }
        }

        public string Hint
        {
            get
            {
                return _hint;
            }
            set
            {
                if (string.Equals(_hint, value, StringComparison.Ordinal))
                    return;
                _hint = value;
                RaisePropertyChanged(nameof(Hint));
            }
        }

        public bool IsNextTagByGroup
        {
            get
            {
                // False when any link in the chain to the global settings is missing.
                return ParentGlobal?.AnalysisViewModel?.GlobalSettings?.IsJumpToNextInCategory ?? false;
            }
        }

        public void ApplySuggestion(DocTagViewModel docTagViewModel, DocTagSuggestionViewModel first, bool moveNext, bool openPopup)
        {
            // The move happens first, while the accepted tag is still in Tags, so MoveNext can
            // find its index.
            if (moveNext)
                MoveNext(openPopup);

            docTagViewModel.IsOpen = false;
            TaskRunner.Instance.BeginInvoke(() =>
            {
                // Removal from Tags is queued, but the parent is told at once.
                Tags.Remove(docTagViewModel);
            }, false);
            ParentGlobal?.RemoveTag(docTagViewModel);
        }

        /// <summary>
        /// When leaveItem is false and a later tag exists, it becomes current. Otherwise the
        /// selection wraps to the first tag. When leaving, or when only one tag remains (the one
        /// being handled), the parent picks the next suggestion elsewhere. With openPopup and
        /// available endpoints it searches the document from one past the tag's start; otherwise it
        /// searches the sidebar. With 3 tags at index 2, the selection wraps to index 0.
        /// </summary>
        private void MoveNext(bool openPopup, bool leaveItem = false)
        {
            if (CurrentTag != null)
            {
                int currentIndex = Tags.IndexOf(CurrentTag);
                if (!leaveItem && currentIndex < Tags.Count - 1)
                {
                    CurrentTag = Tags[currentIndex + 1];
                }
                else if (Tags.Any())
                {
                    if (!leaveItem)
                        CurrentTag = Tags[0];
                    if (leaveItem || Tags.Count == 1)
                        CurrentTag = openPopup && CurrentTag.Range.CanGetEndpoints ? ParentGlobal.SelectNextSuggestionTagInDocument(CurrentTag.Range.GetStart() + 1) : ParentGlobal.SelectNextSuggestionTagInSidebar(this, CurrentTag);
                }
            }

            // Null is passed as the sub item because the new current tag may belong to another
            // entry.
            ParentGlobal?.SetCurrentPosition(CurrentTag, null, false);

            if (CurrentTag != null)
            {
                // With openPopup, the range gets a click at a default point so its popup opens;
                // otherwise the tag is only scrolled into view.
                if (openPopup)
                    CurrentTag.Range.NotifyClicked(null, new System.Drawing.Point(), _window);
                else
                    CurrentTag.BringIntoView(true);
            }
        }

        public void DisableRule(DocTagViewModel docTagViewModel, bool moveNext, bool confirm, bool openPopup)
        {
            // Every tag of the entry is taken, not only the given one, and a snapshot is used
            // because removal can change Tags. Ranges are unmarked, the selection leaves this
            // item, and then each tag is removed through the parent.
            DocTagViewModel[] itemsToRemove = Tags.ToArray();
            foreach (var itemToRemove in itemsToRemove)
            {
                itemToRemove.Range?.UnMark();
            }
            if (moveNext)
                MoveNext(openPopup, true);

            foreach (var itemToRemove in itemsToRemove)
            {
                ParentGlobal?.RemoveTag(itemToRemove);
            }
        }

        public bool IsStrikeThrough
        {
            get
            {
                // Struck through when the entry started with tags and now has none or is hidden;
                // with InitialNumberOfTags 0 it never is.
                return IsEmptyOrHidden && InitialNumberOfTags > 0;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return Tags.Count == 0;
            }
        }

        public bool IsEmptyOrHidden
        {
            get
            {
                return IsEmpty || IsHidden;
            }
        }

        public bool IsRealtime
        {
            get
            {
                // Sidebar entries always report false here.
                return false;
            }
        }

        /// <summary>
        /// Follows the same order as ApplySuggestion, then also reports the ignore to the analysis
        /// view model and unmarks the range. The popup is not closed here.
        /// </summary>
        public void Ignore(DocTagViewModel docTagViewModel, bool moveNext, bool openPopup)
        {
            if (moveNext)
                MoveNext(openPopup);
            TaskRunner.Instance.BeginInvoke(() =>
            {
                Tags.Remove(docTagViewModel);
            }, false);
            ParentGlobal?.RemoveTag(docTagViewModel);
            ParentGlobal?.AnalysisViewModel?.TagIgnored(docTagViewModel);
            docTagViewModel.Range?.UnMark();
        }

        public void RegisterTag(DocTagViewModel tag)
        {
            // Does nothing when there is no parent.
            ParentGlobal?.RegisterHighlight(tag.Range);
        }

        /// <summary>
        /// Every tag gets the same absolute rectangle.
        /// </summary>
        public void SetHelpLocation(Rect absolute)
        {
            if (Tags != null)
            {
                foreach (var docTagViewModel in Tags)
                {
                    docTagViewModel.SetHelpLocation(absolute);
                }
            }
        }

        /// <summary>
        /// Callers going through IDocTagParent always get NotSupportedException from this entry.
        /// </summary>
        DocTagViewModel IDocTagParent.GetNextItem(DocTagViewModel current, Func<DocTagViewModel, bool> filter)
        {
            throw new NotSupportedException();
        }

        private void TrackEditAction(string metricEventName)
        {
            // Each event carries the report code (null without a parent) and the item's suggestion
            // category.
            AppInsights.TrackEvent(ProductMetricsType.EditAction, metricEventName, ProductMetricsLocation.Sidebar, properties: new Dictionary<string, string> { { "report", ParentGlobal?.ReportCode }, { "group", Item.SuggestionCategory } });
        }
    }
}

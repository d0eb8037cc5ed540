/*
 * Backs the sidebar of an analysis report: it holds the items and their subitems, the report's
 * code, title and description, the filter and purchase-notice state, and the commands the view
 * binds to. Navigation methods find a tag among the subitems, expand its subitem and parent item,
 * and queue a call that makes the tag the current edit on the analysis view model. Document ranges
 * registered as highlights are kept in a set so they can be marked, unmarked or removed together.
 * When only one subitem may be expanded, the CurrentSubItem setter collapses the previous one.
 * Turning that mode on collapses every expanded subitem but the first.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using BrideDor.Utils.Routing;
using PRITENOOfficeMonitor;
using MelmeFen.Office;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Tags;
using MelmeFen.ViewModels.Writing;
using PRITENOUtils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
// ReSharper disable PossibleNullReferenceException
// ReSharper disable NotResolvedInText
using MelmeFen.Utils;

namespace BrideDor.ViewModels.Sidebar {

	/// <summary>
	/// View model for the items in the sidebar.
	/// </summary>
	public class SidebarViewModel : ViewModelBase {

		private bool _isMultipleSubItemsAllowed;
		private SidebarSubItemViewModel _currentSubItem;
		/// <summary>
		/// Ranges registered through RegisterHighlight; the set keeps a range from being stored
		/// twice, and RemoveHighlights empties it.
		/// </summary>
		private HashSet<IOfficeRange> _highlights = new HashSet<IOfficeRange>();
		public ObservableCollection<SidebarItemViewModel> Items { get; } = new ObservableCollection<SidebarItemViewModel>();
		private DelegateCommand _cmdClearAllHighlights;
		private AnalysisViewModelBase _analysisViewModel;
		private string[] _reports;
		private string _reportCode;
		private string _reportTitle;
		private string _reportDescription;
		private bool _filtersApplied;
		private int _hiddenSuggestions;
		private bool _showPurchaseNotification;
		private DelegateCommand _cmdClearFilters;
		private ICommand _cmdCancelCurrentOperation;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SidebarViewModel(AnalysisViewModelBase analysisViewModel, bool initiatedFromRealtime) {
			// Goes through the property setter, so the command properties that depend on the
			// analysis view model are announced as changed.
			AnalysisViewModel = analysisViewModel;
			InitiatedFromRealtime = initiatedFromRealtime;
			// Back is only enabled when the sidebar was opened from realtime, as CanGoBack just
			// mirrors InitiatedFromRealtime.
			GoBackCommand = new RelayCommand(GoBack, () => CanGoBack);
			RefreshCommand = new RelayCommand(Refresh);
			ClosePurchaseNotificationCommand = new RelayCommand(ClosePurchaseNotification);
			PurchaseCommand = new RelayCommand(Purchase);
			ReadMoreCommand = new RelayCommand(ReadMore);
		}


		/// <summary>
		/// The active report
		/// </summary>
		public AnalysisViewModelBase AnalysisViewModel {
			get => _analysisViewModel;
			set {
				if (Equals(_analysisViewModel, value)) {
					return;
				}
				_analysisViewModel = value;
				// Both commands act on the active analysis view model, so bindings re-read them
				// when it is replaced.
				RaisePropertyChanged(nameof(CmdClearAllHighlights));
				RaisePropertyChanged(nameof(CmdClearFilters));
				RaisePropertyChanged(nameof(AnalysisViewModel));
			}
		}

		public bool InitiatedFromRealtime { get; }
		public string[] Reports {
			get => _reports;
			set {
				// Arrays compare by reference here, so a new array with the same contents still
				// raises the change.
				if (Equals(Reports, value)) {
					return;
				}
				_reports = value;
				RaisePropertyChanged(nameof(Reports));
			}
		}

		public string ReportCode {
			get => _reportCode;
			set {
				if (string.Equals(_reportCode, value, StringComparison.Ordinal)) {
					return;
				}
				_reportCode = value;
				RaisePropertyChanged(nameof(ReportCode));
			}
		}

		public string ReportTitle {
			get => _reportTitle;
			set {
				if (string.Equals(_reportTitle, value, StringComparison.Ordinal)) {
					return;
				}
				_reportTitle = value;
				RaisePropertyChanged(nameof(ReportTitle));
			}
		}

		public string ReportDescription {
			get => _reportDescription;
			set {
				if (string.Equals(_reportDescription, value, StringComparison.Ordinal)) {
					return;
				}
				_reportDescription = value;
				// HasReportDescription is derived from this value, so its binding must be told
				// too.
				RaisePropertyChanged(nameof(HasReportDescription));
				RaisePropertyChanged(nameof(ReportDescription));
			}
		}

		public bool HasReportDescription => !string.IsNullOrEmpty(ReportDescription);

		/// <summary>
		/// Allow multiple subitems to be expanded.
		/// </summary>
		public bool IsMultipleSubItemsAllowed {
			get => _isMultipleSubItemsAllowed;
			set {
				if (_isMultipleSubItemsAllowed == value) {
					return;
				}
				_isMultipleSubItemsAllowed = value;
				RaisePropertyChanged(nameof(IsMultipleSubItemsAllowed));
				// Switching to single mode keeps only the first expanded subitem in item and
				// subitem order and collapses the rest. For example, with a1 and a2 expanded under
				// A and b1 under B, a1 stays open, a2 and b1 close, and a1 becomes current. If
				// none was expanded, CurrentSubItem becomes null.
				if (!_isMultipleSubItemsAllowed) {
					bool first = true;
					SidebarSubItemViewModel csi = null;
					foreach (SidebarItemViewModel item in Items ?? new ObservableCollection<SidebarItemViewModel>()) {
						var subItems = item.SubItems;
						subItems?.ToList().ForEach(x => {
							if (x.IsExpanded) {
								x.SetIsExpanded(first);
								first = false;
								// Re-read after SetIsExpanded so only the subitem that really
								// stayed open is kept as current.
								if (x.IsExpanded) {
									csi = x;
								}
							}
						});
					}

					CurrentSubItem = csi;
				}
			}
		}

		/// <summary>
		/// Get the current subitem. If subitems cannot be expanded, null.
		/// </summary>
		public SidebarSubItemViewModel CurrentSubItem {
			get => _currentSubItem;
			set {
				if (Equals(_currentSubItem, value)) {
					return;
				}

				// In single mode, collapsing the old current subitem before replacing it keeps at
				// most one subitem expanded.
				if (!IsMultipleSubItemsAllowed && _currentSubItem != null && _currentSubItem != value) {
					_currentSubItem.SetIsExpanded(false);
				}

				_currentSubItem = value;
				RaisePropertyChanged(nameof(CurrentSubItem));
			}
		}

		public bool HasFiltersApplied {
			get => _filtersApplied;
			set {
				if (_filtersApplied == value) {
					return;
				}

				_filtersApplied = value;
				RaisePropertyChanged(nameof(HasFiltersApplied));
			}
		}

		public int HiddenSuggestions {
			get => _hiddenSuggestions;
			set {
				if (_hiddenSuggestions == value) {
					return;
				}

				_hiddenSuggestions = value;
				RaisePropertyChanged(nameof(HiddenSuggestionsText));
				RaisePropertyChanged(nameof(HiddenSuggestions));
			}
		}

		public string HiddenSuggestionsText {
			get {
				// Zero and one both take the singular form; 3 gives "suggestions are".
				if (HiddenSuggestions <= 1) {
					return "suggestion is";
				}

				return "suggestions are";
			}
		}

		public bool ShowPurchaseNotification {
			get => _showPurchaseNotification;
			set {
				if (_showPurchaseNotification == value) {
					return;
				}

				_showPurchaseNotification = value;
				RaisePropertyChanged(nameof(ShowPurchaseNotification));
			}
		}

		/// <summary>
		/// Whether we initiated the sidebar from realtime, so the element to return can be an <see cref="AnalysisViewModelBase"/>
		/// </summary>
		public bool CanGoBack => InitiatedFromRealtime;

		/// <summary>
		/// Created on first access and then reused, so each binding sees the same command instance.
		/// </summary>
		public DelegateCommand CmdClearAllHighlights => _cmdClearAllHighlights ?? (_cmdClearAllHighlights = new DelegateCommand(CmdClearAllHighlightsExecute, CmdClearAllHighlightsCanExecute));

		public DelegateCommand CmdClearFilters => _cmdClearFilters ?? (_cmdClearFilters = new DelegateCommand(CmdClearFiltersExecute, CmdClearFiltersCanExecute));

		public RelayCommand GoBackCommand { get; }

		public RelayCommand RefreshCommand { get; }

		public RelayCommand ClosePurchaseNotificationCommand { get; }

		public RelayCommand PurchaseCommand { get; }

		public RelayCommand ReadMoreCommand { get; }

		private void CmdClearFiltersExecute(object obj) {
			Op_ClearFilters();
		}
		private bool CmdClearFiltersCanExecute(object obj) {
			return true;
		}

		/// <summary>
		/// Allow operations coming from realtime/plugin ui to cancel current operation
		/// </summary>
		public ICommand CmdCancelCurrentOperation {
			get => _cmdCancelCurrentOperation;
			set {
				if (Equals(_cmdCancelCurrentOperation, value)) {
					return;
				}

				_cmdCancelCurrentOperation = value;
				RaisePropertyChanged(nameof(CmdCancelCurrentOperation));
			}
		}

		public void RemoveHighlights() {
			// Iterates a copy of the set. RemoveHighlight swallows errors from UnMark, so one
			// failing range does not stop the others from being unmarked before the set is
			// cleared.
			_highlights?.ToList()?.ForEach(x => RemoveHighlight(x));
			_highlights?.Clear();
		}

		/// <summary>
		/// Unmarks without unregistering, so MarkAllHighlights can mark the same ranges again
		/// later.
		/// </summary>
		public void UnmarkAllHighlights() {
			_highlights?.ToList()?.ForEach(x => x.UnMark());
		}

		internal void MarkAllHighlights() {
			_highlights?.ToList()?.ForEach(x => x.Mark());
		}

		public void RegisterHighlight(IOfficeRange r) {
			if (_highlights == null) {
				_highlights = new HashSet<IOfficeRange>();
			}

			// A range that is already registered is not added again but is still marked below.
			if (!_highlights.Contains(r)) {
				_highlights.Add(r);
			}

			MarkHighlight(r);
		}

		public void MarkHighlight(IOfficeRange r) {
			if (r == null) {
				return;
			}
			r.Mark();
		}

		public void RemoveHighlight(IOfficeRange r) {
			if (r == null) {
				return;
			}
			try {
				r.UnMark();
			}
			catch { }
		}

		/// <summary>
		/// A null subItem is resolved by searching the visible subitems of all items for the first
		/// one whose tags contain the tag. If none is found, nothing happens.
		/// </summary>
		public void SetCurrentTag(DocTagViewModel tag, SidebarSubItemViewModel subItem, bool bringIntoView = true) {
			if (subItem == null) {
				subItem = Items?.SelectMany(x => x?.SubItems?.Where(y => !y.IsHidden) ?? new List<SidebarSubItemViewModel>())?.FirstOrDefault(x => x?.Tags?.Contains(tag) == true);
			}

			if (subItem != null) {
				// IsAutoSelectTag is switched off while the tag is set and the subitem expanded,
				// then its previous value is restored.
				bool wasAutoIgnore = subItem.IsAutoSelectTag;
				subItem.IsAutoSelectTag = false;
				subItem.CurrentTag = tag;
				subItem.SetIsExpanded(true, bringIntoView);
				subItem.IsAutoSelectTag = wasAutoIgnore;
				var matchingItem = Items?.FirstOrDefault(x => x.SubItems?.Contains(subItem) ?? false);
				if (matchingItem != null) {
					matchingItem.IsExpanded = true;
				}
				// The call that makes the tag the current edit is queued on the analysis text
				// runner and is not made inline.
				AnalysisViewModel.TextTaskRunner.BeginInvoke(() => AnalysisViewModel.SetCurrentEdit(tag, false));
			}
		}


		/// <summary>
		/// A null tag is skipped and returned unchanged. Any other tag is returned after it is
		/// selected.
		/// </summary>
		public DocTagViewModel SetCurrentPosition(DocTagViewModel tag, SidebarSubItemViewModel subItem, bool bringIntoView = true) {
			if (tag != null) {
				SetCurrentTag(tag, subItem, bringIntoView);
			}
			return tag;
		}

		internal void RemoveTag(DocTagViewModel tag) {
			// Removal from every subitem's tag list is queued through the task runner. The cache
			// removal and redraw below are called directly.
			TaskRunner.Instance.BeginInvoke(() => {
				foreach (SidebarItemViewModel item in this.Items) {
					foreach (SidebarSubItemViewModel sitem in item.SubItems) {
						sitem.Tags.Remove(tag);
					}
				}
			});
			AnalysisViewModel.TagCache.Remove(tag);
			AnalysisViewModel.ForceRedraw();
		}

		private bool CmdClearAllHighlightsCanExecute(object obj) {
			return true;
		}

		private void CmdClearAllHighlightsExecute(object obj) {
			AnalysisViewModel?.UnMarkCurrentTags();
		}

		internal DocTagViewModel SelectNextSuggestionTagInDocument(int? startPos) {
			// Without a start position there is nothing to search from, so no tag is selected.
			if (startPos == null) {
				return null;
			}

			// Picks the unignored, marked tag with the smallest StartPos among those whose range
			// starts at or after startPos. With tags at 10, 25 and 40 and a start of 20, the tag
			// at 25 is chosen.
			DocTagViewModel nextTag = Items
				.SelectMany(x => x.SubItems)
				.SelectMany(x => x.Tags)
				.Where(x => !x.IsIgnored && x.Range.IsMarked && x.Range.GetStart() >= startPos)
				.OrderBy(x => x.StartPos)
				.FirstOrDefault();
			return SelectNextTag(nextTag);
		}

		internal DocTagViewModel SelectNextSuggestionTagInSidebar(SidebarSubItemViewModel currentSubItem, DocTagViewModel currentTag) {
			// Looks only at subitems after currentSubItem in flat order, with no wrap-around. If
			// currentSubItem is the last one or is not found, the result is null and nothing is
			// selected.
			DocTagViewModel nextTag = Items
				.SelectMany(x => x.SubItems)
			.SkipWhile(x => x != currentSubItem)
			.Skip(1)
				.SelectMany(x => x.Tags)
				.FirstOrDefault(x => x != currentTag && !x.IsIgnored && x.Range.IsMarked);
			return SelectNextTag(nextTag);
		}

		private DocTagViewModel SelectNextTag(DocTagViewModel nextTag) {
			if (nextTag == null) {
				return null;
			}

			// Passing null makes SetCurrentTag locate the owning subitem by searching the visible
			// subitems.
			SetCurrentPosition(nextTag, null);
			return nextTag;
		}

		private void Op_ClearFilters() {
			// Every item is unhidden and every filtered subitem is unfiltered before the flag is
			// cleared and the document is redrawn.
			Items?.ToList().ForEach(x => {
				x.IsUnHidden = true;
				var subItems = x.SubItems;
				subItems?.ToList().ForEach(y => {
					if (y?.IsFiltered == true) {
						y.UnFilter();
					}
				});
			});
			HasFiltersApplied = false;
			AnalysisViewModel.ForceRedraw();
		}


		internal void ItemFilterChanged() {
			// Counts filtered subitems across all items; with two filtered, HiddenSuggestions is 2
			// and HasFiltersApplied is true.
			HiddenSuggestions = Items.SelectMany(x => x.SubItems).Count(x => x.IsFiltered);
			HasFiltersApplied = HiddenSuggestions > 0;
		}

		private void GoBack() {
			// The event is tracked before the analysis view model is asked to start realtime.
			AppInsights.TrackEvent(ProductMetricsType.UI, "Back to Realtime", ProductMetricsLocation.Sidebar);
			AnalysisViewModel.RaiseRequestStartRealtime();
		}

		private void Refresh() {
			AnalysisViewModel.RaiseRequestRefreshReport();
		}

		private void ClosePurchaseNotification() {
			ShowPurchaseNotification = false;
		}

		private void Purchase() {
			// The report code goes with the purchase request as context.
			PurchaseHelper.RequestPurchase(ProductMetricsLocation.Sidebar, context: new Dictionary<string, string> { { "report", ReportCode } });
		}

		private void ReadMore() {
			AppInsights.TrackEvent(ProductMetricsType.UI, "Report - Read more", ProductMetricsLocation.Sidebar, null, new Dictionary<string, string> { { "report", ReportCode } });
			// Opens the report's help page from the public website URL in settings, keyed by the
			// report code.
			Process.Start(PritenoSettings.Instance.GetPublicWebsiteUrl($"help.aspx?page={ReportCode}"));
		}
	}
}

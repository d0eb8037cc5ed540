/*
 * Loads the user's report history from the report history API and shows it as a list sorted newest
 * first, which the user can filter by report type. Each load goes through LoadAsync, and only one
 * load runs at a time, tracked by _loadCts. The first load fills the list in bulk. Later loads,
 * started by the refresh command, a messenger message or the five-second timer, merge by Id into
 * the existing items. OnOpen and OnClose call Reset, which cancels any load and clears items,
 * filters and state, so a reopened pane starts from scratch. Rename and delete update the list at
 * once, call the API, and report failure or success through a timed Toast.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PRITENO.UI;
using BrideDor.PwaService;
using MelmeFen.Utils;
using MelmeFen.ViewModels;
using TelroRia.SDK.Model;
using PRITENOOfficeMonitor;
using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;

namespace BrideDor.StoryEdit
{
    /// <summary>
    /// View model for the report history archive pane.
    /// </summary>
    public class ReportsArchiveViewModel : ViewModelBase
    {
        /// <summary>
        /// Only these report names survive GetHistoryItemsAsync, and one ReportsArchiveFilter is
        /// built for each entry, so there are exactly two filters.
        /// </summary>
        private static readonly List<string> _supportedReportTypes = new List<string>
                                                                     {
                                                                         "Critique",
                                                                         "ManuscriptAnalysis",
                                                                     };

        /// <summary>
        /// Backing store for _itemsView, which owns the sort and filter; LoadAsync fills it in one
        /// bulk operation when it is empty and merges into it otherwise.
        /// </summary>
        private readonly BulkObservableCollection<ReportHistoryItemViewModel> _items =
            new BulkObservableCollection<ReportHistoryItemViewModel>();

        /// <summary>
        /// Sorted by ItemComparer, filtered by FilterItems, and re-filtered live when an item's
        /// IsViewed changes.
        /// </summary>
        private readonly ListCollectionView _itemsView;
        private readonly DispatcherTimer _refreshTimer;

        private bool _autoRefresh;
        private readonly ObservableCollection<ReportsArchiveFilter> _allFilters;
        private readonly ListCollectionView _visibleFilters;
        /// <summary>
        /// Holds the names of report types whose filter is unselected and is rebuilt from
        /// _allFilters on every IsSelected change; FilterItems hides any item whose ReportName is
        /// in it.
        /// </summary>
        private readonly HashSet<string> _filteredOutReportTypes = new HashSet<string>();
        /// <summary>
        /// Set only while ResetFilters selects every filter, so Filter_PropertyChanged does not
        /// rebuild the set and track a "Filter Change" event once per filter.
        /// </summary>
        private bool _ignoreFilterChange;
        /// <summary>
        /// Not null while a load is in flight; LoadAsync returns early while it is set, and Reset
        /// cancels it and clears it.
        /// </summary>
        private CancellationTokenSource _loadCts;
        /// <summary>
        /// Stays true until a load succeeds; only then will LoadAsync switch the state to Loading,
        /// so later refreshes keep whatever state is showing.
        /// </summary>
        private bool _neverLoaded = true;
        private ReportsArchiveViewState _state = ReportsArchiveViewState.Empty;
        private ToastInfo _toast;

        /// <summary>
        /// View model for the report history archive pane.
        /// </summary>
        public ReportsArchiveViewModel()
        {
            _itemsView = new ListCollectionView(_items) {CustomSort = new ItemComparer(), Filter = FilterItems, LiveFilteringProperties = {"IsViewed"}, IsLiveFiltering = true};
            // A new DispatcherTimer starts disabled; OnOpen and the AutoRefresh setter enable it
            // only when _autoRefresh is true, and each tick starts a load.
            _refreshTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(5)};
            _refreshTimer.Tick += OnRefreshTimerTick;

            RefershCommand = new RelayCommand(Refersh);
            RenameItemCommand = new RelayCommand<ReportHistoryItemViewModel>(BeginRename);
            DeleteItemCommand = new RelayCommand<ReportHistoryItemViewModel>(BeginDelete);
            ConfirmDeleteCommand = new RelayCommand(ConfirmDelete);
            CancelDeleteCommand = new RelayCommand(CancelDelete);

            // Each filter starts selected and hidden; LoadAsync makes it visible once a loaded
            // item has that report name.
            _allFilters = new ObservableCollection<ReportsArchiveFilter>(_supportedReportTypes.Select(x => new ReportsArchiveFilter(x)));
            foreach (var filter in _allFilters)
            {
                filter.PropertyChanged += Filter_PropertyChanged;
            }
            // Only filters with IsVisible true are exposed through Filters, and live filtering
            // shows or hides them as LoadAsync changes IsVisible.
            _visibleFilters = new ListCollectionView(_allFilters) {LiveFilteringProperties = {nameof(ReportsArchiveFilter.IsVisible)}, Filter = x => ((ReportsArchiveFilter)x).IsVisible, IsLiveFiltering = true};

            // Either message can arrive at any time: a refresh message starts a load, subject to
            // the LoadAsync guard, and a viewed message marks the matching item.
            MessengerInstance.Register<RefreshFeedbackHistoryMessage>(this, ProcessRefreshFeedbackHistoryMessage);
            MessengerInstance.Register<MarkedAsViewedMessage>(this, ProcessMarkedAsViewedMessage);
        }

        /// <summary>
        /// Collection of report history items.
        /// </summary>
        public ICollectionView Items => _itemsView;

        /// <summary>
        /// The state of the archive.
        /// </summary>
        public ReportsArchiveViewState State
        {
            get => _state;
            private set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Description of the toast to display.
        /// </summary>
        public ToastInfo Toast
        {
            get => _toast;
            private set
            {
                if (Equals(_toast, value))
                {
                    return;
                }

                _toast = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// If true, the delete confirmation dialog is shown.
        /// </summary>
        public bool ShowDeleteConfirmation => ItemToDelete != null;

        /// <summary>
        /// The name of the item to be deleted.
        /// </summary>
        public string NameOfItemToDelete => ItemToDelete?.Name;

        /// <summary>
        /// If true, some reports are currently in progress.
        /// </summary>
        public bool HasInProgressReports => _itemsView.OfType<ReportHistoryItemViewModel>().Any(x => x.Status == ReportHistoryItemStatus.InProgress);

        /// <summary>
        /// If true, the list will auto refresh every 5 seconds.
        /// </summary>
        public bool AutoRefresh
        {
            get => _autoRefresh;
            set
            {
                if (_autoRefresh == value)
                {
                    return;
                }

                // Set stores the value and returns true only when it changed; turning auto refresh
                // on or off also loads immediately.
                if (Set(ref _autoRefresh, value))
                {
                    _refreshTimer.IsEnabled = _autoRefresh;
                    LoadAsync();
                }

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// the list of available filters
        /// </summary>
        public ICollectionView Filters => _visibleFilters;

        /// <summary>
        /// We want to display some summary text for the currently selected filters.
        /// </summary>
        public string FilterSummary
        {
            get
            {
                // Counts only filters that are both visible and selected; for example, with both
                // selected but only Critique items loaded, the summary is just Critique's display
                // name.
                var items = _allFilters.Where(x => x.IsVisible && x.IsSelected).Select(x => x.DisplayName);
                return String.Join(", ", items);
            }
        }

        private bool _isFilterDropDownOpen;
        public bool IsFilterDropDownOpen
        {
            get => _isFilterDropDownOpen;
            set
            {
                if (_isFilterDropDownOpen == value)
                {
                    return;
                }

                _isFilterDropDownOpen = value;
                OnIsFilterDropDownOpenChanged();
                RaisePropertyChanged();
            }
        }

        private void OnIsFilterDropDownOpenChanged()
        {
            TrackUIAction("Toggle Filter Dropdown", new Dictionary<string, string>{{"opened", IsFilterDropDownOpen.ToString()}});
        }

        /// <summary>
        /// Command for refreshing the items.
        /// </summary>
        public RelayCommand RefershCommand { get; }

        /// <summary>
        /// Command for renaming an item.
        /// </summary>
        public RelayCommand<ReportHistoryItemViewModel> RenameItemCommand { get; }

        /// <summary>
        /// Command for deleting an item.
        /// </summary>
        public RelayCommand<ReportHistoryItemViewModel> DeleteItemCommand { get; }

        /// <summary>
        /// Command for confirming a delete operation.
        /// </summary>
        public RelayCommand ConfirmDeleteCommand { get; }

        /// <summary>
        /// Command for canceling a delete operation.
        /// </summary>
        public RelayCommand CancelDeleteCommand { get; }

        /// <summary>
        /// Computed on each read rather than stored, so code that changes IsDeleting must call
        /// RaisePropertyChangedForDeleteConfirmation to update the dialog bindings.
        /// </summary>
        private ReportHistoryItemViewModel ItemToDelete => _items.FirstOrDefault(x => x.IsDeleting);

        /// <summary>
        /// Call when the archive pane is opened.
        /// </summary>
        public void OnOpen()
        {
            // Reset empties _items and clears _loadCts, so the load below takes the bulk-fill path
            // and shows the Loading state.
            Reset();
            _refreshTimer.IsEnabled = _autoRefresh;
            LoadAsync();
        }

        /// <summary>
        /// Call when the archive pane is closed.
        /// </summary>
        public void OnClose()
        {
            // The timer stops first so no tick can start a load after Reset has cancelled the
            // current one.
            _refreshTimer.Stop();
            Reset();
        }

        /// <summary>
        /// Gets the item currently being renamed.
        /// </summary>
        public ReportHistoryItemViewModel GetRenamingItem()
        {
            var item = _items.FirstOrDefault(x => x.IsRenaming);
            return item;
        }

        /// <summary>
        /// Commit a rename operation.
        /// </summary>
        public async Task CommitRenameAsync(ReportHistoryItemViewModel item)
        {
            // A null item throws; an item that is not being renamed is ignored. A blank or
            // unchanged name ends the edit without calling the API.
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (!item.IsRenaming)
            {
                return;
            }

            item.IsRenaming = false;
            var newName = item.NewName;
            if (string.IsNullOrWhiteSpace(newName))
            {
                item.NewName = null;
                return;
            }

            var oldName = item.Name;
            if (newName == oldName)
            {
                item.NewName = null;
                return;
            }

            // The new name shows at once, and the catch block restores oldName if the API call
            // throws; CanRename stays false for the duration of the request.
            item.Name = newName;
            item.CanRename = false;
            try
            {
                await SynchronizationContextHelper.WithUIContext(PwaApiFactory.ReportHistoryApi().RenameItemsAsync(new List<TelroRia.SDK.Model.ReportHistoryItem> {new TelroRia.SDK.Model.ReportHistoryItem{Id = item.Id, Name = newName}}));
            }
            catch
            {
                item.Name = oldName;
                ShowToastAsync(new ToastInfo {Type = ToastType.Error, Text = "Rename failed. Try again."}, TimeSpan.FromSeconds(5));
            }
            finally
            {
                item.CanRename = true;
            }

            item.NewName = null;
        }

        /// <summary>
        /// Cancel a rename operation.
        /// </summary>
        public void CancelRename(ReportHistoryItemViewModel item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (!item.IsRenaming)
            {
                return;
            }

            item.IsRenaming = false;
            item.NewName = null;
        }

        /// <summary>
        /// Called by UI code when anything occurs that we might want to track. E.g. dialog opened, report opened, etc.
        /// </summary>
        public void TrackUIAction(string eventName, Dictionary<string, string> eventData = null)
        {
            // eventData may be null, as in calls that have no extra properties.
            AppInsights.TrackEvent(ProductMetricsType.Event, eventName, ProductMetricsLocation.StoryEdit, eventData: eventData);
        }

        private async Task LoadAsync()
        {
            // A second request while a load runs is dropped, not queued; the periodic timer picks
            // up later changes.
            if (_loadCts != null)
            {
                // Already loading.
                return;
            }

            // Loading appears only before the first success; after a failed first load
            // _neverLoaded is still true, so a retry from Error shows Loading again.
            if (_state == ReportsArchiveViewState.Empty || _state == ReportsArchiveViewState.Error)
            {
                if (_neverLoaded)
                {
                    State = ReportsArchiveViewState.Loading;
                }
            }

            var cts = new CancellationTokenSource();
            try
            {
                var ct = cts.Token;
                // This source is published before the await so Reset can cancel this load through
                // _loadCts.
                _loadCts = cts;
                try
                {
                    var result = await SynchronizationContextHelper.WithUIContext(GetHistoryItemsAsync(ct));
                    // If Reset ran during the await, the cancelled token discards the result so
                    // stale items do not refill the cleared list.
                    ct.ThrowIfCancellationRequested();
                    if (_items.Count == 0)
                    {
                        using (_items.BeginBulkOperation())
                        {
                            foreach (var item in result)
                            {
                                _items.Add(new ReportHistoryItemViewModel(item));
                            }
                        }
                    }
                    else
                    {
                        UpdateItems(result);
                    }

                    _neverLoaded = false;
                    State = _items.Count == 0 ? ReportsArchiveViewState.Empty : ReportsArchiveViewState.Rest;
                    RaisePropertyChanged(nameof(HasInProgressReports));
                    // Filters track the current items; for example, if only Critique items remain,
                    // the ManuscriptAnalysis filter is hidden.
                    foreach (var filter in _allFilters)
                    {
                        filter.IsVisible = _items.Any(x => x.ReportName == filter.Name);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Swallow
                }
                catch
                {
                    // Errors become visible only during a first load, which is the only time the
                    // state is Loading; a failed background refresh keeps the existing list
                    // unchanged.
                    if (_state == ReportsArchiveViewState.Loading)
                    {
                        State = ReportsArchiveViewState.Error;
                    }
                }
                finally
                {
                    // Clears the field only if it still points to this load, since Reset may have
                    // cleared it and another load may have stored its own source since then.
                    if (_loadCts == cts)
                    {
                        _loadCts = null;
                    }
                }
            }
            finally
            {
                cts?.Dispose();
            }
        }

        private async Task<List<TelroRia.SDK.Model.ReportHistoryItem>> GetHistoryItemsAsync(CancellationToken ct)
        {
            var result = await PwaApiFactory.ReportHistoryApi().GetReportHistoryItemsAsync()
                                    .WithCancellation(ct);
            // Drops deleted reports, reports that have Viewed status and are also flagged
            // IsViewed, and reports whose type is not in _supportedReportTypes.
            result.RemoveAll(x => x.IsDeleted || (x.Status == ReportHistoryItemStatus.Viewed && x.IsViewed) || !_supportedReportTypes.Contains(x.ReportName));
            return result;
        }

        /// <summary>
        /// Setting IsFilterDropDownOpen to false tracks a toggle event only if the dropdown was
        /// open.
        /// </summary>
        private void Reset()
        {
            _loadCts?.Cancel();
            _loadCts = null;
            _items.Clear();
            ResetFilters();
            IsFilterDropDownOpen = false;
            _neverLoaded = true;
            State = ReportsArchiveViewState.Empty;
            RaisePropertyChanged(nameof(HasInProgressReports));
            RaisePropertyChangedForDeleteConfirmation();
        }

        private bool FilterItems(object obj)
        {
            // Anything that is not a report item is hidden, as is any item whose report type is
            // unselected.
            return obj is ReportHistoryItemViewModel item && !_filteredOutReportTypes.Contains(item.ReportName);
        }

        private void Refersh()
        {
            TrackUIAction("Refresh Reports Archive");
            LoadAsync();
        }

        private void BeginRename(ReportHistoryItemViewModel item)
        {
            AppInsights.TrackEvent(ProductMetricsType.EventFocus, "Rename Archive Item", ProductMetricsLocation.StoryEdit);
            // NewName is seeded with the current name so CommitRenameAsync can tell an unchanged
            // name from an edit.
            item.NewName = item.Name;
            item.IsRenaming = true;
        }

        private void BeginDelete(ReportHistoryItemViewModel item)
        {
            TrackUIAction("Open Confirm Delete Dialog");
            item.IsDeleting = true;
            RaisePropertyChangedForDeleteConfirmation();
        }

        /// <summary>
        /// Clearing IsDeleting closes the dialog before the request starts; the item leaves the
        /// list only if the API call succeeds.
        /// </summary>
        private async void ConfirmDelete()
        {
            TrackUIAction("Confirm Deletion Archive Item");
            var item = ItemToDelete;
            if (item == null)
            {
                return;
            }

            item.IsDeleting = false;
            RaisePropertyChangedForDeleteConfirmation();
            item.CanDelete = false;
            try
            {
                await SynchronizationContextHelper.WithUIContext(PwaApiFactory.ReportHistoryApi().DeleteAsync(new List<DeleteByIdModel> {new DeleteByIdModel {Id = item.Id}}));
                _items.Remove(item);
                // Only Rest falls back to Empty; Loading and Error are left unchanged.
                if (_items.Count == 0 && State == ReportsArchiveViewState.Rest)
                {
                    State = ReportsArchiveViewState.Empty;
                }
                ShowToastAsync(new ToastInfo{Type = ToastType.Default, Text = "Report deleted"}, TimeSpan.FromSeconds(3));
            }
            catch
            {
                ShowToastAsync(new ToastInfo{Type = ToastType.Error, Text = "Delete failed. Try again."}, TimeSpan.FromSeconds(5));
            }
            finally
            {
                item.CanDelete = true;
            }
        }

        private void CancelDelete()
        {
            TrackUIAction("Cancel Deletion Archive Item");
            var item = ItemToDelete;
            if (item == null)
            {
                return;
            }

            item.IsDeleting = false;
            RaisePropertyChangedForDeleteConfirmation();
        }

        private void RaisePropertyChangedForDeleteConfirmation()
        {
            RaisePropertyChanged(nameof(ShowDeleteConfirmation));
            RaisePropertyChanged(nameof(NameOfItemToDelete));
        }

        /// <summary>
        /// Toast is cleared only if it still holds this same instance, so an older timer never
        /// removes a newer toast; ToastInfo does not override Equals, so the comparison is by
        /// reference.
        /// </summary>
        private async Task ShowToastAsync(ToastInfo toast, TimeSpan duration)
        {
            Toast = toast;
            await SynchronizationContextHelper.WithUIContext(Task.Delay(duration));
            if (Toast == toast)
            {
                Toast = null;
            }
        }

        /// <summary>
        /// Merges by Id: with existing {1, 2} and new {2, 3}, item 2 is updated in place, 3 is
        /// appended (the view re-sorts it), and 1 is removed.
        /// </summary>
        private void UpdateItems(List<TelroRia.SDK.Model.ReportHistoryItem> newItems)
        {
            foreach (var newItem in newItems)
            {
                var existingItem = _items.FirstOrDefault(x => x.Id == newItem.Id);
                if (existingItem != null)
                {
                    existingItem.Update(newItem);
                }
                else
                {
                    _items.Add(new ReportHistoryItemViewModel(newItem));
                }
            }

            // Walking backwards keeps RemoveAt from shifting the indices of items not yet checked.
            for (var i = _items.Count - 1; i >= 0; i--)
            {
                var existingItem = _items[i];
                if (!newItems.Any(x => x.Id == existingItem.Id))
                {
                    _items.RemoveAt(i);
                }
            }
        }

        private void ProcessRefreshFeedbackHistoryMessage(RefreshFeedbackHistoryMessage m)
        {
            LoadAsync();
        }

        private void ProcessMarkedAsViewedMessage(MarkedAsViewedMessage m)
        {
            // Matched by BlobName, not Id; setting IsViewed lets the live filter on IsViewed
            // re-evaluate the item.
            var existingItem = _items.FirstOrDefault(x => x.BlobName == m.Item.BlobName);
            if (existingItem != null)
            {
                existingItem.IsViewed = true;
            }
        }

        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            LoadAsync();
        }
        
        private class ItemComparer : Comparer<ReportHistoryItemViewModel>
        {
            public override int Compare(ReportHistoryItemViewModel x, ReportHistoryItemViewModel y)
            {
                // Arguments are swapped to sort in descending order: a report run later sorts
                // before one run earlier.
                return y.ReportRunDateTime.CompareTo(x.ReportRunDateTime);
            }
        }

        private void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ReportsArchiveFilter.IsSelected))
            {
                if (_ignoreFilterChange)
                {
                    return;
                }

                // The set is rebuilt from every filter, hidden ones included, so an unselected
                // hidden type stays filtered out.
                _filteredOutReportTypes.Clear();
                foreach (var sourceItem in _allFilters)
                {
                    if (!sourceItem.IsSelected)
                    {
                        _filteredOutReportTypes.Add(sourceItem.Name);
                    }
                }
                _itemsView.Refresh();
                RaisePropertyChanged(nameof(FilterSummary));
                // The tracked list names only filters that are visible and selected, matching
                // FilterSummary but using Name rather than DisplayName.
                TrackUIAction("Filter Change", new Dictionary<string, string>{{"filters", string.Join(", ", _allFilters.Where(x => x.IsVisible && x.IsSelected).Select(x => x.Name))}});
            }
            else if (e.PropertyName == nameof(ReportsArchiveFilter.IsVisible))
            {
                RaisePropertyChanged(nameof(FilterSummary));
            }
        }

        private void ResetFilters()
        {
            // Selecting all filters would otherwise raise one rebuild per filter; the guard
            // suppresses those, and the set is cleared and the view refreshed once below.
            _ignoreFilterChange = true;
            try
            {
                using (_visibleFilters.DeferRefresh())
                {
                    foreach (var filterItemViewModel in _allFilters)
                    {
                        filterItemViewModel.IsSelected = true;
                    }
                }

                _filteredOutReportTypes.Clear();
                _itemsView.Refresh();
                RaisePropertyChanged(nameof(FilterSummary));
            }
            finally
            {
                _ignoreFilterChange = false;
            }
        }
    }

    /// <summary>
    /// Describes a toast.
    /// </summary>
    public class ToastInfo : ObservableObject
    {
        /// <summary>
        /// Both setters raise a change notification only when the value really changes; Text
        /// compares strings ordinally.
        /// </summary>
        private ToastType _type;

        private string _text;

        /// <summary>
        /// The type of the toast.
        /// </summary>
        public ToastType Type
        {
            get => _type;
            set
            {
                if (_type == value)
                {
                    return;
                }

                _type = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The text of the toast.
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                {
                    return;
                }

                _text = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// One per supported report type; it starts selected and hidden, and the archive view model
    /// listens to its IsSelected and IsVisible notifications.
    /// </summary>
    public class ReportsArchiveFilter : ObservableObject
    {
        private bool _isVisible;
        private bool _isSelected = true;

        public ReportsArchiveFilter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Name is the raw report type used for matching, and DisplayName is its label, taken from
        /// StoryEditReportNames.
        /// </summary>
        public string DisplayName => StoryEditReportNames.GetDisplayName(Name);

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged();
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Taken from StoryEditReportNames for this filter's report type.
        /// </summary>
        public TagTone Color => StoryEditReportNames.GetColor(Name);
    }
}

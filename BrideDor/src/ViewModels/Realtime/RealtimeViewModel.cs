/*
 * Keeps the realtime suggestion sidebar in step with a HighlightTagCache. When the cache reports
 * new visible tags, UpdateTags compares them with the local _visibleTags collection and applies
 * removals and position-sorted insertions under the _updateTags lock. Two live-filtered
 * ListCollectionViews over that collection feed the sidebar: one ignores category selection and
 * the other applies it. Their emptiness, together with ErrorCount, decides VisualState and
 * NoVisibleText. A timer recomputes text stats, scores and ErrorCount only when _statsHaveChanged
 * has been set. DisableRule, Ignore and ApplySuggestion can first open the next visible tag and
 * must run on the text task runner's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using MelmeFen;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.Realtime.Scores;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Tags;

using StandardTimer = MelmeFen.Utils.TimerJob;

#nullable enable

namespace BrideDor.ViewModels.Realtime {
	/// <summary>
	/// Acts as ParentViewModel of every tag it adds. It listens to each tag's PropertyChanged,
	/// Opened and Disposed events until the tag is removed, cleared or unmarked.
	/// </summary>
	public class RealtimeViewModel : ViewModelBase, IDocTagParent, IDisposable {
		private readonly IOverlaidWindow _window;
		private readonly ITagsParent _parent;
		private ListCollectionView? _visibleTagsInSidebar;
		private ListCollectionView? _actuallyVisibleTagsInSidebar;
		private readonly RealtimeFilters _filters;
		private readonly DocTagPositionComparer _tagPositionComparer = new DocTagPositionComparer();
		/// <summary>
		/// True only while UpdateTags applies a batch, so RaiseCanNavigateChanged returns early for
		/// each single insert or removal.
		/// </summary>
		private bool _suspendCanNavigateChangedEvents;
		private readonly BulkObservableCollection<DocTagViewModel> _visibleTags;
		/// <summary>
		/// True only when the window's text task runner is the same instance as
		/// TaskRunner.Instance; only then can UpdateTags wrap changes in a bulk operation.
		/// </summary>
		private readonly bool _bulkUpdate;
		private bool _hasQueueItems;
		private string? _queueText;
		private bool _isDocumentEmpty;
		private bool _isExpanded;
		/// <summary>
		/// Lock shared with WPF through EnableCollectionSynchronization. Code that reads or changes
		/// _visibleTags takes it, so bindings and updates do not interleave.
		/// </summary>
		private readonly object _updateTags = new object();

		public RealtimeViewModel(IOverlaidWindow window, ITagsParent parent,
									Action<IExtendedDocTag> removeSimilarFromCache, Action<IExtendedDocTag> removeFromCache,
									HighlightTagCache tagCache, DocumentType.DocumentTypesViewModel documentTypesViewModel) {
			// Construction must happen on TaskRunner.Instance's thread; VerifyAccess enforces
			// this.
			TaskRunner.Instance.VerifyAccess();

			_visibleTags = new BulkObservableCollection<DocTagViewModel>();
			// Registers the lock so collection views bound to _visibleTags can read it while
			// another thread changes it under the same lock.
			BindingOperations.EnableCollectionSynchronization(_visibleTags, _updateTags);

			_window = window;
			_parent = parent;
			_removeSimilarFromCache = removeSimilarFromCache;
			_removeFromCache = removeFromCache;
			_filters = new RealtimeFilters(tagCache);
			_filters.SelectedCategoriesChanged += this.Filters_SelectedCategoriesChanged;

			_tagCache = tagCache;
			_tagCache.VisibleTagsUpdated += this.TagCache_VisibleTagsUpdated;
			_tagCache.TagAdded += this.TagCache_TagAdded;

			_bulkUpdate = TextTaskRunner == TaskRunner.Instance;

			this.DocumentTypesVM = documentTypesViewModel;

			// VisualState, NoVisibleText and Filters_SelectedCategoriesChanged dereference both
			// views with the null-forgiving operator, so they rely on this call having created the
			// views.
			this.InitializeCollectionViews();

			OpenFirstCommand = new RelayCommand(this.OpenFirst);
			DebugIgnoreVisibleTagsCommand = new RelayCommand(this.DebugIgnoreVisibleTags);

			_cts = new CancellationTokenSource();

			// Passes the token owned by _cts, so the Cancel in Dispose is seen by UpdateStats
			// through ct.
			_statsUpdateTimer = new StandardTimer("Realtime Stats Update", "", 1000, _cts.Token, this.UpdateStats);

			UpdateOverallScore();
		}

		/// <summary>
		/// Does nothing unless stats were marked changed. The flag is cleared before the work, so a
		/// change that arrives during the recompute sets it again and is handled on the next tick.
		/// </summary>
		private void UpdateStats(CancellationToken ct) {
			if (this._statsHaveChanged && !ct.IsCancellationRequested) {
				this._statsHaveChanged = false;
				this._textStats = _tagCache.GetTextStats();
				DocTagViewModel[] allTags = _tagCache.GetCurrentTagsUnordered().ToArray();
				this.UpdateScores(allTags);
				this.UpdateOverallScore();
				// Counts every current tag in the cache that passes ShouldBeVisible, not only tags
				// on screen. ErrorCount can therefore be above 0 while both sidebar views are
				// empty, which gives InvisibleErrors.
				this.ErrorCount = allTags.Count(this.ShouldBeVisible);

				// When the window cannot draw highlights itself, the cache's visibility update is
				// pushed onto the text task runner.
				if (!this._window.SupportsHighlights) {
					this.TextTaskRunner.BeginInvoke(() => {
						this._tagCache.SetVisibility(allTags);
					});
				}
			}
		}

		#region Event Handles
		/// <summary>
		/// May run on any thread that raises the event; UpdateTags takes the lock itself.
		/// </summary>
		private void TagCache_VisibleTagsUpdated(object? sender, EventArgs e) {
			UpdateTags();
		}

		/// <summary>
		/// Category marking is moved onto TaskRunner.Instance, the thread that owns the filters.
		/// </summary>
		private void TagCache_TagAdded(object? sender, DocTagViewModel tag) {
			TaskRunner.Instance.BeginInvoke(() => {
				this.ApplyFilter(tag);
			});
		}

		private void Filters_SelectedCategoriesChanged(object? sender, EventArgs e) {
			TaskRunner.Instance.VerifyAccess();
			// DeferRefresh groups the IsFilteredOut changes for all tags into one view refresh
			// instead of one refresh per tag.
			using (this._actuallyVisibleTagsInSidebar!.DeferRefresh()) {
				ApplyFilter(_tagCache.GetCurrentTagsUnordered());
			}
		}
		#endregion Event Handlers

		public ITagsParent Parent => this._parent;
		public DocumentType.DocumentTypesViewModel DocumentTypesVM { get; }

		/// <summary>
		/// Shows "Processing..." until UpdateTags or AllBlocksChecked sets _changesLogged. After
		/// that the text depends on VisualState; DocumentEmpty and VisibleErrors give an empty
		/// string.
		/// </summary>
		public string? NoVisibleText {
			get {
				if (!_changesLogged)
					return "Processing...";

				switch (VisualState) {
					case RealtimeVisualState.NoErrors:
						return "Congratulations. We didn't find any suggestions in your text.";
					case RealtimeVisualState.InvisibleErrors:
						return $"We found {this.ErrorCount} suggestions,\nbut none in the current visible text.";
					case RealtimeVisualState.NoFilteredErrors:
						// The count comes from the view that ignores category filters, so it
						// reports on-screen suggestions hidden only by the filter.
						return $"We found {this._visibleTagsInSidebar!.Count} suggestions,\nbut none in the selected filter.";
				}

				return string.Empty;
			}
		}

		public bool HasQueueItems {
			get { return _hasQueueItems; }
			private set {
				if (_hasQueueItems != value) {
					_hasQueueItems = value;
					this.RaisePropertyChanged();
				}
			}
		}

		public string? QueueText {
			get { return _queueText; }
			private set {
				if (!string.Equals(_queueText, value, StringComparison.Ordinal)) {
					_queueText = value;
					this.RaisePropertyChanged();
				}
			}
		}

		public bool IsDocumentEmpty {
			get => this._isDocumentEmpty;
			// A change recomputes OverallScore, which stays 0 while the document is empty. It also
			// refreshes VisualState and NoVisibleText, because DocumentEmpty comes first in
			// VisualState.
			internal set {
				if (this._isDocumentEmpty != value) {
					if (Set(ref this._isDocumentEmpty, value)) {
						UpdateOverallScore();
					}

					this.OnVisualStateChanged();
					this.RaisePropertyChanged(nameof(VisualState));
					this.RaisePropertyChanged(nameof(NoVisibleText));
					this.RaisePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Checks run in order, and only when the filtered view is empty: DocumentEmpty, then
		/// NoFilteredErrors, then InvisibleErrors, then NoErrors. Example: three on-screen tags,
		/// all in unselected categories, leave the filtered view empty and the unfiltered view
		/// non-empty, giving NoFilteredErrors.
		/// </summary>
		public RealtimeVisualState VisualState {
			get {
				if (this._actuallyVisibleTagsInSidebar!.IsEmpty) {
					if (this.IsDocumentEmpty) {
						return RealtimeVisualState.DocumentEmpty;
					}
					if (!this._visibleTagsInSidebar!.IsEmpty) {
						return RealtimeVisualState.NoFilteredErrors;
					}
					if (this.ErrorCount > 0) {
						return RealtimeVisualState.InvisibleErrors;
					}
					return RealtimeVisualState.NoErrors;
				}

				return RealtimeVisualState.VisibleErrors;
			}
		}

		private void OnVisualStateChanged() {
			this.RaisePropertyChanged(nameof(VisualState));
			this.RaisePropertyChanged(nameof(NoVisibleText));
		}

		bool IDocTagParent.IsExpanded {
			get {
				return this._isExpanded;
			}

			set {
				if (_isExpanded != value) {
					this._isExpanded = value;
					this.RaisePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Returns at once while _suspendCanNavigateChangedEvents is set by UpdateTags.
		/// </summary>
		private void RaiseCanNavigateChanged() {
			if (this._suspendCanNavigateChangedEvents) {
				return;
			}
		}

		public ICommand OpenFirstCommand { get; }
		public ICommand DebugIgnoreVisibleTagsCommand { get; }

		private void InitializeCollectionViews() {
			// Unfiltered view: keeps tags on screen that pass ShouldBeVisible with ignoreFiltering
			// true, so category selection does not hide them.
			this._visibleTagsInSidebar = new ListCollectionView(this._visibleTags);
			this._visibleTagsInSidebar.LiveFilteringProperties.Add(string.Empty);
			this._visibleTagsInSidebar.IsLiveFiltering = true;
			this._visibleTagsInSidebar.Filter = o => {
				DocTagViewModel tag = (DocTagViewModel)o;
				return tag.IsVisibleOnScreen && this.ShouldBeVisible(tag, true);
			};

			// Filtered view: the same test with category filtering applied. It is what the sidebar
			// treats as actually visible.
			this._actuallyVisibleTagsInSidebar = new ListCollectionView(this._visibleTags) {
				IsLiveFiltering = true,
				Filter = o => {
					DocTagViewModel tag = (DocTagViewModel)o;
					return tag.IsVisibleOnScreen && this.ShouldBeVisible(tag);
				},
			};

			this._actuallyVisibleTagsInSidebar.LiveFilteringProperties.Add(string.Empty);

			((INotifyPropertyChanged)this._visibleTagsInSidebar).PropertyChanged += (sender, args) => {
				if (args.PropertyName == nameof(this._visibleTagsInSidebar.IsEmpty)) {
					this.OnVisualStateChanged();
				} else if (args.PropertyName == nameof(this._visibleTagsInSidebar.Count)) {
					this.RaisePropertyChanged(nameof(this.NoVisibleText));
				}
			};

			((System.Collections.Specialized.INotifyCollectionChanged)this._actuallyVisibleTagsInSidebar).CollectionChanged += (sender, args) => {
				try {
					this.RaiseCanNavigateChanged();
				}
				catch { }
				_statsHaveChanged = true;
			};

			((INotifyPropertyChanged)this._actuallyVisibleTagsInSidebar).PropertyChanged += (sender, args) => {
				// nameof on a member access gives just "IsEmpty", which is the same name for
				// either view.
				if (args.PropertyName == nameof(this._visibleTagsInSidebar.IsEmpty)) {
					this.OnVisualStateChanged();
				}
			};
		}

		public IReadOnlyList<DocTagViewModel> VisibleTags => this._visibleTags;

		public ICollectionView VisibleTagsInSidebar => this._visibleTagsInSidebar!;

		public ICollectionView ActuallyVisibleTagsInSidebar => this._actuallyVisibleTagsInSidebar!;

		public RealtimeFilters Filters => this._filters;

		/// <summary>
		/// Singular only when the count is exactly 1; 0 gives " Suggestions". The leading space is
		/// part of the text.
		/// </summary>
		public string ErrorCountDescription => this.ErrorCount == 1 ? " Suggestion" : " Suggestions";

		private int _overallScore = default;
		public int OverallScore {
			get => _overallScore;
			private set {
				if (_overallScore != value) {
					_overallScore = value;
					this.RaisePropertyChanged();
				}
			}
		}

		private int _errorCount = 0;
		public int ErrorCount {
			get => this._errorCount;
			private set {
				if (this._errorCount != value) {
					this._errorCount = value;
					this.RaisePropertyChanged(nameof(this.NoVisibleText));
					this.OnVisualStateChanged();
					this.RaisePropertyChanged(nameof(this.VisualState));
					this.RaisePropertyChanged(nameof(this.ErrorCountDescription));
					this.RaisePropertyChanged();
				}
			}
		}

		#region Update tags
		private PRITENOTextObjectModel.ITaskRunner TextTaskRunner => _window.TextTaskRunner;

		public void UpdateTags() {
			// Holds the lock for the whole compare-and-apply step. GetUpdates locks again on the
			// same thread, which Monitor allows. Any exception is swallowed.
			lock (this._updateTags) {
				this._changesLogged = true;
				try {
					TagUpdate updates = GetUpdates(_tagCache.CurrentVisibleTags.ToArray(), default(CancellationToken));
					int numRemoved = updates.Remove.Count;
					int numUpdates = numRemoved + updates.Add.Count;

					if (numUpdates > 0) {
						_suspendCanNavigateChangedEvents = true;
						// Caching in the comparer is on only while this batch of binary-search
						// inserts runs; the finally block turns it off again.
						_tagPositionComparer.EnableCaching = true;
						try {
							bool isBulk = false;
							// A batch counts as bulk only on the UI runner, with more than one
							// change, and when either every current item or more than 50 items are
							// removed. The count is taken before removal. Example: 10 shown, 10
							// removed and 5 added gives bulk; 30 of 100 removed does not.
							if (_bulkUpdate && numUpdates > 1) {
								if ((numRemoved > 0 && numRemoved == this._visibleTags.Count) || numRemoved > 50) {
									isBulk = true;
								}
							}

							if (isBulk) {
								using (_visibleTags.BeginBulkOperation())
									UpdateTagsCollection(updates);
							} else {
								UpdateTagsCollection(updates);
							}
						}
						finally {
							_tagPositionComparer.EnableCaching = false;
							_suspendCanNavigateChangedEvents = false;
							RaiseCanNavigateChanged();
						}

						// Stats are marked changed only if _cancelUpdatingsTags was not set by the
						// time the batch finished.
						if (!this._cancelUpdatingsTags) {
							_statsHaveChanged = true;
						}
					} else {
						// Even an empty compare marks stats changed, so scores are refreshed after
						// each update pass.
						_statsHaveChanged = true;
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Removals run first and unhook the tag's events. Additions skip disposed tags and tags
		/// already present. ParentViewModel is set on every tag in Add, including the skipped ones.
		/// </summary>
		private void UpdateTagsCollection(TagUpdate updates) {
			foreach (DocTagViewModel removed in updates.Remove) {
				_visibleTags.Remove(removed);
				removed.PropertyChanged -= this.TagPropertyChanged;
				removed.Opened -= this.TagOpened;
				removed.Disposed -= this.TagDisposed;
			}

			foreach (DocTagViewModel add in updates.Add) {
				if (!add.IsDisposed) {
					if (!_visibleTags.Contains(add))
						AddTag(add);
				}
				add.ParentViewModel = this;
			}
		}

		private bool ShouldBeVisible(DocTagViewModel tag) {
			return ShouldBeVisible(tag, false);
		}
		/// <summary>
		/// Term-information tags never count as visible, whatever the filter setting.
		/// </summary>
		private bool ShouldBeVisible(DocTagViewModel tag, bool ignoreFiltering) {
			return tag.ShouldBeVisible(ignoreFiltering) && !tag.IsTermInformation;
		}

		private void ApplyFilter(DocTagViewModel tag) {
			// A tag whose RealtimeCategory is not selected is marked filtered out; a selected
			// category clears the mark.
			tag.IsFilteredOut = !_filters.IsCategorySelected(tag.RealtimeCategory);
		}

		private void ApplyFilter(IEnumerable<DocTagViewModel> tags) {
			foreach (DocTagViewModel tag in tags) {
				ApplyFilter(tag);
			}
		}
		private bool _updatingsTags = false;
		private bool _cancelUpdatingsTags = false;
		/// <summary>
		/// Walks _visibleTags backwards under the lock. Disposed tags and tags missing from the
		/// incoming array go to Remove; the rest are unchanged. Each incoming tag that is not
		/// unchanged goes to Add. Example: current [A,B,C], incoming [B,D] gives Remove [C,A] and
		/// Add [D]. A disposed tag that is still incoming lands in both lists, and
		/// UpdateTagsCollection then skips its add. If the cancel flag is set, the lists built so
		/// far are returned.
		/// </summary>
		private TagUpdate GetUpdates(DocTagViewModel[] tags, CancellationToken ct) {
			if (this._updatingsTags) {
				this._cancelUpdatingsTags = true;
			}

			this._updatingsTags = true;
			this._cancelUpdatingsTags = false;
			try {
				TagUpdate updates = new TagUpdate();
				HashSet<DocTagViewModel> unchanged = new HashSet<DocTagViewModel>();
				lock (this._updateTags) {
					for (int i = _visibleTags.Count - 1; i >= 0; i--) {
						if (this._cancelUpdatingsTags) return updates;

						DocTagViewModel tag = _visibleTags[i];
						if (tag.IsDisposed) {
							updates.Remove.Add(tag);
						} else if (!tags.Contains(tag)) {
							updates.Remove.Add(tag);
						} else if (!unchanged.Contains(tag)) {
							unchanged.Add(tag);
						}
					}
				}

				foreach (DocTagViewModel tag in tags) {
					if (this._cancelUpdatingsTags) {
						break;
					}

					if (!unchanged.Contains(tag)) {
						updates.Add.Add(tag);
					}
				}

				return updates;
			}
			finally {
				this._updatingsTags = false;
			}
		}

		/// <summary>
		/// Counts only tags that pass ShouldBeVisible. Consistency tags always count as grammar;
		/// other tags are sorted by category string, and unlisted categories are not counted.
		/// Without text stats the word count is 0.
		/// </summary>
		private void UpdateScores(DocTagViewModel[] tags) {
			int typos = 0;
			int grammar = 0;
			int style = 0;

			foreach (DocTagViewModel tag in tags.Where(this.ShouldBeVisible)) {
				if (tag is ConsistencyTagViewModel)
					grammar++;
				else {
					switch (tag.Category) {
						case "grammargrammar": grammar++; break;
						case "grammarspelling": typos++; break;
						case "morereadable": case "betterstyle": style++; break;
					}
				}
			}

			this._score = MelmeFen.Realtime.Scores.ScoreBuilder.GetDashboardScore(this._textStats?.WordCount() ?? 0, grammar, typos, style, 0, false);
		}
		private MelmeFen.Realtime.Scores.DashboardScore? _score;
		private void UpdateOverallScore() {
			// OverallScore is 0 while the document is empty or before any score exists.
			this.OverallScore = this.IsDocumentEmpty ? 0 : this._score?.Overall ?? 0;
		}

		internal void NotifyQueueBusy(QueueBusyEventArgs e) {
			this.HasQueueItems = true;
			this.QueueText = "Processing...";
		}

		/// <summary>
		/// Only clears HasQueueItems; QueueText keeps its last value.
		/// </summary>
		internal void NotifyQueueEmpty() {
			this.HasQueueItems = false;
		}
		#endregion Update tags

		/// <summary>
		/// Keeps _visibleTags sorted by the position comparer through a binary search on a copied
		/// list. A negative result is the complement of the insertion point. Example: positions
		/// [10,20,30] and a new tag at 25 give -3, so it goes in at index 2, before 30.
		/// </summary>
		private void AddTag(DocTagViewModel docTagViewModel) {
			int num = _visibleTags.ToList().BinarySearch(docTagViewModel, this._tagPositionComparer);
			int insertIndex = num < 0 ? ~num : num;

			_visibleTags.Insert(insertIndex, docTagViewModel);
			// The filter is applied after insertion, so the new tag's IsFilteredOut is set while
			// it is already in the collection.
			this.ApplyFilter(docTagViewModel);

			docTagViewModel.PropertyChanged += this.TagPropertyChanged;
			docTagViewModel.Opened += this.TagOpened;
			docTagViewModel.Disposed += this.TagDisposed;
		}

		private void TagPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == nameof(DocTagViewModel.IsOpen)) {
				this.RaiseCanNavigateChanged();
			}
		}

		private void TagOpened(object? sender, DocTagViewModelOpenedEventArgs e) {
			TextTaskRunner.VerifyAccess();

			// Acts only for a tag that is open and has a range. It closes every other tag under
			// the lock, so at most one tag stays open, then tells the parent about the current
			// edit.
			if (sender is DocTagViewModel tagVm && tagVm.Range != null && tagVm.IsOpen) {
				lock (this._updateTags) {
					foreach (DocTagViewModel docVm in _visibleTags.Where(x => x != tagVm)) {
						docVm.IsOpen = false;
					}
				}
				_parent?.SetCurrentEdit(tagVm, e.BringIntoView);

				if (e.OpenPopup) {
					tagVm.Range.NotifyClicked(null, new System.Drawing.Point(0, 0), _window);
				} else if (e.BringIntoView){
					tagVm.SendUserActionStatistic(ApiActionTypeEnum.Replace, null, null, ApiActionSourceEnum.Click);
				}
			}
		}

		/// <summary>
		/// Removes the tag only if it is still shown. RemoveTag checks access to the text runner,
		/// so disposal has to happen on that thread.
		/// </summary>
		private void TagDisposed(object sender, EventArgs e) {
			DocTagViewModel removed = (DocTagViewModel)sender;
			lock (this._updateTags) {
				if (_visibleTags.Contains(removed))
					RemoveTag(removed);
			}
		}

		/// <summary>
		/// Only the collection change is locked. Removal from the cache, unhooking events and
		/// notifying the tag's own parent happen outside the lock.
		/// </summary>
		private void RemoveTag(DocTagViewModel docTagViewModel) {
			TextTaskRunner.VerifyAccess();
			lock (this._updateTags) {
				_visibleTags.Remove(docTagViewModel);
			}

			_tagCache.Remove(docTagViewModel);

			docTagViewModel.PropertyChanged -= this.TagPropertyChanged;
			docTagViewModel.Opened -= this.TagOpened;
			docTagViewModel.Disposed -= this.TagDisposed;

			docTagViewModel.TagParent?.TagRemoved(docTagViewModel);
		}

		/// <summary>
		/// Unhooks every tag the cache holds, not just the shown ones, then empties both the local
		/// collection and the cache.
		/// </summary>
		public void UnMarkTags() {
			TextTaskRunner.VerifyAccess();
			List<DocTagViewModel> clearedTags = _tagCache.GetCurrentTagsUnordered().ToList();

			for (int i = clearedTags.Count - 1; i >= 0; i--) {
				DocTagViewModel tag = clearedTags[i];
				tag.PropertyChanged -= this.TagPropertyChanged;
				tag.Opened -= this.TagOpened;
				tag.Disposed -= this.TagDisposed;
			}

			lock (this._updateTags) {
				_visibleTags.Clear();
			}

			this._tagCache.Clear();
			this.RaiseCanNavigateChanged();
		}

		private void NextItem(DocTagViewModel current, bool openPopup) {
			DocTagViewModel? next = GetNextItem(current);
			next?.Open(new DocTagViewModelOpenOptions { OpenPopup = openPopup });
			this.RaiseCanNavigateChanged();
		}

		/// <summary>
		/// Keeps current in the list even when it fails the filter, so its index can be found.
		/// Returns the tag after it, or else wraps to the first. Example: [A, cur, B] gives B; with
		/// cur last, A is returned. If current is the only entry, current itself is returned.
		/// </summary>
		public DocTagViewModel? GetNextItem(DocTagViewModel? current, Func<DocTagViewModel, bool>? filter = null) {
			TextTaskRunner.VerifyAccess();
			DocTagViewModel[] ordered = _tagCache.GetCurrentRanges().Where(x => x == current || (this.ShouldBeVisible(x) && (filter == null || filter(x)))).ToArray();
			if (ordered.Any()) {
				DocTagViewModel? next = null;
				if (current != null) {
					int index = Array.IndexOf(ordered, current);
					if (index >= 0 && index + 1 < ordered.Length)
						next = ordered[index + 1];
				}
				return next ?? ordered[0];
			}
			return null;
		}

		/// <summary>
		/// An already-open tag returns early without raising the navigation change.
		/// </summary>
		public void SetCurrent(DocTagViewModel tagVm, bool bringIntoView = true) {
			TextTaskRunner.VerifyAccess();
			if (tagVm != null) {
				if (tagVm.IsOpen)
					return;
				tagVm.Open(new DocTagViewModelOpenOptions { SetFocus = false, BringIntoView = bringIntoView });
			}
			this.RaiseCanNavigateChanged();
		}

		/// <summary>
		/// Finds similar tags to remove: by HelpId for simple style-guide tags, otherwise by
		/// matching Report, Text, Category and Subcategory. The tag itself is removed last, after
		/// NextItem, because GetNextItem looks for it in the cache's current ranges and RemoveTag
		/// takes it out of the cache.
		/// </summary>
		public void DisableRule(DocTagViewModel docTagViewModel, bool moveNext, bool confirm, bool openPopup) {
			TextTaskRunner.VerifyAccess();
			List<DocTagViewModel> all = _tagCache.GetCurrentTagsUnordered().ToList();
			IEnumerable<DocTagViewModel> onesToRemove;
			if (!docTagViewModel.IsSimpleStyleGuideTag) {
				IEnumerable<DocTagViewModel> ret = all.Where(x =>
					x != docTagViewModel &&
					x.Tag.Report == docTagViewModel.Tag.Report &&
					x.Tag.Text == docTagViewModel.Text &&
					x.Tag.Category == docTagViewModel.Category &&
					x.Tag.Subcategory == docTagViewModel.Tag.Subcategory).ToArray();
				onesToRemove = ret;
			} else {
				// Enumerated lazily over the copied list, so RemoveTag changing the cache does not
				// disturb the loop.
				onesToRemove = all.Where(x => x != docTagViewModel && x.HelpId == docTagViewModel.HelpId);
			}

			foreach (DocTagViewModel removeItem in onesToRemove) {
				RemoveTag(removeItem);
			}

			_removeSimilarFromCache(docTagViewModel.Tag);

			if (moveNext)
				NextItem(docTagViewModel, openPopup);

			RemoveTag(docTagViewModel);
			this._statsHaveChanged = true;
		}

		public void Ignore(DocTagViewModel docTagViewModel, bool moveNext, bool openPopup) {
			// Unlike DisableRule, it neither calls RemoveTag nor marks stats as changed. The tag
			// goes to the parent after the optional move to the next tag.
			_removeFromCache(docTagViewModel.Tag);

			if (moveNext)
				NextItem(docTagViewModel, openPopup);

			_parent.TagIgnored(docTagViewModel);
		}

		public void RegisterTag(DocTagViewModel tag) {

		}

		public bool IsAutoSelectTag { get; }

		public bool IsRealtime => true;

		private MelmeFen.Realtime.ConnectionStatus _connectionStatus;

		public MelmeFen.Realtime.ConnectionStatus ConnectionStatus {
			get => _connectionStatus;
			set {
				if (_connectionStatus != value) {
					_connectionStatus = value;
					this.RaisePropertyChanged(nameof(IsConnectionIssue));
					this.RaisePropertyChanged(nameof(ConnectionStatus));
				}
			}
		}

		/// <summary>
		/// Any status other than Ok counts as a connection issue.
		/// </summary>
		public bool IsConnectionIssue => _connectionStatus != ConnectionStatus.Ok;

		public void ApplySuggestion(DocTagViewModel docTagViewModel, DocTagSuggestionViewModel suggestion, bool moveNext, bool openPopup) {
			TextTaskRunner.VerifyAccess();
			// Consistency tags stay in the list and open, but stats are marked changed in every
			// case.
			if (!(docTagViewModel is ConsistencyTagViewModel)) {
				if (moveNext)
					NextItem(docTagViewModel, openPopup);

				docTagViewModel.IsOpen = false;
				RemoveTag(docTagViewModel);
			}
			this._statsHaveChanged = true;
		}

		/// <summary>
		/// If the first visible tag is already open, it is closed and reopened so the IsOpen setter
		/// sees a real change.
		/// </summary>
		private void OpenFirst() {
			DocTagViewModel? first = this._tagCache.GetCurrentRanges().Where(this.ShouldBeVisible).FirstOrDefault();
			if (first != null) {
				if (first.IsOpen)
					first.IsOpen = false;

				first.IsOpen = true;
			}
		}

		private readonly Action<IExtendedDocTag> _removeSimilarFromCache;
		private readonly Action<IExtendedDocTag> _removeFromCache;
		private readonly HighlightTagCache _tagCache;
		private bool _changesLogged;

		/// <summary>
		/// Ends the "Processing..." state of NoVisibleText and asks the cache to refresh its list
		/// data.
		/// </summary>
		public void AllBlocksChecked(bool checkingQueueEmpty) {
			this._changesLogged = true;

			this.RaisePropertyChanged(nameof(NoVisibleText));
			this._tagCache.UpdateListData();
		}

		public void Dispose() {
			// The token is cancelled before the timer is disposed, so a tick already running sees
			// cancellation and skips its work.
			_cts?.Cancel();
			_cts?.Dispose();
			_cts = null;

			_statsUpdateTimer?.Dispose();
			_statsUpdateTimer = null;

			_tagCache.VisibleTagsUpdated -= this.TagCache_VisibleTagsUpdated;
			_tagCache.TagAdded -= this.TagCache_TagAdded;

			_filters.Dispose();
		}

		private MelmeFen.Realtime.Scores.ApiTextStats? _textStats;
		private bool _statsHaveChanged = false;
		private StandardTimer? _statsUpdateTimer;
		private CancellationTokenSource? _cts;

		/// <summary>
		/// Lets outside code ask for a recompute on the next timer tick.
		/// </summary>
		public void StatsHaveChanged() {
			this._statsHaveChanged = true;
		}

		private void DebugIgnoreVisibleTags() {
			// Takes a snapshot of the unfiltered view first, because ignoring tags may change the
			// view during the loop.
			foreach(DocTagViewModel tag in this._visibleTagsInSidebar!.Cast<DocTagViewModel>().ToArray()) {
				tag.Ignore(false);
			}
		}
	}
}

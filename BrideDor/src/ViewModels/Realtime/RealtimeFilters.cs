/*
 * Keeps the list of realtime check categories that the user can switch on or off, and reports
 * which ones are excluded. Categories come from the tag cache, both those already visible at
 * construction and those added later through TagAdded. Each category becomes a RealtimeFilter
 * shown through a sorted collection view. Toggling a filter updates the excluded set, which is
 * saved to PritenoSettings and announced through SelectedCategoriesChanged; the select-all and
 * unselect-all commands batch these steps so the event fires at most once per command.
 * IsFilteringActive is true only when an excluded category is also one that has actually appeared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Tags;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Utils;

namespace BrideDor.ViewModels.Realtime
{
    public class RealtimeFilters : ObservableObject, IDisposable
    {
        /// <summary>
        /// Category names are kept in lowercase because GetDisplayOrder lowercases its input before
        /// matching against them.
        /// </summary>
        private static class RealtimeCategories
        {
            public const string Grammar = "grammar";
            public const string Style = "style";
            public const string Spelling = "spelling";
            public const string PassiveVoice = "passive voice";
        }

        /// <summary>
        /// Sorts filters by a fixed rank, then by string.CompareTo of the category name, which is
        /// culture-sensitive. E.g. "Clarity" (rank 4) against "Style" (rank 1) compares 4 to 1 and
        /// gives a positive result, so Style sorts first; two rank-4 categories fall back to name
        /// order.
        /// </summary>
        private class FilterComparer : Comparer<RealtimeFilter>
        {
            public override int Compare(RealtimeFilter x, RealtimeFilter y)
            {
                // Ensure the default order is sensible
                var order = GetDisplayOrder(x.Category).CompareTo(GetDisplayOrder(y.Category));

                // Then sort alphabetically
                if (order == 0)
                {
                    order = x.Category.CompareTo(y.Category);
                }
                return order;
            }

            // Ensure the default order is "Grammar", "Style", "Spelling", "Passive voice", <others alphabetically>
            private static int GetDisplayOrder(string category)
            {
                // Lowercasing makes "Spelling" and "SPELLING" both rank 2, while every unlisted
                // category gets 4, so those tie here and Compare orders them by name.
                switch (category.ToLowerInvariant())
                {
                    case RealtimeCategories.Grammar:
                        return 0;
                    case RealtimeCategories.Style:
                        return 1;
                    case RealtimeCategories.Spelling:
                        return 2;
                    case RealtimeCategories.PassiveVoice:
                        return 3;
                    default:
                        return 4;
                }
            }
        }

        private readonly HighlightTagCache _tagCache;
        private readonly ObservableCollection<RealtimeFilter> _items = new ObservableCollection<RealtimeFilter>();
        /// <summary>
        /// Holds the categories that already have a filter. It is case-insensitive, so "Grammar"
        /// and "grammar" count as one, and TagCache_TagAdded does not add a second filter for them.
        /// </summary>
        private readonly HashSet<string> _knownCategories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the categories the user has unchecked. This set uses the default case-sensitive
        /// comparer, so entries from OnFilterPropertyChanged are lowercased and IsCategorySelected
        /// lowercases its lookup to match.
        /// </summary>
        private readonly HashSet<string> _excludedCategories = new HashSet<string>();
        /// <summary>
        /// Set while ChangeSelection flips many filters, so each single change only updates the
        /// excluded set, and the save-and-notify step runs once at the end.
        /// </summary>
        private bool _changingSelection;
        private bool _isFilteringActive;

        public RealtimeFilters(HighlightTagCache tagCache)
        {
            _tagCache = tagCache ?? throw new ArgumentNullException(nameof(tagCache));
            _tagCache.TagAdded += TagCache_TagAdded;
            
            Items = new ListCollectionView(_items)
            {
                CustomSort = new FilterComparer() // Ensure the default order is sensible
            };

            // Exclusions must be loaded before any filter is created, because AddFilter reads them
            // to set each filter's initial IsSelected.
            LoadFromSettings();

            // Populate list with visible tags; at this point this might be empty, but that's handled in the event handler
            var initialVisibleTags = tagCache.CurrentVisibleTags;
            // Groups case-insensitively so tags whose category differs only in capitalisation
            // yield one filter, keyed by the spelling in the first group member.
            foreach (var category in initialVisibleTags.GroupBy(x => x.RealtimeCategory, StringComparer.OrdinalIgnoreCase))
            {
                // Assumes the color will be the same for all tags in this category - this should be OK
                var representativeColor = category.First().Tag.RealtimeColor;
                AddFilter(category.Key, representativeColor);
            }
            
            SelectAllCommand = new DelegateCommand(_ => ChangeSelection(true));
            UnselectAllCommand = new DelegateCommand(_ => ChangeSelection(false));
        }

        public event EventHandler SelectedCategoriesChanged;

        public ICollectionView Items { get; }

        public bool IsFilteringActive
        {
            get => _isFilteringActive;
            private set
            {
                if (_isFilteringActive == value)
                {
                    return;
                }
                
                _isFilteringActive = value;
                RaisePropertyChanged(nameof(IsFilteringActive));
            }
        }

        public ICommand SelectAllCommand { get; }
        public ICommand UnselectAllCommand { get; }

        /// <summary>
        /// Null counts as not selected. Any other category absent from the excluded set counts as
        /// selected, including one never seen before.
        /// </summary>
        public bool IsCategorySelected(string category)
        {
            if (category == null)
            {
                return false;
            }
            
            // Categories are sent with inconsistent capitalisation, which would cause surprising results
            return !_excludedCategories.Contains(category.ToLowerInvariant());
        }

        private void OnSelectedCategoriesChanged()
        {
            UpdateIsFilteringActive();
            SaveToSettings();
            SelectedCategoriesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reacts only to IsSelected changes and mirrors them into the excluded set. Other property
        /// changes are ignored.
        /// </summary>
        private void OnFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(RealtimeFilter.IsSelected))
            {
                return;
            }
            
            var filter = (RealtimeFilter)sender;
            // Categories are sent with inconsistent capitalisation, which would cause surprising results
            var category = filter.Category.ToLowerInvariant();
            if (filter.IsSelected)
            {
                _excludedCategories.Remove(category);
            }
            else
            {
                _excludedCategories.Add(category);
            }

            if (!_changingSelection)
            {
                OnSelectedCategoriesChanged();
            }
        }

        /// <summary>
        /// Sets every filter to the given state. If all filters already had that state, nothing is
        /// saved and no event is raised.
        /// </summary>
        private void ChangeSelection(bool selected)
        {
            var anySelectionChange = false;
            
            _changingSelection = true;
            try
            {
                foreach (var filter in _items)
                {
                    if (filter.IsSelected != selected)
                    {
                        filter.IsSelected = selected;
                        anySelectionChange = true;
                    }
                }
            }
            finally
            {
                // Reset in finally so that an exception thrown from a handler cannot leave later
                // single toggles silenced.
                _changingSelection = false;
            }

            if (anySelectionChange)
            {
                OnSelectedCategoriesChanged();
            }
        }

        public void Dispose()
        {
            _tagCache.TagAdded -= TagCache_TagAdded;
        }

        /// <summary>
        /// E.g. excluded {"spelling"} with known {"Grammar"} has an empty intersection, so the
        /// result is false; once a "Spelling" tag arrives, AddFilter recomputes it as true.
        /// </summary>
        private void UpdateIsFilteringActive()
        {
            // Check if there's an intersection between the two sets. We don't want surprising state e.g. if the filter
            // has "Spelling" excluded but there's only "Grammar" errors.
            IsFilteringActive = _excludedCategories.Intersect(_knownCategories, StringComparer.OrdinalIgnoreCase).Any();
        }

        /// <summary>
        /// Restores the exclusions written by SaveToSettings. A null list leaves every category
        /// selected.
        /// </summary>
        private void LoadFromSettings()
        {
            var settings = PritenoSettings.Instance;
            
            var excludedCategories = settings.ExcludedRealtimeCategories;
            if (excludedCategories == null)
            {
                return;
            }
            
            foreach (var category in excludedCategories)
            {
                _excludedCategories.Add(category);
            }

            UpdateIsFilteringActive();
        }

        private void SaveToSettings()
        {
            var settings = PritenoSettings.Instance;

            // Writes the whole excluded set as an array and saves at once, so each selection
            // change is kept.
            settings.ExcludedRealtimeCategories = _excludedCategories.ToArray();
            settings.Save();
        }

        private void TagCache_TagAdded(object sender, DocTagViewModel tag)
        {
            // Queue up a call on the background thread so we don't handle these multiple times with the same category
            // before any of the filters are actually added.
            TaskRunner.Instance.BeginInvoke(() =>
            {
                var category = tag.RealtimeCategory;
                // The Contains test runs inside the queued action. When several tags of a new
                // category arrive together, the first queued run adds the filter and later runs
                // find it already known.
                if (!_knownCategories.Contains(category))
                {
                    AddFilter(category, tag.Tag.RealtimeColor);
                }
            }, false);
        }

        private void AddFilter(string category, Color color)
        {
            _knownCategories.Add(category);

            // Some of the tags are added retrospectively, where the filter has already been checked.
            var isSelected = IsCategorySelected(category);
            
            var filter = new RealtimeFilter(category, color)
            {
                IsSelected = isSelected,
            };

            // Subscribed only after IsSelected is set in the initializer, so the initial state is
            // not treated as a user change and does not rewrite settings.
            filter.PropertyChanged += OnFilterPropertyChanged;
            _items.Add(filter);

            UpdateIsFilteringActive();
        }
    }
    
    public class RealtimeFilter : ObservableObject
    {
        /// <summary>
        /// New filters start selected until AddFilter applies the stored exclusions.
        /// </summary>
        private bool _isSelected = true;

        public RealtimeFilter(string category, Color color)
        {
            Category = category;
            Color = color;
        }

        public string Category { get; }

        public Color Color { get; }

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
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }
}

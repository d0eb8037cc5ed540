using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using GalaSoft.MvvmLight;

namespace BrideDor.InlineAssistant
{
    /// <summary>
    /// Represents the view model of a <see cref="InlineAssistantPopup{TItem}"/>.
    /// </summary>
    /// <typeparam name="TItem">The type of the item that presented by this view model.</typeparam>
    public abstract class InlineAssistantPopupViewModel<TItem> : ViewModelBase where TItem : class
    {
        public event EventHandler NoItem;
        public double BlurRadius { get => blurRadius; set { if (blurRadius == value) return; blurRadius = value; RaisePropertyChanged("BlurRadius"); } }
        double blurRadius = 5;

        private int _filteredItemsCount;
        public InlineAssistantPopupViewModel(List<TItem> items)
        {
            LoadItems(items);
        }

        /// <summary>
        /// The items this view model represents.
        /// </summary>
        public ObservableCollection<TItem> Items { get => items; set { if (Equals(Items, value)) return; items = value; RaisePropertyChanged("Items"); } }
        private ObservableCollection<TItem> items;


        /// <summary>
        /// The collection view over the <see cref="Items"/> collection which is possibly filtered.
        /// </summary>
        public ICollectionView FilteredItems { get => filteredItems; set { if (Equals(filteredItems, value)) return; filteredItems = value; RaisePropertyChanged("FilteredItems"); } }
        private ICollectionView filteredItems;

        /// <summary>
        /// The index of the current selected item.
        /// </summary>
        public int SelectedIndex { get => selectedIndex; set { if (selectedIndex == value) return; selectedIndex = value; RaisePropertyChanged("SelectedIndex"); } }
        private int selectedIndex;

        /// <summary>
        /// The current selected item.
        /// </summary>
        public TItem SelectedItem { get => selectedItem; set { if (Equals(selectedItem, value)) return; selectedItem = value; RaisePropertyChanged("SelectedItem"); } }
        private TItem selectedItem;

        /// <summary>
        /// Whether this popup is busy loading items.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged("IsBusy");

                if (_isBusy == true)
                {
                    BlurRadius = 5;
                }
                else
                {
                    BlurRadius = 0;
                }
            }
        }

        private bool _isBusy;


        public virtual string SearchString { get => searchString; set { if (string.Equals(searchString, value, StringComparison.Ordinal)) return; searchString = value; RaisePropertyChanged("SearchString"); } }
        private string searchString;

        /// <summary>
        /// Load the given items.
        /// </summary>
        public void LoadItems(List<TItem> items)
        {
            Items = new ObservableCollection<TItem>(items);

            CreateFilterView("");
        }


        /// <summary>
        /// Select the given item as the current selected item.
        /// </summary>
        public void SelectItem(TItem item)
        {
            SelectedItem = item;
            System.Windows.Forms.SendKeys.SendWait("{ENTER}");
        }

        /// <summary>
        /// Select the next item as the current selected item.
        /// </summary>
        public void SelectNextItem()
        {
            SelectedIndex++;
            SelectedIndex = Math.Min(_filteredItemsCount - 1, SelectedIndex);
        }

        /// <summary>
        /// Select the previous item as the current selected item.
        /// </summary>
        public void SelectPreviousItem()
        {
            SelectedIndex--;
            SelectedIndex = Math.Max(0, SelectedIndex);
        }

        /// <summary>
        /// Select the last item as the current selected item. 
        /// </summary>
        public void SelectLastItem()
        {
            SelectedIndex = _filteredItemsCount - 1;
        }


        /// <summary>
        /// Select the first item as the current selected item.
        /// </summary>
        public void SelectFirstItem()
        {
            SelectedIndex = 0;
        }

        /// <summary>
        /// Appends the given string to search string.
        /// </summary>
        /// <param name="string">the string to add.</param>
        public void AppendSearchString(string @string)
        {
            SearchString = SearchString + @string;
            Filter();
        }

        /// <summary>
        /// Deletes the last char of search string.
        /// </summary>
        public void DeleteLastChar()
        {
            if (string.IsNullOrEmpty(SearchString))
            {
                return;
            }

            SearchString = SearchString.Remove(SearchString.Length - 1);
            Filter();
        }

        /// <summary>
        /// Resets the state of this view model and re-filter the items.
        /// </summary>
        public virtual void Reset()
        {
            SelectedIndex = -1;
            SelectedItem = default(TItem);
            SearchString = null;
            FilteredItems.Refresh();

            _filteredItemsCount = FilteredItems.Cast<TItem>().Count();
        }


        /// <summary>
        /// Returns whether the given item could be displayed in the popup based on the given search string.
        /// </summary>
        /// <param name="item">The item to verify.</param>
        /// <param name="searchString">The search string.</param>
        public abstract bool FilterPredicate(TItem item, string searchString);


        /// <summary>
        /// Filters the underlying items while keeping the <see cref="FilteredItems"/>' identity, so that any
        /// views reference the property remain valid.
        /// </summary>
        private void Filter()
        {
            FilteredItems.Refresh();

            _filteredItemsCount = FilteredItems.Cast<TItem>().Count();
            if (_filteredItemsCount == 0)
            {
                NoItem?.Invoke(this, EventArgs.Empty);
            }

            if (SelectedIndex == -1 && _filteredItemsCount > 0)
            {
                SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Create the view source and filter predicate over the <see cref="Items"/> collection.
        /// </summary>
        private void CreateFilterView(string shortField = "")
        {
            var collectionViewSource = CollectionViewSource.GetDefaultView(Items);

            collectionViewSource.Filter = item => FilterPredicate((TItem)item, SearchString);

            if (!string.IsNullOrEmpty(shortField))
            {
                collectionViewSource.SortDescriptions.Add(new SortDescription(shortField, ListSortDirection.Ascending));
            }

            FilteredItems = collectionViewSource;

            _filteredItemsCount = FilteredItems.Cast<TItem>().Count();
        }
    }
}

/*
 * Backs the document-type picker with named groups of document types, each exposing its items as
 * an observable collection plus an icon style and tooltip for binding. DocumentTypeGroup maps its
 * name to an icon resource key and raises HasItems whenever its collection changes. RecentGroup is
 * fixed to the name "Recent" and keeps a most-recent-first list of at most ten types on insert. It
 * restores that list from a Recent.json file of ids in its constructor and rewrites the file after
 * every Add. Load and save failures are swallowed, so the group still works without the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using BrideDor.Goals;
using static BrideDor.Resources.Icons;

namespace BrideDor.ViewModels.DocumentType
{

    public class DocumentTypeGroup : ViewModelBase
    {
        private string _name;
        private ObservableCollection<DocumentTypeViewModel> _items;

        #region Static

        /// <summary>
        /// Keys must match Name exactly, because the dictionary uses its default case-sensitive
        /// comparer; a group named "recent" gets no icon.
        /// </summary>
        private readonly Dictionary<string, ComponentResourceKey> _iconMapping = new Dictionary<string, ComponentResourceKey>
            {
                { "Recent", Recent },
                { "General", Flag },
                { "Academic", Book },
                { "Business", Email },
                { "Casual", Casual },
                { "Fiction", Fiction },
                { "Non-Fiction", NonFiction },
                { "Script", Script },
                { "Technical", Tool },
                { "Web Copy", Globe }
            };

        #endregion
        public DocumentTypeGroup(string groupName, IEnumerable<DocumentTypeViewModel> items)
        {
            Name = groupName;
            // A null items argument yields an empty collection, so Items is never null after
            // construction.
            Items = new ObservableCollection<DocumentTypeViewModel>(items ?? new List<DocumentTypeViewModel>());
            // Adds and removes inside the collection do not go through the Items setter, so this
            // handler is what keeps HasItems bindings current.
            Items.CollectionChanged += OnCollectionChanged;
        }

        public virtual Style IconStyle
        {
            get
            {
                if (_iconMapping.ContainsKey(Name))
                {
                    var key = _iconMapping[Name];
                    // The resource is looked up at read time, and anything that is not a Style, or
                    // is not found, comes back as null.
                    return key == null ? null : Application.Current.TryFindResource(key) as Style;
                }

                return null;
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                // IconStyle is derived from Name, so it is raised alongside it.
                RaisePropertyChanged(nameof(IconStyle));
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// A null Items makes the lifted comparison false rather than throwing.
        /// </summary>
        public bool HasItems => Items?.Count > 0;

        public ObservableCollection<DocumentTypeViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }
                _items = value;
                RaisePropertyChanged(nameof(HasItems));
                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Get-only with no initializer, so it is always null unless a subclass overrides it.
        /// </summary>
        public virtual string Tooltip { get; }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(HasItems));
        }
    }

    public class RecentGroup : DocumentTypeGroup
    {
        private const int MaxItems = 10;

        public RecentGroup(IEnumerable<DocumentTypeViewModel> documentTypes) : base("Recent", null)
        {
            LoadRecentItems(documentTypes);
        }

        /// <summary>
        /// The text appears only while the list is empty; once HasItems is true, the tooltip is
        /// null.
        /// </summary>
        public override string Tooltip => HasItems ? null : "You have no recent items yet";

        public void Add(DocumentTypeViewModel documentType)
        {
            // Lookup goes through IndexOf, i.e. the item's Equals. Example: [A,B,C] plus C moves C
            // to the front, giving [C,A,B], and nothing is inserted or dropped.
            var index = Items.IndexOf(documentType);
            if (index > -1)
            {
                Items.Move(index, 0);
                SaveRecentItems();
                return;
            }

            Items.Insert(0, documentType);

            // Only a fresh insert can grow the list. With ten items, an eleventh goes to index 0
            // and the oldest, last entry is removed.
            if (Items.Count > MaxItems)
            {
                Items.RemoveAt(Items.Count - 1);
            }

            SaveRecentItems();
        }

        private void LoadRecentItems(IEnumerable<DocumentTypeViewModel> source)
        {
            try
            {
                var filePath = GetFilePath();
                if (!System.IO.File.Exists(filePath))
                {
                    return;
                }
                var json = System.IO.File.ReadAllText(filePath);
                // The file holds a JSON array of ids in most-recent-first order, as written by
                // SaveRecentItems.
                var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<long?>>(json);

                // Each stored id is matched to the first source entry with that Id. Ids with no
                // match are dropped, and file order is kept.
                var items = list.Select(x => source.FirstOrDefault(doc => x == doc.Id)).Where(x => x != null);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch
            {
                // Don't worry about failures to load this - just use an empty list
            }
        }

        private void SaveRecentItems()
        {
            try
            {
                // Writes the current order, overwriting the previous file; a failed write leaves
                // the file out of step with Items.
                var ids = Items.Select(x => x.Id);
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(ids);
                System.IO.File.WriteAllText(GetFilePath(), json);
            }
            catch
            {
                // Don't worry about failures to save
            }
        }

        /// <summary>
        /// Both load and save use this path, so they always agree on the file.
        /// </summary>
        private string GetFilePath() => System.IO.Path.Combine(DocumentTypeStore.GetDirectoryPath(), "Recent.json");
    }
}

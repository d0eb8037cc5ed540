/*
 * Backs a document type picker. It exposes the types from the document type service as a
 * category-grouped view and as a list of groups with a recent group first, and it holds the
 * current selection. Loading runs through a restartable operation, once at construction and again
 * whenever the service reports a refresh. Each run fetches and sorts in the background, then on
 * the UI thread rebuilds the lists only if they changed and picks a selection if none exists. The
 * parent analysis view model supplies the starting type, the default type and the writing style.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using BrideDor.PwaService;
using BrideDor.Utils;
using MelmeFen.Utils;
using PRITENOServiceShared;
using TelroRia.SDK.Model;

namespace BrideDor.ViewModels.DocumentType
{
    public class DocumentTypesViewModel : ViewModelBase
    {
        private readonly AnalysisViewModelBase _parent;
        private readonly BulkObservableCollection<DocumentTypeViewModel> _documentTypes;
        private DocumentTypeViewModel _selectedDocumentType;
        private readonly IDocumentTypeService _documentTypeService;
        private readonly SelfCancelRestartOperation<object> _loadDocumentTypes;
        private ObservableCollection<DocumentTypeGroup> _documentTypeGroups;
        public event EventHandler<DocumentTypeChangedEventArgs> SelectedDocumentTypeChanged;
        public event EventHandler DocumentTypesLoaded;
        private DocumentTypeGroup _selectedGroup;
        private bool _isDropDownOpen;

        public DocumentTypesViewModel(AnalysisViewModelBase parent, IDocumentTypeService documentTypeService = null)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));

            _documentTypes = new BulkObservableCollection<DocumentTypeViewModel>();
            // The view watches _documentTypes and groups its items by category name.
            DocumentTypes = new ListCollectionView(_documentTypes);
            DocumentTypes.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DocumentTypeViewModel.CategoryDisplayName)));
            _loadDocumentTypes = new SelfCancelRestartOperation<object>(LoadDocumentTypesImpl);

            _documentTypeService = documentTypeService ?? SimpleIoc.Default.GetInstance<IDocumentTypeService>();
            _documentTypeService.DocumentTypesRefreshed += DocumentTypeService_DocumentTypesRefreshed;

            // The parent's current type is shown at once, so the picker has a selection before the
            // full list arrives.
            var documentType = parent.DocumentType;
            if (documentType != null)
            {
                _selectedDocumentType = new DocumentTypeViewModel(documentType);
                _documentTypes.Add(_selectedDocumentType);
            }

            _loadDocumentTypes.Start(null);
        }

        public ObservableCollection<DocumentTypeGroup> DocumentTypeGroups
        {
            get => _documentTypeGroups;
            private set
            {
                if (Equals(DocumentTypeGroups, value)) return;
                _documentTypeGroups = value;
                RaisePropertyChanged();
            }
        }

        public ICollectionView DocumentTypes { get; }

        public DocumentTypeViewModel SelectedDocumentType
        {
            get => _selectedDocumentType;
            set
            {
                if (!Equals(_selectedDocumentType, value))
                {
                    var oldValue = _selectedDocumentType;
                    _selectedDocumentType = value;
                    RaisePropertyChanged();
                    SelectedDocumentTypeChanged?.Invoke(this, new DocumentTypeChangedEventArgs(oldValue, value));
                }
            }
        }

        public DocumentTypeGroup SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                if (!ReferenceEquals(value, _selectedGroup))
                {
                    _selectedGroup = value;
                    RaisePropertyChanged();
                    // SelectedDocumentType is raised again so the bound selection refreshes when
                    // the open group changes.
                    RaisePropertyChanged(nameof(SelectedDocumentType));
                }
            }
        }

        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                if (value == _isDropDownOpen) return;
                _isDropDownOpen = value;
                RaisePropertyChanged();

                // When the drop-down opens, it jumps to the category group that holds the
                // selection; the recent group is skipped because it can hold the same type.
                if (_isDropDownOpen && _selectedDocumentType != null && DocumentTypeGroups != null)
                {
                    var group = DocumentTypeGroups.FirstOrDefault(g =>
                        g.Items.Contains(_selectedDocumentType) && !(g is RecentGroup));

                    if (group != null)
                    {
                        SelectedGroup = group;
                    }
                }
            }
        }

        public override void Cleanup()
        {
            _documentTypeService.DocumentTypesRefreshed -= DocumentTypeService_DocumentTypesRefreshed;
            _loadDocumentTypes.Dispose();
            base.Cleanup();
        }

        public void SelectDocumentType(DocumentTypeViewModel documentType)
        {
            // The drop-down is closed first. The selection then changes, which raises
            // SelectedDocumentTypeChanged, the open group is cleared, and the type is recorded as
            // recent.
            IsDropDownOpen = false;
            SelectedDocumentType = documentType;
            SelectedGroup = null;
            AddToRecentList(documentType);
        }

        private async Task LoadDocumentTypesImpl(object obj, CancellationToken cancellationToken)
        {
            // The fetch and sort run off the UI thread; the list is changed only after returning
            // to the foreground.
            await ThreadSwitcher.ResumeBackground();

            var documentTypes = await _documentTypeService.GetDocumentTypesAsync();

            // A run cancelled during the fetch drops its result.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The General category comes first, then the other categories alphabetically. Within
            // each category, names starting with "General " come first, then the rest
            // alphabetically, e.g. categories Business, General, Academic sort as General,
            // Academic, Business.
            var newDocumentTypes = documentTypes
                .Select(x => new DocumentTypeViewModel(x))
                .OrderByDescending(x => x.CategoryDisplayName == "General")
                .ThenBy(x => x.CategoryDisplayName)
                .ThenByDescending(x => x.DisplayName.StartsWith("General "))
                .ThenBy(x => x.DisplayName)
                .ToArray();

            await ThreadSwitcher.ResumeForeground();
            
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // If the sorted list equals the current one, the rebuild is skipped, and so are the
            // selection logic and DocumentTypesLoaded.
            if (newDocumentTypes.SequenceEqual(_documentTypes))
            {
                return;
            }

            using (_documentTypes.BeginBulkOperation())
            {
                _documentTypes.Clear();
                foreach (var newDocumentType in newDocumentTypes)
                {
                    _documentTypes.Add(newDocumentType);
                }
            }

            // GroupBy keeps the order in which keys first appear, so the groups follow the sorted
            // category order.
            var items = _documentTypes.GroupBy(x => x.CategoryDisplayName)
                .Select(group => new DocumentTypeGroup(group.Key, group.ToList()));

            DocumentTypeGroups = new ObservableCollection<DocumentTypeGroup>(items);

            // The recent group is built from the full list and always sits at index 0, which
            // AddToRecentList relies on.
            var recent = new RecentGroup(_documentTypes);
            DocumentTypeGroups.Insert(0, recent);

            // Fallback order: the parent's type matched by Id, then the parent's default, then the
            // first type with the parent's writing style (Default counts as General), then the
            // first type overall.
            if (SelectedDocumentType == null)
            {
                var docTypeId = _parent.DocumentType?.Id;
                if (docTypeId.HasValue)
                {
                    SelectedDocumentType = _documentTypes.FirstOrDefault(x => x.Id == docTypeId);
                }

                if (SelectedDocumentType == null)
                {
                    SelectedDocumentType = _parent.GetDefaultDocumentType(_documentTypes);
                    if (SelectedDocumentType == null)
                    {
                        var writingStyle = _parent.WritingStyle;
                        if (writingStyle == WritingStyleShared.Default)
                        {
                            writingStyle = WritingStyleShared.General;
                        }

                        SelectedDocumentType = _documentTypes
                                                   .FirstOrDefault(x => x.Style == writingStyle)
                                               ?? _documentTypes.FirstOrDefault();
                    }
                }
            }
            else
            {
                // Raised only when a selection already existed; choosing a new one raises
                // SelectedDocumentTypeChanged instead.
                DocumentTypesLoaded?.Invoke(this, null);
            }
        }

        private void DocumentTypeService_DocumentTypesRefreshed(object sender, EventArgs e)
        {
            _loadDocumentTypes.Start(null);
        }

        private void AddToRecentList(DocumentTypeViewModel documentType)
        {
            (DocumentTypeGroups?.First(x => x is RecentGroup) as RecentGroup)?.Add(documentType);
        }
    }

    /// <summary>
    /// Carries the previous and new selection for SelectedDocumentTypeChanged; either one can be
    /// null.
    /// </summary>
    public class DocumentTypeChangedEventArgs
    {
        public DocumentTypeChangedEventArgs(DocumentTypeViewModel oldValue, DocumentTypeViewModel newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DocumentTypeViewModel OldValue { get; }
        public DocumentTypeViewModel NewValue { get; }
    }
}

/*
 * Models one collapsible report group in the sidebar. It owns a private observable list of
 * sub-items and exposes it read-only, and AddSubItem is the only way to fill it. Collection
 * changes and sub-item IsEmpty changes recompute HasSubItems and HasIssues. IsExpanded, IsHovered
 * and IsUnHidden drive the chevron, the hide button and the eye icon and tooltip. Toggling
 * expansion or visibility sends a usage event tagged with the report code, the category and the
 * sub-item count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using PRITENO.UI;
using PRITENOOfficeMonitor;
using MelmeFen.ViewModels;

namespace BrideDor.ViewModels.Sidebar
{
    public class SidebarItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The read-only wrapper is built once over the same list, so views see every later
        /// addition, and the handler is attached before any item arrives.
        /// </summary>
        public SidebarItemViewModel()
        {
            _subItems = new ObservableCollection<SidebarSubItemViewModel>();
            _subItems.CollectionChanged += OnSubItemsCollectionChanged;

            SubItems = new ReadOnlyObservableCollection<SidebarSubItemViewModel>(_subItems);
        }

        public ReadOnlyObservableCollection<SidebarSubItemViewModel> SubItems { get; }

        /// <summary>
        /// Set only from collection changes, through UpdateHasSubItems.
        /// </summary>
        public bool HasSubItems
        {
            get
            {
                return _hasSubItems;
            }
            private set
            {
                if (_hasSubItems == value)
                {
                    return;
                }

                Set(ref _hasSubItems, value);
                RaisePropertyChanged();
            }
        }

        public bool HasIssues
        {
            get
            {
                return _hasIssues;
            }
            private set
            {
                if (_hasIssues == value)
                {
                    return;
                }

                Set(ref _hasIssues, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Shows an up chevron while expanded and a down chevron while collapsed.
        /// </summary>
        public Symbol ChevronImage => IsExpanded
            ? Symbol.code_chevron_up
            : Symbol.code_chevron_down;

        /// <summary>
        /// Starts true; changing it refreshes the eye icon, its tooltip and the command.
        /// </summary>
        public bool IsUnHidden
        {
            get => _isUnHidden;
            set
            {
                if (_isUnHidden == value)
                {
                    return;
                }

                _isUnHidden = value;

                RaisePropertyChanged(nameof(EyeImage));
                RaisePropertyChanged(nameof(EyeTooltip));
                RaisePropertyChanged(nameof(CmdEye));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The icon and tooltip describe what a click would do: a group that is not unhidden offers
        /// "show", and an unhidden one offers "hide".
        /// </summary>
        public Symbol EyeImage => !IsUnHidden
            ? Symbol.eye
            : Symbol.slash_eye;

        public string EyeTooltip => !IsUnHidden
            ? "Show all these suggestions"
            : "Hide all these suggestions";

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }

                _isExpanded = value;

                RaisePropertyChanged(nameof(ChevronImage));
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsHideVisible));
            }
        }

        public bool IsHovered
        {
            get => _isHovered;
            set
            {
                if (value == _isHovered)
                {
                    return;
                }

                _isHovered = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsHideVisible));
            }
        }

        /// <summary>
        /// The hide button shows while the group is expanded or the pointer is over it; both
        /// setters raise this property.
        /// </summary>
        public bool IsHideVisible => IsExpanded || IsHovered;

        private string _text = "";

        public string Text
        {
            get => _text;

            set
            {
                if (string.Equals(_text, value))
                {
                    return;
                }

                _text = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Three-state value, where null means neither positive nor negative; Equals compares null
        /// correctly.
        /// </summary>
        public bool? IsPositive
        {
            get => _isPositive;

            set
            {
                if (Equals(IsPositive, value))
                {
                    return;
                }

                _isPositive = value;
                RaisePropertyChanged();
            }
        }

        public SidebarItemGraphViewModel Graph
        {
            get => _graph;

            set
            {
                if (Equals(_graph, value))
                {
                    return;
                }

                _graph = value;
                RaisePropertyChanged();
            }
        }

        public SidebarViewModel ParentViewModel
        {
            get => _parentViewModel;

            set
            {
                if (Equals(_parentViewModel, value))
                {
                    return;
                }

                _parentViewModel = value;

                RaisePropertyChanged(nameof(CmdEye));
                RaisePropertyChanged();
            }
        }

        private bool _isUnHidden = true;
        private bool? _isPositive;
        private SidebarItemGraphViewModel _graph;
        private SidebarViewModel _parentViewModel;

        public string Category
        {
            get => _category;
            set
            {
                if (string.Equals(_category, value))
                {
                    return;
                }

                _category = value;

                RaisePropertyChanged(nameof(CmdEye));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Sets IsUnHidden to true only when every sub-item is hidden, with null items counting as
        /// hidden, so a group with even one visible item is hidden by the click. Example: three
        /// items with one visible gives false, and all three are hidden. An empty group gives true,
        /// because All over nothing is true. The tracked event reflects the new state.
        /// ParentViewModel must be set, because it is dereferenced without a null check.
        /// </summary>
        public ICommand CmdEye => _cmdEye ?? (_cmdEye = new DelegateCommand(x =>
        {
            IsUnHidden = SubItems.ToList().All(y => y?.IsHidden ?? true);
            
            var trackAction = IsUnHidden
                ? "Error group - show"
                : "Error group - hide";
            
            TrackEditAction(trackAction);

            SubItems.ToList().ForEach(y => y.OpSetVisibility(IsUnHidden, false));
            ParentViewModel.ItemFilterChanged();
            ParentViewModel.AnalysisViewModel.ForceRedraw();
        }));

        /// <summary>
        /// The same absolute rectangle is passed on to every current sub-item.
        /// </summary>
        public void SetHelpLocation(Rect absolute)
        {
            _helpLocation = absolute;

            if (SubItems == null)
            {
                return;
            }

            foreach (var item in SubItems)
            {
                item.SetHelpLocation(absolute);
            }
        }

        /// <summary>
        /// Subscribing before adding means later IsEmpty changes on this item also update
        /// HasIssues; the add itself raises CollectionChanged, which refreshes both flags.
        /// </summary>
        public void AddSubItem(SidebarSubItemViewModel item)
        {
            item.PropertyChanged += OnSubItemPropertyChanged;
            _subItems.Add(item);
        }

        /// <summary>
        /// The event name comes from the state before the toggle, so an expanded group records
        /// "collapse".
        /// </summary>
        public void ToggleIsExpanded()
        {
            var trackAction = IsExpanded
                ? "Error group - collapse"
                : "Error group - expand";
            
            TrackEditAction(trackAction);
            IsExpanded = !IsExpanded;
        }

        private void UpdateHasSubItems()
        {
            HasSubItems = SubItems.Count > 0;
        }

        /// <summary>
        /// True when at least one sub-item is not empty; an empty list gives false.
        /// </summary>
        private void UpdateHasIssues()
        {
            HasIssues = SubItems.Any(x => !x.IsEmpty);
        }

        private void OnSubItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateHasSubItems();
            UpdateHasIssues();
        }

        /// <summary>
        /// Only IsEmpty affects this group's flags; other sub-item changes are ignored.
        /// </summary>
        private void OnSubItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SidebarSubItemViewModel.IsEmpty):
                    UpdateHasIssues();
                    break;
            }
        }

        private readonly ObservableCollection<SidebarSubItemViewModel> _subItems;
        private String _category;
        private ICommand _cmdEye;
        private Rect _helpLocation;
        private bool _isExpanded;
        private bool _hasSubItems = false;
        private bool _hasIssues = false;
        private bool _isHovered;

        /// <summary>
        /// Sends a high-level sidebar event. The report code is null when no parent view model is
        /// set, and the count is the number of sub-items at that moment.
        /// </summary>
        private void TrackEditAction(string metricEventName)
        {
            AppInsights.TrackEvent(
                ProductMetricsType.HighLevelEvents,
                metricEventName,
                ProductMetricsLocation.Sidebar,
                null,
                new Dictionary<string, string>(
                )
                {
                    ["report"] = ParentViewModel?.ReportCode,
                    ["group"] = Category,
                    ["count"] = SubItems.Count.ToString()
                },
                false);
        }
    }
}

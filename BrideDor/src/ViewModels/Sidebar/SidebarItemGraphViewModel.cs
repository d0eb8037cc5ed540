/*
 * Groups the slots of one sidebar item's graph under a name, keeping them in an observable
 * collection. It also holds a back-reference to the owning sidebar item, which the slots follow to
 * reach the sidebar view model.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace BrideDor.ViewModels.Sidebar
{
    public class SidebarItemGraphViewModel : ViewModelBase
    {
        private string _name = "";
        private SidebarItemViewModel _parent;
        private ObservableCollection<SidebarItemGraphSlotViewModel> _values = new ObservableCollection<SidebarItemGraphSlotViewModel>();

        public SidebarItemGraphViewModel(SidebarItemViewModel parent = null)
        {
            Parent = parent;
        }

        public SidebarItemViewModel Parent
        {
            get => _parent;

            set
            {
                if (Equals(_parent, value))
                {
                    return;
                }

                _parent = value;

                RaisePropertyChanged();
            }
        }

        public string Name
        {
            get => _name;

            set
            {
                if (string.Equals(_name, value))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Replacing the collection raises a change only when the new instance differs; adding or
        /// removing slots relies on the collection's own notifications.
        /// </summary>
        public ObservableCollection<SidebarItemGraphSlotViewModel> Values
        {
            get => _values;

            set
            {
                if (Equals(Values, value))
                {
                    return;
                }

                _values = value;
                RaisePropertyChanged();
            }
        }
    }
}

/*
 * Describes one settings tab whose availability depends on the parent view model's licence state
 * and on its own tab type. The default type is Analysis.
 */
using System;
using GalaSoft.MvvmLight;

namespace BrideDor.ViewModels.SettingsPriteno
{
	public class SettingsPritenoTabVM : ViewModelBase
	{
		private SettingsPritenoViewModel _parentVM;
		private ESettingsTabTypes _tabType = ESettingsTabTypes.Analysis;

		private string _header;

		public SettingsPritenoTabVM(SettingsPritenoViewModel parent)
		{
			ParentVM = parent;
		}

		public SettingsPritenoViewModel ParentVM
		{
			get { return _parentVM; }
			set
			{
				if (Equals(_parentVM, value))
				{
					return;
				}

				_parentVM = value;

				// IsEnabled is computed from ParentVM and TabType, so both setters announce it as
				// well.
				RaisePropertyChanged("IsEnabled");
				RaisePropertyChanged("ParentVM");
			}
		}

		public ESettingsTabTypes TabType
		{
			get { return _tabType; }
			set
			{
				if (_tabType == value)
				{
					return;
				}

				_tabType = value;

				RaisePropertyChanged("IsEnabled");
				RaisePropertyChanged("TabType");
			}
		}


		public string Header
		{
			get { return _header; }
			set
			{
				if (string.Equals(_header, value, StringComparison.Ordinal))
				{
					return;
				}

				_header = value;


				RaisePropertyChanged("Header");
			}
		}

		public bool IsEnabled
		{
			// A License tab stays enabled even when no licence is valid. With no parent, every
			// other tab is disabled.
			get { return (ParentVM?.IsValidLicence ?? false) || TabType == ESettingsTabTypes.License; }

		}
	}
}

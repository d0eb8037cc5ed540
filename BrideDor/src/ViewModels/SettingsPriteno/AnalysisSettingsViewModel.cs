/*
 * Exposes analysis options to the view with change notification. ShowStructure and ClearMarkings
 * read and write through to the shared PritenoSettings object passed in. The other options live
 * only in this view model's fields and start at their defaults: JumpNextInCategory true, the rest
 * false, 0 or null.
 */
using GalaSoft.MvvmLight;

namespace BrideDor.ViewModels.SettingsPriteno
{
	public class AnalysisSettingsViewModel : ViewModelBase
	{
		/// <summary>
		/// Only ShowStructure and ClearMarkings use this object. The constructor accepts null, but
		/// those two properties then throw on access.
		/// </summary>
		private readonly PritenoSettings _settings;
        private bool _cliches;
        private bool _vague;
        private int _maxCharacters;
        /// <summary>
        /// Backs JumpNextInCategory, the one field-backed option that starts enabled.
        /// </summary>
        private bool _justNext = true;
        private string _comboReports;
        private bool _diction;
        private bool _redundancies;
        private bool _saveRemote;

        public AnalysisSettingsViewModel(PritenoSettings settings)
		{
            _settings = settings;
        }

        public bool JumpNextInCategory
        {
            get { return _justNext; }
            set
            {
                if (_justNext == value)
                {
                    return;
                }

                _justNext = value;

                RaisePropertyChanged("JumpNextInCategory");
            }
        }

        public bool ShowStructure
        {
            get { return _settings.ShowStructure; }
            set
            {
                // Compares against the settings object's current value rather than a local copy. A
                // change made to the shared settings elsewhere is therefore seen here, and setting
                // an equal value raises no notification.
                if (ShowStructure == value)
                {
                    return;
                }

                _settings.ShowStructure = value;

                RaisePropertyChanged("ShowStructure");
            }
		}

        public bool ClearMarkings
        {
            get { return _settings.ClearMarkings; }
            set
            {
                if (ClearMarkings == value)
                {
                    return;
                }

                // The value is written straight into the shared settings object, and this view
                // model keeps no copy of it.
                _settings.ClearMarkings = value;

                RaisePropertyChanged("ClearMarkings");
            }
        }

        public bool ShowCliches
        {
            get { return _cliches; }
            set
            {
                if (_cliches == value)
                {
                    return;
                }

                _cliches = value;

                RaisePropertyChanged("ShowCliches");
            }
        }

        public bool ShowVague
        {
            get { return _vague; }
            set
            {
                if (_vague == value)
                {
                    return;
                }

                _vague = value;

                RaisePropertyChanged("ShowVague");
            }
        }

        public int MaxCharacters
        {
            get { return _maxCharacters; }
            set
            {
                if (_maxCharacters == value)
                {
                    return;
                }

                // Any integer is stored as is, since no range is enforced here.
                _maxCharacters = value;

                RaisePropertyChanged("MaxCharacters");
            }
        }

        public string ComboReports
        {
            get
            {
                return _comboReports;
            }

            set
            {
                // string.Equals with no comparison argument is ordinal and treats two nulls as
                // equal, so setting null over null raises nothing.
                if (string.Equals(_comboReports, value))
                {
                    return;
                }

                _comboReports = value;

                RaisePropertyChanged("ComboReports");
            }
        }

        public bool ShowDiction
        {
            get { return _diction; }
            set
            {
                if (_diction == value)
                {
                    return;
                }

                _diction = value;

                RaisePropertyChanged("ShowDiction");
            }
        }
        
        public bool ShowRedundancies
        {
            get { return _redundancies; }
            set
            {
                if (_redundancies == value)
                {
                    return;
                }

                _redundancies = value;

                RaisePropertyChanged("ShowRedundancies");
            }
        }

        /// <summary>
        /// Like the other field-backed options, this flag is not copied into the shared settings
        /// object by this class.
        /// </summary>
        public bool CanSaveRemote
        {
            get { return _saveRemote; }
            set
            {
                if (_saveRemote == value)
                {
                    return;
                }

                _saveRemote = value;

                RaisePropertyChanged("CanSaveRemote");
            }
        }
    }
}

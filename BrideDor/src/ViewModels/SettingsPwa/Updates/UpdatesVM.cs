/*
 * Edits the update preferences held in the user settings. The constructor loads the settings once
 * through SettingsProvider, builds the list of offered modes with the saved mode preselected, and
 * copies the always-install flag. Edits change only this view model's properties. Save writes both
 * values back into the same settings object and persists it. A view binds PossibleUpdateSettings
 * for the choices and SelectedUpdateSetting for the chosen mode.
 */
using GalaSoft.MvvmLight;
using MelmeFen.Utils;
using PRITENOUtils;
using PRITENOUtils.Settings;
using BrideDor.Resources;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace BrideDor.ViewModels.SettingsPwa.Updates
{
    public class UpdatesVM : ViewModelBase
    {
        private ObservableCollection<UpdatesOptionViewModel> _possibleUpdateSettings;
        /// <summary>
        /// Stays None when the saved mode is not one of the offered options.
        /// </summary>
        private UpdateModes _selectedUpdateSetting = UpdateModes.None;
        private bool _alwaysInstallUpdates;
        private readonly UserSettings _userSettings;

        public UpdatesVM()
        {
            // Must run before InitPossibleUpdateSettings, which reads the saved UpdateMode to
            // preselect an option.
            _userSettings = PRITENOUtils.Settings.SettingsProvider.LoadSettings();

            InitPossibleUpdateSettings();

            AlwaysInstallUpdates = _userSettings.AlwaysInstallUpdate;
        }

        private void InitPossibleUpdateSettings()
        {
            PossibleUpdateSettings = new ObservableCollection<UpdatesOptionViewModel>();
            var allValues = MelmeFen.Utils.EnumUtils.GetValues<UpdateModes>();

            // Any value sharing a bit with this mask is left out of the choices, including a
            // combined value that contains one of these flags.
            UpdateModes disabledModes = UpdateModes.Skip | UpdateModes.DontInstall | UpdateModes.Precheck | UpdateModes.None;

            var updateModes = allValues.Where(x => (x & disabledModes) == 0);
            foreach (var updateSetting in updateModes)
            {
                // The option whose value equals the saved mode is marked IsSelected and also
                // becomes SelectedUpdateSetting, so the list and the selected value agree on load.
                var vm = new UpdatesOptionViewModel { Value = updateSetting, Label = GetUpdateModeDescription(updateSetting), IsSelected = updateSetting == _userSettings.UpdateMode };
                if (updateSetting == _userSettings.UpdateMode)
                {
                    SelectedUpdateSetting = vm.Value;
                }
                PossibleUpdateSettings.Add(vm);
            }
        }

        /// <summary>
        /// Maps a mode to its display label: fixed English text for some modes, resource strings
        /// for others, and an empty string for any value not listed.
        /// </summary>
        private string GetUpdateModeDescription(UpdateModes value)
        {
            switch (value)
            {
                case UpdateModes.Auto:
                {
                    return "Automatically install";
                }
                case UpdateModes.Prompt:
                {
                    return "Prompt user";
                }
                case UpdateModes.Disabled:
                {
                    return "Disabled";
                }
                case UpdateModes.Precheck:
                {
                    return AppStrings.CheckForUpdates;
                }
                case UpdateModes.Skip:
                {
                    return AppStrings.NotThisVersion;
                }
                case UpdateModes.DontInstall:
                {
                    return AppStrings.DoNotInstallaAnyUpdate;
                }
                default:
                {
                    return string.Empty;
                }
            }
        }

        public ObservableCollection<UpdatesOptionViewModel> PossibleUpdateSettings
        {
            get { return _possibleUpdateSettings; }
            set
            {
                if (Equals(_possibleUpdateSettings, value))
                {
                    return;
                }

                _possibleUpdateSettings = value;
                RaisePropertyChanged("PossibleUpdateSettings");
            }
        }

        public UpdateModes SelectedUpdateSetting
        {
            get { return _selectedUpdateSetting; }
            set
            {
                if (_selectedUpdateSetting == value)
                {
                    return;
                }

                _selectedUpdateSetting = value;
                RaisePropertyChanged("SelectedUpdateSetting");
            }
        }

        public bool AlwaysInstallUpdates
        {
            get { return _alwaysInstallUpdates; }
            set
            {
                if (_alwaysInstallUpdates == value)
                {
                    return;
                }
                _alwaysInstallUpdates = value;
                RaisePropertyChanged("AlwaysInstallUpdates");
            }
        }

        /// <summary>
        /// Copies both edited values into the settings loaded at construction and persists them; no
        /// edit is saved before this call.
        /// </summary>
        public void Save() {
            _userSettings.AlwaysInstallUpdate = AlwaysInstallUpdates;
            _userSettings.UpdateMode = SelectedUpdateSetting;
            PRITENOUtils.Settings.SettingsProvider.SaveSettings(_userSettings);
        }
    }
}

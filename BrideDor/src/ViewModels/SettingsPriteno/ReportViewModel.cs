/*
 * Describes one report entry for the view: a display name, an internal report name and an Enabled
 * flag. Real changes to that flag are also reported to an optional callback, so an owner can react
 * to toggling without subscribing to PropertyChanged.
 */
using System;
using GalaSoft.MvvmLight;

namespace BrideDor.ViewModels.SettingsPriteno
{
	public class ReportViewModel : ViewModelBase
    {
        private bool _enabled;

        private string _displayName;

        private string _reportName;

        private Action _enabledChanged;

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (string.Equals(_displayName, value, StringComparison.Ordinal)) return;
                _displayName = value;
                RaisePropertyChanged(@"DisplayName");
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    RaisePropertyChanged(@"Enabled");

                    // Runs after PropertyChanged, so bound views already show the new state. It is
                    // skipped when no callback is set and never runs when the value did not
                    // change.
                    EnabledChanged?.Invoke();
                }
            }
        }

        public string ReportName
        {
            get { return _reportName; }
            set
            {
                if (string.Equals(_reportName, value, StringComparison.Ordinal)) return;
                _reportName = value;
                RaisePropertyChanged(@"ReportName");
            }
        }

        public Action EnabledChanged
        {
            get { return _enabledChanged; }
            set
            {
                if (Equals(_enabledChanged, value)) return;
                _enabledChanged = value;
                RaisePropertyChanged(@"EnabledChanged");
            }
        }
    }
}

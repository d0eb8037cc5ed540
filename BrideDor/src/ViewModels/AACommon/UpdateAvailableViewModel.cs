/*
 * Backs the update-available prompt. It holds the old and new version strings and offers three
 * lazily created commands, each of which records the user's choice in Answer. The later command
 * clears VersionToSkip in the saved user settings, and the skip command sets it to NewVersion. A
 * caller can watch Answer change to learn which option was picked.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using PRITENOUtils.Settings;
using MelmeFen.ViewModels;

namespace BrideDor.ViewModels.AACommon
{
    public class UpdateAvailableViewModel : ViewModelBase
    {
        private string _newVersion;
        public string NewVersion
        {
            get { return _newVersion; }
            set
            {
                if (string.Equals(_newVersion, value, StringComparison.Ordinal))
                    return;
                _newVersion = value;
                // CmdSkipVersion is announced as well because its command saves NewVersion; the
                // cached command reads the property when it runs, so the notification hands back
                // the same instance.
                RaisePropertyChanged("CmdSkipVersion");
                RaisePropertyChanged("NewVersion");
            }
        }

        private string _oldVersion;
        public string OldVersion
        {
            get { return _oldVersion; }
            set
            {
                if (string.Equals(_oldVersion, value, StringComparison.Ordinal))
                    return;
                _oldVersion = value;
                RaisePropertyChanged("OldVersion");
            }
        }

        private UpdateAvailableOptions _answer;
        public UpdateAvailableOptions Answer
        {
            get { return _answer; }
            set
            {
                // Repeating the same choice raises no change, so a listener on Answer hears only
                // the first click of a given option.
                if (_answer == value)
                    return;
                _answer = value;
                RaisePropertyChanged("Answer");
            }
        }

        private ICommand _cmdInstallNow;
        public ICommand CmdInstallNow
        {
            get
            {
                // The command is created on first read and cached; a command assigned through the
                // setter replaces it and is then returned as is.
                return _cmdInstallNow ?? (_cmdInstallNow = new DelegateCommand(p =>
                    {
                        Answer = UpdateAvailableOptions.InstallNow;
                    }));
            }
            set
            {
                if (Equals(_cmdInstallNow, value))
                    return;
                _cmdInstallNow = value;
                RaisePropertyChanged("CmdInstallNow");
            }
        }

        private ICommand _cmdInstallLater;
        public ICommand CmdLater
        {
            get
            {
                return _cmdInstallLater ?? (_cmdInstallLater = new DelegateCommand(p =>
                {
                    // Loads, edits and saves the whole settings object before Answer changes, so
                    // any listener on Answer sees the settings already saved.
                    UserSettings settings = SettingsProvider.LoadSettings();
                    settings.VersionToSkip = string.Empty;
                    SettingsProvider.SaveSettings(settings);

                    Answer = UpdateAvailableOptions.InstallLater;
                }));
            }
            set
            {
                if (Equals(_cmdInstallLater, value))
                    return;
                _cmdInstallLater = value;
                RaisePropertyChanged("CmdLater");
            }
        }

        private ICommand _cmdSkipVersion;
        public ICommand CmdSkipVersion
        {
            get
            {
                return _cmdSkipVersion ?? (_cmdSkipVersion = 
                    new DelegateCommand(p =>
                    {
                        UserSettings settings = SettingsProvider.LoadSettings();
                        // Stores whatever NewVersion holds when the command runs, which is null if
                        // it was never set.
                        settings.VersionToSkip = NewVersion;
                        SettingsProvider.SaveSettings(settings);

                        Answer = UpdateAvailableOptions.SkipThisUpdate;
                    }));
            }
            set
            {
                if (Equals(_cmdSkipVersion, value))
                    return;
                _cmdSkipVersion = value;
                RaisePropertyChanged("CmdSkipVersion");
            }
        }
    }
}

/*
 * Drives the software update dialog built from a Squirrel update notice, after loading user
 * settings and filling the changelog, size and title texts. The never-update and skip commands
 * save the choice, and these and remind-me-later close the window given as command parameter.
 * Install closes it, shows a progress dialog and, when confirmed, downloads and applies the
 * release. It then points the Word and Outlook add-in registry entries at the new version folder.
 * The UpdateManager is held statically so DisposeManager can release it.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using GalaSoft.MvvmLight;
using log4net;
using Microsoft.Win32;
using BrideDor.License;
using BrideDor.Resources;
using BrideDor.Views.Controls;
using MelmeFen.ViewModels;
using PRITENOUtils.Settings;
using Squirrel;

namespace BrideDor.ViewModels.SoftwareUpdate
{
	public class SoftwareUpdateModel : ViewModelBase
    {
		private static readonly ILog _log = LogManager.GetLogger("SoftwareUpdateModel");

        private UserSettings _userSettings;
        private UpdateInfo _versionInfos;

        private string _updateText;

        private string _changelogText;

        private string _downloadSizeAsPrettyString;

        private string _currentAction;

        private int _currentProgress;

        /// <summary>
        /// Static so DisposeManager can reach it. It is set only inside InstallUpdateInternal and
        /// reset to null after use or failure.
        /// </summary>
        private static UpdateManager _mgr;

        public DelegateCommand NeverUpdate { get; }

        public DelegateCommand RemindMeLater { get; }

        public DelegateCommand SkipThisVersion { get; }

        public string UpdateText
        {
            get { return _updateText; }

            set
            {
                if (string.Equals(_updateText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _updateText = value;

                RaisePropertyChanged("UpdateText");
            }
        }

        public string ChangelogText
        {
            get { return _changelogText; }

            set
            {
                if (string.Equals(_changelogText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _changelogText = value;

                RaisePropertyChanged("ChangelogText");
            }
        }

        public string DownloadSizeAsPrettyString
        {
            get { return _downloadSizeAsPrettyString; }

            set
            {
                if (string.Equals(_downloadSizeAsPrettyString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _downloadSizeAsPrettyString = value;

                RaisePropertyChanged("DownloadSizeAsPrettyString");
            }
        }

        public DelegateCommand InstallUpdate { get; }

        public string CurrentAction
        {
            get { return _currentAction; }

            set
            {
                if (string.Equals(_currentAction, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentAction = value;

                RaisePropertyChanged("CurrentAction");
            }
        }

        public int CurrentProgress
        {
            get { return _currentProgress; }

            set
            {
                if (_currentProgress == value)
                {
                    return;
                }

                _currentProgress = value;

                RaisePropertyChanged("CurrentProgress");
            }
        }


        public SoftwareUpdateModel(UpdateAvailableEventArgs updateInfo)
        {
            _userSettings = SettingsProvider.LoadSettings();

            NeverUpdate = new DelegateCommand(NeverUpdateHandler);
            RemindMeLater = new DelegateCommand(RemindMeLaterHandler);
            SkipThisVersion = new DelegateCommand(SkipThisVersionHandler);
            InstallUpdate = new DelegateCommand(InstallUpdateHandler);

            // Must be assigned before the size line, which reads FutureReleaseEntry without null
            // checks.
            _versionInfos = updateInfo.UpdateInfo;

            // The release notes source may be a local file path or a URL; see GetReleaseNotes.
            ChangelogText = GetReleaseNotes(_userSettings.OverideReleaseNotesUrl);

            DownloadSizeAsPrettyString = BytesToString(_versionInfos.FutureReleaseEntry.Filesize);

            // Missing version information shows as "-" instead of failing. The two strings fill
            // the placeholders of the localized title format.
            var currentVersion = _versionInfos?.CurrentlyInstalledVersion?.Version?.ToString() ?? "-";
            var availableVersion = _versionInfos?.FutureReleaseEntry?.Version?.ToString() ?? "-";
            UpdateText = string.Format(AppStrings.UpdateWindowTitle, currentVersion, availableVersion);
        }

        private string GetReleaseNotes(string releaseNotesURL)
        {
            // An empty string is the result when neither the file nor the download works.
            string notes = string.Empty;

            try
            {
                // File.Exists returns false for null or malformed paths, so a URL falls through to
                // the download attempt. If reading an existing file throws, the download is tried
                // as well.
                if (File.Exists(releaseNotesURL))
                {
                    notes = File.ReadAllText(releaseNotesURL);
                    return notes;
                }
            }
            catch (Exception) { }

            try
            {
                using (WebClient wc = new WebClient())
                {
                    // Any download failure, including a null or non-URL argument, is swallowed and
                    // leaves notes empty.
                    notes = wc.DownloadString(releaseNotesURL);
                }
            }
            catch (Exception) { }

            return notes;
        }

        /// <summary>
        /// Install update and restart Addin
        /// </summary>
        /// <param name="obj"></param>
        private void InstallUpdateHandler(object obj)
        {
            //User clicks Install Now
            ((Window)obj).Close();

            // The prompt closes first, and its cast needs the parameter to be a Window. The action
            // text is set before the progress window is created so it opens showing the install
            // notice.
            CurrentAction = AppStrings.UpdateInstallNotice;
            var progressWindow = new UpdateProgress(this);

            // ShowDialog returns a nullable bool, and comparing with true treats a cancelled or
            // null result as no. The install therefore runs only on an explicit confirmation.
            if (true == progressWindow.ShowDialog())
            {
                InstallUpdateInternal();
            }
        }

        /// <summary>
        /// Progress status
        /// </summary>
        /// <param name="progress"></param>
        void Progress(int progress)
        {
        }

        /// <summary>
        /// User chooses Never automatically update
        /// </summary>
        /// <param name="obj"></param>
        private void NeverUpdateHandler(object obj)
        {
            _userSettings.UpdateMode = UpdateModes.NoAutoUpdate;
            SettingsProvider.SaveSettings(_userSettings);
            if (obj is Window)
                ((Window)obj).Close();
            MessageBox.Show(AppStrings.UpdateDeactivationNotice, "TelroRia Word Addin");
        }

        /// <summary>
        /// User chooses remind me later
        /// </summary>
        /// <param name="obj"></param>
        private void RemindMeLaterHandler(object obj)
        {
            if (obj is Window)
                ((Window)obj).Close();
        }

        /// <summary>
        /// User chooses to skip this version
        /// </summary>
        /// <param name="obj"></param>
        private void SkipThisVersionHandler(object obj)
        {
            // Stores the offered version's string form together with the SkipThisVersion mode and
            // saves both at once.
            _userSettings.VersionToSkip = _versionInfos.FutureReleaseEntry.Version.ToString();
            _userSettings.UpdateMode = UpdateModes.SkipThisVersion;
            SettingsProvider.SaveSettings(_userSettings);
            if (obj is Window)
                ((Window)obj).Close();
        }

        private string BytesToString(long byteCount)
        {
            // Picks the largest 1024-based unit not above the size, using floor of log base 1024.
            // For example, 1536 bytes gives place 1 and 1536/1024 = 1.5, shown as "1.5KB".
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            if (byteCount == 0)
                return "0" + suf[0];
            long bytes = Math.Abs(byteCount);
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            // Math.Sign restores the sign removed by Math.Abs. A long stays below 2^63, so place
            // never passes 6 and the suffix index stays in range.
            return (Math.Sign(byteCount) * num).ToString() + suf[place];
        }

        private void WriteAddInEntriesToRegistry(string regPath, string addinManifest, string addinInstallPath)
        {
            // Opens an existing key for writing under HKEY_CURRENT_USER. OpenSubKey does not
            // create it, so a missing key is only logged.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(regPath, true);
            if (key != null)
            {
                key.SetValue("Manifest", addinManifest, Microsoft.Win32.RegistryValueKind.String);
                key.SetValue("InstallPath", addinInstallPath);
                key.Close();
            }
            else
            {
                _log.Error("Unable to open registry key for update - " + regPath);
            }
        }

        public async void InstallUpdateInternal()
        {
            //Write addin manifest and installpath to registry.        
            string sKeyWord = @"Software\Microsoft\Office\Word\Addins\TelroRia";
            string sKeyOutlook = @"Software\Microsoft\Office\Outlook\Addins\TelroRia";
            string sKeyWord64 = @"Software\Wow6432Node\Microsoft\Office\Word\Addins\TelroRia";
            string sKeyOutlook64 = @"Software\Wow6432Node\Microsoft\Office\Outlook\Addins\TelroRia";

            string appDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelroRia");
            // Squirrel places each applied release in an app-<version> folder under its root, and
            // this name is used later to point the registry at it.
            string verDirName = "app-" + _versionInfos.FutureReleaseEntry.Version.ToString().Trim();
            _mgr = new UpdateManager(_userSettings.OverrideUpdateUrl, "TelroRia", appDirectory);

            try
            {
                CurrentAction = AppStrings.Downloading;
                // Downloads the pending releases, then applies them. The shown action text
                // switches between the two phases.
                await _mgr.DownloadReleases(_versionInfos.ReleasesToApply, Progress);

                CurrentAction = AppStrings.Installing;
                await _mgr.ApplyReleases(_versionInfos, Progress);
            }
            catch (Exception ex)
            {
                // On failure, the manager is disposed and cleared and the method returns before
                // touching the registry. The existing add-in entries stay as they were.
                _log.Error("Unable to download or apply update", ex);
                _mgr?.Dispose();
                _mgr = null;
                return;
            }

            // Uses the manager's root directory, so the manager must still exist here. It is
            // disposed only after these paths are built.
            string verDir = Path.Combine(_mgr.RootAppDirectory, verDirName);
            string publishedAddinKeyW = Path.Combine(verDir, "MiviDor.vsto");
            string publishedAddinKeyO = Path.Combine(verDir, "SyneDex.vsto");

            publishedAddinKeyW = "file:///" + publishedAddinKeyW + "|vstolocal";
            publishedAddinKeyO = "file:///" + publishedAddinKeyO + "|vstolocal";

            _mgr.Dispose();
            _mgr = null;

            try
            {
                Registry.CurrentUser.OpenSubKey(sKeyWord, true)?.Close();
                WriteAddInEntriesToRegistry(sKeyWord, publishedAddinKeyW, verDir);
                WriteAddInEntriesToRegistry(sKeyOutlook, publishedAddinKeyO, verDir);

                // A 64-bit process also writes the Wow6432Node copies of both keys, while a 32-bit
                // process writes only the keys above.
                if (Environment.Is64BitProcess)
                {
                    WriteAddInEntriesToRegistry(sKeyWord64, publishedAddinKeyW, verDir);
                    WriteAddInEntriesToRegistry(sKeyOutlook64, publishedAddinKeyO, verDir);
                }
            }
            catch (Exception ex)
            {
                // A registry failure is logged and stops before the done notice, so no completion
                // dialog appears.
                _log.Error("Unable to write add-in entries to registry", ex);
                return;
            }

            CurrentAction = AppStrings.UpdateDone;

            var progressWindow = new UpdateProgress(this);
            progressWindow.ShowDialog();
        }

        public static void DisposeManager()
        {
            _mgr?.Dispose();
        }
    }
}

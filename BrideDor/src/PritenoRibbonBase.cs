/*
 * Gives add-in ribbons a marker on the tab label and an update check. CheckForUpdate stops early
 * when updates are disabled; otherwise it registers UpdateAvailable as the callback and starts the
 * check. The callback runs on Word's main thread. It installs at once in automatic mode, and in
 * manual mode only after the dialog answer is install now.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Office.Tools.Ribbon;
using BrideDor.License;
using BrideDor.ViewModels.AACommon;
using BrideDor.ViewModels.SoftwareUpdate;
using BrideDor.Views.Dialogs.UpdateAvailable;
using MelmeFen;
using MelmeFen.Utils;
using PRITENOUtils.Settings;

namespace BrideDor
{
    public abstract class PritenoRibbonBase : RibbonBase
    {
        protected PritenoRibbonBase(RibbonFactory factory) : base(factory) { }

        protected void SetDevTabName(RibbonTab ribbonTab)
        {
            // CodeBase is a URI with forward slashes, so this matches any path with a bin folder;
            // every call appends another " - Dev".
            if (Assembly.GetExecutingAssembly().CodeBase.Contains("/bin/"))
            {
                ribbonTab.Label += " - Dev";
            }
        }

        protected void UpdateAvailable(object sender, UpdateAvailableEventArgs e)
        {
            TaskRunner.Instance.RunInWordMainThreadAsync(() =>
            {
                var vm = new SoftwareUpdateModel(e);
                // Settings are read again here, so the mode in force when the callback runs
                // decides the outcome; any mode other than Automatic or Manual does nothing.
                var settings = SettingsProvider.LoadSettings();

                if (settings.UpdateMode == UpdateModes.Automatic)
                {
                    vm.InstallUpdateInternal();
                }
                else if (settings.UpdateMode == UpdateModes.Manual)
                {
                    // Any null step in either chain shows "-" instead of throwing.
                    string verNew = e?.UpdateInfo?.FutureReleaseEntry?.Version?.Version?.ToString() ?? "-";
                    string verCurrent = e?.UpdateInfo?.CurrentlyInstalledVersion?.Version?.Version?.ToString() ?? "-";
                    var result = UpdateAvailablePromptUser(verNew, verCurrent);

                    // Comparing the nullable result with true means both false and null skip the
                    // install.
                    if (true == result)
                    {
                        vm.InstallUpdateInternal();
                    }
                }
            }, false);
        }

        bool? UpdateAvailablePromptUser(string verNew, string verCurrent)
        {
            var vm = new UpdateAvailableViewModel();
            vm.NewVersion  = verNew;
            vm.OldVersion = verCurrent;

            var dlg = new WinUpdateAvailable { DataContext = vm };
            dlg.ShowDialog();

            if (vm.Answer == UpdateAvailableOptions.SkipThisUpdate ||
                vm.Answer == UpdateAvailableOptions.InstallLater)
            {
                return false;
            }
            if (vm.Answer == UpdateAvailableOptions.InstallNow)
            {
                return true;
            }
            // Reached when the dialog closes without one of the three answers.
            return null;
        }

        protected async Task CheckForUpdate()
        {
            var settings = SettingsProvider.LoadSettings();
            if (settings.UpdateMode == UpdateModes.Disabled)
            {
                return;
            }

            // The handler is set before the check starts, so its result reaches this ribbon.
            LicenseService.UpdateAvailable = UpdateAvailable;

            await LicenseService.CheckForUpdates(false);
        }
    }
}

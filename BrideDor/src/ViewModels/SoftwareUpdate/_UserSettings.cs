/*
 * Plain holder for update preferences, pairing a chosen update mode and skipped version with the
 * addresses for release notes and updates.
 */
namespace BrideDor.ViewModels.SoftwareUpdate
{
    public class _UserSettings
    {
        public UpdateMode UpdateMode { get; set; }
        public string VersionToSkip { get; set; }

        public bool AlwaysInstallUpdate { get; set; }

        public string ReleaseNotesURL;
        public string UpdateURL;

        public void SaveSettings()
        {

        }

        public static _UserSettings LoadSettings()
        {
            return null;
        }
    }
}

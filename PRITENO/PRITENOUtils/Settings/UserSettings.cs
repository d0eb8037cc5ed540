using System;

namespace PRITENOUtils.Settings
{
    /// <summary>Per-user settings of the add-in host (task pane width, updates, metrics), kept by SettingsProvider.</summary>
    public class UserSettings
    {
        public int TaskPaneWordWidth { get; set; }

        public UpdateModes UpdateMode { get; set; } = UpdateModes.Prompt;

        public string VersionToSkip { get; set; }

        public bool AlwaysInstallUpdate { get; set; }

        public DateTime? LastMetricsPostTime { get; set; }

        /// <summary>An update feed to use instead of the built-in one.</summary>
        public string OverrideUpdateUrl { get; set; }

        public string OverideReleaseNotesUrl { get; set; }
    }

    [Flags]
    public enum UpdateModes
    {
        None = 0,
        Auto = 1,
        Prompt = 2,
        Disabled = 4,
        Precheck = 8,
        Skip = 16,
        DontInstall = 32,
        SkipThisVersion = Skip,
        NoAutoUpdate = DontInstall,
    }

    public enum UpdateAvailableOptions
    {
        InstallNow,
        InstallLater,
        SkipThisUpdate,
    }
}

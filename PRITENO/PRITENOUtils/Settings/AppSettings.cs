using System.Configuration;

namespace PRITENOUtils.Settings
{
    /// <summary>Settings of the installed build, read from the host's application configuration.</summary>
    public class AppSettings
    {
        private static AppSettings _instance;

        public static AppSettings Instance => _instance ??= new AppSettings();

        private AppSettings()
        {
            IsGalteTra = bool.TryParse(ConfigurationManager.AppSettings["IsGalteTra"], out var isGalteTra) && isGalteTra;
        }

        /// <summary>True when this build carries the GalteTra brand.</summary>
        public bool IsGalteTra { get; }
    }
}

/*
 * Load and save share one lock, so within this process a save never interleaves with a read of the
 * same file.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace PRITENOUtils.Settings
{
    /// <summary>Loads and saves the UserSettings as JSON in the user's application-data folder.</summary>
    public static class SettingsProvider
    {
        private static readonly object _lock = new object();

        public static string SettingsFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelroRia");

        public static string SettingsPath => Path.Combine(SettingsFolder, "usersettings.json");

        public static UserSettings LoadSettings()
        {
            lock (_lock)
            {
                var path = SettingsPath;
                // A missing file, or JSON that deserializes to null such as the text "null", gives
                // fresh defaults; malformed JSON throws to the caller.
                if (!File.Exists(path))
                {
                    return new UserSettings();
                }

                return JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(path)) ?? new UserSettings();
            }
        }

        public static void SaveSettings(UserSettings settings)
        {
            lock (_lock)
            {
                // CreateDirectory does nothing if the folder already exists, so the first save on
                // a machine can create it.
                Directory.CreateDirectory(SettingsFolder);
                File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using PRITENOServiceShared;

namespace MelmeFen
{
    /// <summary>
    /// What the add-in runs as, set once at start (see the part's Configuration.Configure), and the paths that follow from it.
    /// </summary>
    public static class PritenoConfig
    {
        private static string _webView2UserDataFolder;

        public static PRITENOProduct Product { get; set; } = PRITENOProduct.WordPlugin;

        public static bool IsWord => Product == PRITENOProduct.Word || Product == PRITENOProduct.WordFree || Product == PRITENOProduct.WordPlugin;

        public static bool IsOutlook => Product == PRITENOProduct.Outlook || Product == PRITENOProduct.OutlookPlugin;

        public static bool IsOffice => IsWord || IsOutlook;

        /// <summary>True when the add-in runs inside a Windows program (Word or Outlook), not in a web editor.</summary>
        public static bool IsWindowsApp => IsOffice;

        /// <summary>The folder for the add-in's settings and stored data, created when first asked for.</summary>
        public static string AppDataFolderPath
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PRITENO");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string WebView2UserDataFolder
        {
            get => _webView2UserDataFolder ?? Path.Combine(AppDataFolderPath, "WebView2");
            set => _webView2UserDataFolder = value;
        }

        /// <summary>The reports a light (not heavy-grammar) realtime check asks for.</summary>
        public static List<string> RealtimeLightReports { get; } = new List<string> { "grammar", "style", "allconsistency" };
    }
}

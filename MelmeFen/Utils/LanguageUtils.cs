using System;

namespace MelmeFen.Utils
{
    /// <summary>
    /// Tells English variants apart in a document language: a culture name (en-GB, en_US) or a Word language id (2057, 1033).
    /// </summary>
    public static class LanguageUtils
    {
        public static bool IsLanguageEnUk(string language)
        {
            var name = Normalize(language);
            return name == "en-gb" || name == "en-uk" || name == "2057";
        }

        public static bool IsLanguageEnUs(string language)
        {
            var name = Normalize(language);
            return name == "en-us" || name == "1033";
        }

        private static string Normalize(string language)
        {
            return (language ?? "").Trim().Replace('_', '-').ToLowerInvariant();
        }
    }
}

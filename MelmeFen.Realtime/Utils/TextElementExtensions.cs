using System.Globalization;
using System.Text;

namespace MelmeFen.Utils
{
    /// <summary>
    /// String helpers that count in text elements (what the user sees as one character).
    /// </summary>
    public static class TextElementExtensions
    {
        public static bool IsNullOrEmpty(this StringInfo text)
        {
            return text == null || string.IsNullOrEmpty(text.String);
        }

        public static int GetLengthInTextElements(this string text)
        {
            // Null counts as empty and gives 0.
            return new StringInfo(text ?? "").LengthInTextElements;
        }

        public static int GetLengthInTextElements(this StringBuilder text)
        {
            return text.ToString().GetLengthInTextElements();
        }

        public static string SubstringByTextElements(this string text, int startingTextElement, int lengthInTextElements)
        {
            // Null is not replaced with an empty string here, and the StringInfo constructor
            // throws ArgumentNullException on null.
            return new StringInfo(text).SubstringByTextElements(startingTextElement, lengthInTextElements);
        }

        public static string DefaultIfNullOrEmpty(this string text, string defaultValue)
        {
            return string.IsNullOrEmpty(text) ? defaultValue : text;
        }
    }
}

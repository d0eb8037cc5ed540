using System.Collections.Generic;
using System.Linq;

namespace MelmeFen
{
    public static class CharEx
    {
        /// <summary>
        /// Characters Word's text holds that show as nothing: cell/row end marks and zero-width characters.
        /// </summary>
        private static readonly char[] InvisibleCharacters = { '\a', '\u200B', '\u200C', '\u200D', '\u2060', '\uFEFF' };

        private static readonly HashSet<char> _all = new HashSet<char>(
            Enumerable.Range(char.MinValue, char.MaxValue + 1).Select(i => (char)i).Where(char.IsWhiteSpace).Concat(InvisibleCharacters));

        /// <summary>
        /// Every white-space character, with Word's invisible marks.
        /// </summary>
        public static IEnumerable<char> AllWhiteSpaceCharacters => _all;

        public static bool IsWhiteSpaceEx(char c) => _all.Contains(c);
    }

    public static class StringEx
    {
        /// <summary>
        /// Like string.IsNullOrWhiteSpace, but also counts Word's cell marks and zero-width characters as white space.
        /// </summary>
        public static bool IsNullOrWhiteSpaceEx(string text)
        {
            return text == null || text.All(CharEx.IsWhiteSpaceEx);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelmeFen.Utils
{
    public static class ExtensionUtils
    {
        private static readonly Regex _newlines = new Regex(@"[\r\n]+", RegexOptions.Compiled);
        private static readonly Regex _words = new Regex(@"[\w'’-]+", RegexOptions.Compiled);

        /// <summary>
        /// Collapses every run of line breaks (\r, \n in any mix) into one <paramref name="newline"/>.
        /// </summary>
        public static string MergeNewlines(this string text, string newline)
        {
            return text == null ? null : _newlines.Replace(text, newline);
        }

        public static System.Windows.Rect ToRect(this System.Drawing.Rectangle rectangle)
        {
            return new System.Windows.Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        public static int GetWordCount(this string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : _words.Matches(text).Count;
        }

        /// <summary>
        /// Sample standard deviation of the values (NaN for fewer than two); <paramref name="mean"/> gets their mean.
        /// </summary>
        public static double StdDev(this IEnumerable<double> values, out double mean)
        {
            var list = values as IList<double> ?? values.ToList();
            if (list.Count == 0)
            {
                mean = 0;
                return double.NaN;
            }
            var average = list.Average();
            mean = average;
            return Math.Sqrt(list.Sum(v => (v - average) * (v - average)) / (list.Count - 1));
        }
    }
}

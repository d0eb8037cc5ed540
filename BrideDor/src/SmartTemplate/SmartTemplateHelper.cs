/*
 * Keeps selected text within per-feature length limits: it checks whether a selection is too long
 * and produces the error text to show, and it trims text for the Complete feature by keeping whole
 * trailing lines. It also builds the popup title for each supported feature.
 */
using System;
using System.Linq;
using System.Text;
using MelmeFen;
using MelmeFen.Office;
using MelmeFen.Utils;
using MelmeFen.SmartTemplate;
using PRITENOOfficeMonitor;

namespace BrideDor.SmartTemplate
{
    public static class SmartTemplateHelper
    {
        public const int MaxUserTextLengthForComplete = 4000;

        /// <summary>
        /// The last line is always kept, even when it alone exceeds the limit. Earlier lines are
        /// added back to front and stop at the first one that doesn't fit. Example: lines of 3000,
        /// 500 and 600 characters give 600, then 500+1+600=1101, then 3000+1+1101=4102, which is
        /// over 4000, so 1101 characters are returned.
        /// </summary>
        public static string ReduceUserText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("'text' cannot be null or whitespace.", nameof(text));
            }

            // normalize multiple newlines (eg. "\n\n\n\n") to a single "\n" to make later calculation more accurate
            text = text.MergeNewlines("\n");

            var lines = text.Split('\n');
            var concat = new StringBuilder(lines.Last());
            for (var i = lines.Length - 2; i >= 0; --i)
            {
                var line = lines[i];

                // +1 for the newline
                if (line.Length + 1 + concat.Length > MaxUserTextLengthForComplete)
                {
                    break;
                }

                concat.Insert(0, '\n');
                concat.Insert(0, line);
            }
            return concat.ToString();
        }

        public static bool IsTextTooLong(string text, SmartTemplateOptions options, out string errorTitle, out string errorContent)
        {
            var maxLength = GetTextLengthLimit(options);

            // A null text counts as length 0, so it is never too long.
            var textLength = text?.Length ?? 0;
            if (textLength > maxLength)
            {
                errorTitle = "Text too long for Sparks";
                errorContent =
                    $"Sorry, this function currently only works on selections of less than {maxLength} characters. You selected {textLength} characters. " +
                    $"Please select a smaller text and try again.";
                return true;
            }

            errorTitle = null;
            errorContent = null;
            return false;
        }

        private static int GetTextLengthLimit(SmartTemplateOptions options)
        {
            if(options.FeatureName == FeatureName.SparksComplete)
            {
                return MaxUserTextLengthForComplete;
            }

            // Limits: Complete uses 4000, the template named "SUMMARY" uses 10000, and every other
            // template uses 2500.
            return options.TemplateName == "SUMMARY" ? 10000 : 2500;
        }

        public static string GetPopupTitle(FeatureName featureName, string templateDisplayName)
        {
            // Only the Editor and Complete features have titles; any other feature throws.
            return featureName switch
            {
                FeatureName.SparksEditor => "Edit: " + templateDisplayName,
                FeatureName.SparksComplete => "Continue: " + templateDisplayName,
                _ => throw new ArgumentOutOfRangeException(nameof(featureName))
            };
        }
    }
}

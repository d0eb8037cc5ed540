/*
 * Decides whether text is too long for a critique by comparing its word count against a fixed
 * limit.
 */
using MelmeFen.Utils;

namespace BrideDor.StoryEdit
{
    /// <summary>
    /// Helper for Story Edit.
    /// </summary>
    public static class StoryEditHelper
    {
        public const int MaxCritiqueWordCount = 4000;

        /// <summary>
        /// The limit itself is allowed: 4000 words passes, and 4001 is too long.
        /// </summary>
        public static bool IsTooLongForCritique(string text)
        {
            return ExtensionUtils.GetWordCount(text) > MaxCritiqueWordCount;
        }
    }
}

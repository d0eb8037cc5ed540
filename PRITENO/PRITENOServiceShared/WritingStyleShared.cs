/*
 * Defines the writing styles and a GetDescription extension that finds each value's Description
 * attribute by reflection to get its display text.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace PRITENOServiceShared
{
    /// <summary>Writing styles; numbered like the API's StyleEnum so that one casts onto the other.</summary>
    public enum WritingStyleShared
    {
        /// <summary>
        /// Numbering starts at 1, so default(WritingStyleShared), which is 0, is not a named value.
        /// </summary>
        [Description("General")] General = 1,
        [Description("Academic")] Academic,
        [Description("Business")] Business,
        [Description("Technical")] Technical,
        [Description("Creative")] Creative,
        [Description("Casual")] Casual,
        [Description("Web")] Web,
        /// <summary>
        /// The display text differs from the name here: GetDescription(ScreenWriting) returns
        /// "Script".
        /// </summary>
        [Description("Script")] ScreenWriting,
        [Description("Short Stories")] SHORTSTORIES,
        [Description("Default")] Default,
        [Description("Standard")] Standard,
    }

    public static class WritingStyleSharedExtensions
    {
        public static string GetDescription(this WritingStyleShared value)
        {
            // A value with no name, say (WritingStyleShared)42, has ToString "42", so GetField
            // returns null and the method returns "42".
            var field = typeof(WritingStyleShared).GetField(value.ToString());
            return field?.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault()?.Description ?? value.ToString();
        }
    }
}

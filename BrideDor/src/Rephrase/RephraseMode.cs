/*
 * Describes the seven rewrite styles as fixed, shared instances, each pairing a lowercase model
 * key taken from a RephraseStyle value with the name, description and icon shown to the user.
 * Callers pick one of the static properties rather than building their own, and an instance never
 * changes after creation.
 */
using PRITENO.UI;
using MelmeFen.Rephrase;

namespace BrideDor.Rephrase
{
    public class RephraseMode
    {
        /// <summary>
        /// Stores the values unchanged with no checks, so null or empty strings pass straight
        /// through.
        /// </summary>
        public RephraseMode(string model, string displayName, string description, Symbol symbol)
        {
            Model = model;
            DisplayName = displayName;
            Symbol = symbol;
            Description = description;
        }

        public string Model { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public Symbol Symbol { get; }

        /// <summary>
        /// Returning the display name lets list controls without a template show, for example,
        /// "Formal" rather than the type name.
        /// </summary>
        public override string ToString() => DisplayName;

        /// <summary>
        /// Each static instance is created once and reused; since Equals is not overridden,
        /// comparing modes compares these shared references. The model key is the enum member's
        /// name lowercased, e.g. RephraseStyle.Shorten gives "shorten".
        /// </summary>
        public static RephraseMode Standard { get; } = new RephraseMode(
            RephraseStyle.Standard.ToString().ToLowerInvariant(), "Standard", "Explore different ways to phrase your writing.", Symbol.RephraseStandard);

        public static RephraseMode Fluency { get; } = new RephraseMode(
            RephraseStyle.Fluency.ToString().ToLowerInvariant(), "Fluency", "Explore ways to make your writing sound more like a native speaker.", Symbol.RephraseFluency);

        public static RephraseMode Formal { get; } = new RephraseMode(
            RephraseStyle.Formal.ToString().ToLowerInvariant(), "Formal", "Explore ways to make your writing sound more formal.", Symbol.RephraseFormal);

        public static RephraseMode Informal { get; } = new RephraseMode(
            RephraseStyle.Informal.ToString().ToLowerInvariant(), "Informal", "Explore ways to make your writing sound more casual.", Symbol.RephraseInformal);

        public static RephraseMode Sensory { get; } = new RephraseMode(
            RephraseStyle.Sensory.ToString().ToLowerInvariant(), "Sensory", "Explore ways to add more descriptive detail to your creative writing.", Symbol.RephraseSensory);

        public static RephraseMode Shorten { get; } = new RephraseMode(
            RephraseStyle.Shorten.ToString().ToLowerInvariant(), "Shorten", "Explore ways to make your writing more succinct.", Symbol.RephraseShorten);

        public static RephraseMode Expand { get; } = new RephraseMode(
            RephraseStyle.Expand.ToString().ToLowerInvariant(), "Expand", "Explore ways to make your writing longer.", Symbol.RephraseExpand);
    }
}

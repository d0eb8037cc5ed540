/*
 * Defines the keys through which XAML and code look up the application's brushes, instead of using
 * literal strings. Each property is set once, when the class is first used, by CreateResourceKey,
 * which pairs the Brushes type with the property's own name. Keys compare by that type and
 * ResourceId pair, so a dictionary entry declared with the same pair resolves to the matching
 * property.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace BrideDor.Resources
{
    public static class Brushes
    {
        /// <summary>
        /// CallerMemberName fills resourceId with the calling property's name, so PwaMainBrush gets
        /// ResourceId "PwaMainBrush". Renaming a property therefore changes its key, and any entry
        /// declared with the old ResourceId string no longer matches.
        /// </summary>
        private static ComponentResourceKey CreateResourceKey([CallerMemberName] string resourceId = null)
        {
            return new ComponentResourceKey(typeof(Brushes), resourceId);
        }

        /// <summary>
        /// Getter-only and initialised once, so every read returns the same key instance.
        /// </summary>
        public static ComponentResourceKey PwaMainBrush { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainBrushTint9 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainBrushTint6 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainBrushTint5 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainBrushTint4 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainBrushTint3 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainBrushTint2 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainBrushTint1 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainBrushTint05 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainBrushShade9 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaSecondBrush { get; } = CreateResourceKey();


        /// <summary>
        /// The gray tints skip 7, like the main tints, which skip 8 and 7; a new tint needs both a
        /// property here and a resource declared under the same name.
        /// </summary>
        public static ComponentResourceKey PwaGrayBrushTint9 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayBrushTint8 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayBrushTint6 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayBrushTint5 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayBrushTint4 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayBrushTint3 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayBrushTint2 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayBrushTint1 { get; } = CreateResourceKey();


        public static ComponentResourceKey PwaFontBrushDefault { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaFontBrushSecondary { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaFontBrushTertiary { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaFontBrushBlueGray { get; } = CreateResourceKey();


        public static ComponentResourceKey PwaBorderBrush { get; } = CreateResourceKey();
    }
}

/*
 * Provides a ComponentResourceKey for each named color, mirroring the brush keys in Brushes. The
 * keys are built in the static initializer when the class is first touched. Because each key
 * carries the Colors type, a color key never equals a brush key, even if the ResourceId strings
 * were the same. Here they differ anyway, as in PwaMainColor against PwaMainBrush.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace BrideDor.Resources
{
    public static class Colors
    {
        /// <summary>
        /// The compiler passes the property name as resourceId. An explicit argument would give a
        /// key that belongs to no property.
        /// </summary>
        private static ComponentResourceKey CreateResourceKey([CallerMemberName] string resourceId = null)
        {
            return new ComponentResourceKey(typeof(Colors), resourceId);
        }

        /// <summary>
        /// Equality uses type plus ResourceId, so another key built the same way elsewhere still
        /// equals this one.
        /// </summary>
        public static ComponentResourceKey PwaMainColor { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainColorTint9 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainColorTint6 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainColorTint5 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainColorTint4 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainColorTint3 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainColorTint2 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainColorTint1 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainColorTint05 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaMainColorShade9 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaSecondColor { get; } = CreateResourceKey();



        public static ComponentResourceKey PwaGrayColorTint9 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayColorTint8 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayColorTint6 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayColorTint5 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayColorTint4 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayColorTint3 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayColorTint2 { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaGrayColorTint1 { get; } = CreateResourceKey();



        public static ComponentResourceKey PwaFontColorDefault { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaFontColorSecondary { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaFontColorTertiary { get; } = CreateResourceKey();

        public static ComponentResourceKey PwaFontColorBlueGray { get; } = CreateResourceKey();


        /// <summary>
        /// Like every key above, its ResourceId is exactly the property name "PwaBorderColor".
        /// </summary>
        public static ComponentResourceKey PwaBorderColor { get; } = CreateResourceKey();
    }
}

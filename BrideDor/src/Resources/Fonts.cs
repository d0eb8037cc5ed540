/*
 * Supplies two font resource keys, each named after its property and scoped to the Fonts type,
 * built the same way as the brush and color keys.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace BrideDor.Resources
{
    public static class Fonts
    {
        private static ComponentResourceKey CreateResourceKey([CallerMemberName] string resourceId = null)
        {
            return new ComponentResourceKey(typeof(Fonts), resourceId);
        }

        public static ComponentResourceKey PwaMainFont { get; } = CreateResourceKey();

        public static ComponentResourceKey RobotoSlab { get; } = CreateResourceKey();
    }
}

/*
 * Specialises the generic boolean converter base with Visible and Collapsed as its two results.
 */
using System.Windows;

namespace BrideDor.Converters
{
    public sealed class OurBooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public OurBooleanToVisibilityConverter() :
            base(Visibility.Visible, Visibility.Collapsed)
        { }
    }
}

/*
 * Where an element is on the screen, e.g. to place a help popup beside it.
 */
using System.Windows;
using System.Windows.Media;

namespace BrideDor.Views.AAUtils
{
    public static class PlacementExtensions
    {
        /// <summary>
        /// The element's bounds in screen coordinates: device pixels, or device-independent units
        /// (those of a window's Left and Top) when inDeviceIndependentUnits is set.
        /// </summary>
        public static Rect GetAbsolutePlacement(this FrameworkElement element, bool inDeviceIndependentUnits)
        {
            var bounds = new Rect(element.PointToScreen(new Point(0, 0)), element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight)));
            if (inDeviceIndependentUnits && PresentationSource.FromVisual(element)?.CompositionTarget is CompositionTarget target)
                bounds.Transform(target.TransformFromDevice);
            return bounds;
        }
    }
}

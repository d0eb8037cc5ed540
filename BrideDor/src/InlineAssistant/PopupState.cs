/*
 * Records where the popup was placed so that UpdatePosition can keep its bottom edge fixed.
 */
using System.Windows.Controls.Primitives;

namespace BrideDor.InlineAssistant
{
    public class PopupState
    {
        public PlacementMode Placement { get; set; }
        public double Left { get; set; }
        public double Bottom { get; set; }
        public double Top { get; set; }
    }
}

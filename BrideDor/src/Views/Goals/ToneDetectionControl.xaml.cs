/*
 * Code-behind for the tone detection view, whose content is defined in XAML.
 */
using System.Windows.Controls;

namespace BrideDor.Views.Goals
{
    public partial class ToneDetectionControl : UserControl
    {
        public ToneDetectionControl()
        {
            InitializeComponent();
        }
    }
}

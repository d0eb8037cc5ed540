/*
 * Code-behind for a congratulations view whose content is defined in XAML.
 */
using System.Windows.Controls;

namespace BrideDor.Views.Goals
{
    public partial class Congratulations : UserControl
    {
        public Congratulations()
        {
            InitializeComponent();
        }
    }
}

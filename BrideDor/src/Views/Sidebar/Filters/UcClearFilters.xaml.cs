/*
 * Loads the control's markup and holds no logic of its own.
 */
using System.Windows.Controls;

namespace BrideDor.Views.Sidebar.Filters
{
    /// <summary>
    /// Interaction logic for UcClearFilters.xaml
    /// </summary>
    public partial class UcClearFilters : UserControl
    {
        public UcClearFilters()
        {
            InitializeComponent();
        }
    }
}

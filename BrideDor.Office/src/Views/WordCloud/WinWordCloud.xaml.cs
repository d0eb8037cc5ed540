using BrideDor.Enums;
using BrideDor.ViewModels.WordCloud;
using BrideDor.Views.Controls;
using System.Windows;

namespace BrideDor.Views.WordCloud
{
    /// <summary>
    /// Interaction logic for WinWordCloud.xaml
    /// </summary>
    public partial class WinWordCloud : PritenoWindow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public WinWordCloud()
        {
            InitializeComponent();
        }
    }
}

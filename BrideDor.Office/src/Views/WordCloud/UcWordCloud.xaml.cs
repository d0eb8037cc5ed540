/*
 * Code-behind for a WPF user control that does nothing beyond loading its XAML-defined content
 * through InitializeComponent in the constructor.
 */
using BrideDor.PritenoService.Models.EditorService;
using BrideDor.ViewModels.WordCloud;
using MelmeFen.PritenoService.Models.RectViewer;
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.WordCloud
{
    /// <summary>
    /// Interaction logic for UcWordCloud.xaml
    /// </summary>
    public partial class UcWordCloud : UserControl
    {
        public UcWordCloud()
        {
            InitializeComponent();
        }
    }
}

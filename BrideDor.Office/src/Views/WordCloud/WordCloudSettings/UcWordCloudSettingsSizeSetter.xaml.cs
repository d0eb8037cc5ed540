/*
 * Code-behind for a WPF user control that does nothing beyond loading its XAML-defined content
 * through InitializeComponent in the constructor.
 */
using BrideDor.ViewModels.WordCloud;
using MelmeFen.PritenoService.Models.RectViewer;
using System.Windows.Controls;

namespace BrideDor.Views.WordCloud.WordCloudSettings
{
    /// <summary>
    /// Interaction logic for UcWordCloudSettingsSizeSetter.xaml
    /// </summary>
    public partial class UcWordCloudSettingsSizeSetter : UserControl
    {
        public UcWordCloudSettingsSizeSetter()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the sidebar. Its constructor removes the settings button's context menu. It
 * forwards scroll requests to the issue list, and clicking the settings button opens the analysis
 * settings address supplied by a new PritenoService instance.
 */
using System.Windows.Controls;
using MelmeFen.ViewModels.Tags;
using BrideDor.PritenoService;
using BrideDor.Utils;
using BrideDor.ViewModels;

namespace BrideDor.Views.Real_time
{
    /// <summary>
    /// Interaction logic for RealtimeSidebar.xaml
    /// </summary>
    public partial class RealtimeSidebar
    {
        public RealtimeSidebar()
        {
            InitializeComponent();
            ((SettingsButton)).ContextMenu = null;
        }

        public void ScrollIntoView(DocTagViewModel tag)
        {
            RealtimeList.ScrollIntoView(tag);
        }

        private void SettingsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UrlHelper.OpenUrl(new PritenoService.PritenoService().AnalysisSettingsUrl);
        }
    }
}

using System.Linq;
using System.Windows;
using System.Windows.Forms.Integration;
using PRITENOOfficeMonitor;
using PRITENOUtils.Common.MainRibbonMnu;

namespace MiviDor
{
    internal partial class WordAnalysisManager
    {
        /// <summary>The WPF content of this window's task pane, once shown.</summary>
        internal FrameworkElement TaskPaneContent => _taskPane?.Pane?.Control?.Controls.OfType<ElementHost>().FirstOrDefault()?.Child as FrameworkElement;

        /// <summary>The sidebar's refresh and the reports archive's critique run through DoAction, like the ribbon's reports.</summary>
        internal void JoinSidebarRequests()
        {
            var vm = VM;
            if (vm == null)
            {
                return;
            }

            vm.RequestRefreshReport += (s, e) =>
                DoAction(EnumMainRibbonActions.RefreshReport, null, string.Join(",", vm.SidebarVM.Reports), ProductMetricsLocation.ReportEditor, true);
            vm.RunCritiqueRequested += (s, e) =>
                DoAction(EnumMainRibbonActions.CRITIQUE, null, "critique", ProductMetricsLocation.StoryEdit);
        }
    }
}

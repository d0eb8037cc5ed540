using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms.Integration;
using BrideDor.ViewModels.SummaryReport;
using PRITENOOfficeMonitor;
using PRITENOUtils.Common.MainRibbonMnu;

namespace MiviDor
{
    internal partial class WordAnalysisManager
    {
        /// <summary>The WPF content of this window's task pane, once shown.</summary>
        internal FrameworkElement TaskPaneContent => _taskPane?.Pane?.Control?.Controls.OfType<ElementHost>().FirstOrDefault()?.Child as FrameworkElement;

        /// <summary>Opens this window's stored reports; a docked one shows in the sidebar until the user goes back or undocks it.</summary>
        internal ReportHistoryItemLoader ReportLoader { get; private set; }

        /// <summary>The sidebar's refresh and the reports archive's critique run through DoAction, like the ribbon's reports; its stored reports open through <see cref="ReportLoader"/>.</summary>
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

            ReportLoader = new ReportHistoryItemLoader(new IntPtr(_docWin.Hwnd));
            ReportLoader.ReportDocked += (s, e) =>
            {
                vm.DockedReport = ReportLoader.Report;
                _taskPaneManager.ShowTaskPane(_taskPane.Pane, vm, true);
            };
            ReportLoader.BackRequested += (s, e) => vm.DockedReport = null;
            vm.OpenReportHistoryItemRequested += (s, item) => ReportLoader.LoadReport(item);
        }
    }
}

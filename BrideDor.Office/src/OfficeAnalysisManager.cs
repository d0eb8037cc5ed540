/*
 * Base for Office analysis managers: when a report refresh is requested, it records a menu
 * telemetry event and forwards a RefreshReport action to the subclass's DoAction.
 */
using BrideDor.ViewModels;
using PRITENOOfficeMonitor;
using PRITENOUtils.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideDor
{
    public abstract class OfficeAnalysisManager
    {
        public abstract AnalysisViewModel VM { get; }

        public abstract bool DoAction(PRITENOUtils.Common.MainRibbonMnu.EnumMainRibbonActions action, string tag, ProductMetricsLocation location);

        protected void OnRequestRefreshReport(object sender, EventArgs e)
        {
            // Joins the sidebar's reports with commas, e.g. reports A and B give "A,B", which
            // serves as both the telemetry property and the action tag.
            var tag = string.Join(",", VM.SidebarVM.Reports);

            ProductMetricsLocation location = ProductMetricsLocation.ReportEditor;
            AppInsights.TrackEvent(ProductMetricsType.Menu, "Refresh ReportSideBar", 
                location, 
                null, 
                new Dictionary<string, string>() { { "report", tag } } );
            DoAction(PRITENOUtils.Common.MainRibbonMnu.EnumMainRibbonActions.RefreshReport, tag, location);
        }
    }
}

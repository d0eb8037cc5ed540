/*
 * Holds the report shown by the ready-report popup, a fixed body text, and sends a telemetry event
 * from the popup's location tagged with the report name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using PRITENOOfficeMonitor;

namespace BrideDor.StoryEdit
{
    public class ReportReadyPopupViewModel : ViewModelBase
    {
        public ReportReadyPopupViewModel(ReportHistoryItemInfo report)
        {
            // A null report is rejected here, so Report and TrackUIAction can use it without
            // checks.
            Report = report ?? throw new ArgumentNullException(nameof(report));
        }

        public ReportHistoryItemInfo Report { get; }

        public string Body => $"The full report can be \r\nfound in Feedback History.";

        public void TrackUIAction(string eventName)
        {
            // Every event goes under the ReportReadyPopup location, with the report name as its
            // only custom property.
            AppInsights.TrackEvent(
                ProductMetricsType.None,
                eventName,
                ProductMetricsLocation.ReportReadyPopup,
                null,
                new Dictionary<string, string>
                {
                    ["reportName"] = Report.ReportName,
                });
        }
    }
}

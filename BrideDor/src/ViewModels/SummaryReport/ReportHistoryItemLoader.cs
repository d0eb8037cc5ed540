using System;
using System.Windows;
using BrideDor.StoryEdit;
using BrideDor.Views.PritenoReports.Summary;
using PRITENOOfficeMonitor;

namespace BrideDor.ViewModels.SummaryReport
{
    /// <summary>
    /// Loads saved report history items, managing the report's window and pinned state.
    /// </summary>
    public class ReportHistoryItemLoader : IDisposable
    {
        private readonly Window _owner;
        private readonly IntPtr _ownerHandle;

        private WinSummaryReport _reportWindow;

        /// <summary>
        /// Creates an instance with the specified caller window as an owner.
        /// The report window will be shown using the ShowDialog() method.
        /// </summary>
        /// <param name="owner">The owning window.</param>
        public ReportHistoryItemLoader(Window owner)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        /// <summary>
        /// Creates an instance with the specified handle to the caller window.
        /// The report window will be shown using the Show() method, with a native owner window handle.
        /// </summary>
        /// <param name="ownerHandle"></param>
        public ReportHistoryItemLoader(IntPtr ownerHandle)
        {
            _ownerHandle = ownerHandle;
        }

        /// <summary>
        /// The loaded report.
        /// </summary>
        public StoredReportViewModel Report { get; private set; }

        /// <summary>
        /// Gets whether the report window is open.
        /// </summary>
        public bool IsReportWindowOpen => _reportWindow?.IsVisible ?? false;

        /// <summary>
        /// Sets an event (handler) to be called when the report window has been docked as a pane.
        /// </summary>
        public event EventHandler ReportDocked;

        /// <summary>
        /// Sets an event (handler) to be called when the report has been closed.
        /// </summary>
        public event EventHandler BackRequested;

        // Load a selected report history item
        public void LoadReport(ReportHistoryItemInfo item)
        {
            // Ensure the previous report window is closed
            _reportWindow?.Close();

            // Log telemetry
            AppInsights.TrackEvent(
                ProductMetricsType.Application,
                "Open Archived Report",
                ProductMetricsLocation.Reports,
                null,
                new System.Collections.Generic.Dictionary<string, string>
                {
                    ["reportName"] = item.ReportName
                },
                false);

            var newReport = new StoredReportViewModel(item);

            newReport.Docked += OnReportDocked;

            newReport.Undocked += OnReportUndocked;

            newReport.BackRequested += OnBackRequested;

            this.Report = newReport;

            // Show report
            OpenReportWindow(newReport);
        }

        private void OpenReportWindow(StoredReportViewModel report)
        {
            var reportWindow = _owner != null
                ? new WinSummaryReport((SummaryReportViewModel)report, _owner)
                { WindowStartupLocation = WindowStartupLocation.CenterScreen }
                : new WinSummaryReport((SummaryReportViewModel)report, _ownerHandle)
                { WindowStartupLocation = WindowStartupLocation.CenterOwner };

            reportWindow.ShowActivated = true;

            // Clean up report as needed when the report window is closed
            reportWindow.Closed += (a, b) =>
            {
                // Only clean up report if it's not pinned to the edit window
                if (!report.IsDocked)
                {
                    report.Cleanup();

                    // Clear reference if it's the current report
                    if (Report == report)
                    {
                        Report = null;
                    }
                }

                // Clear reference if it's the current report window
                if (_reportWindow == reportWindow)
                {
                    _reportWindow = null;
                }
            };

            _reportWindow = reportWindow;

            // Load report async so we can show report window immediately
            _ = report.LoadReportAsync();

            if (_owner != null)
            {
                _reportWindow.ShowDialog();
            }
            else
            {
                _reportWindow.Show();
            }
        }

        #region Report events

        private void OnReportDocked(object sender, EventArgs e)
        {
            // Close report window and show report as pane
            _reportWindow.Close();
            ReportDocked?.Invoke(this, EventArgs.Empty);
        }

        private void OnReportUndocked(object sender, EventArgs e)
        {
            BackRequested?.Invoke(this, EventArgs.Empty);

            // Show report window
            OpenReportWindow(Report);
        }

        private void OnBackRequested(object sender, EventArgs e)
        {
            var report = Report;
            if (report != null)
            {
                // Clear current report, regardless of window position
                Report = null;

                report.Cleanup();
            }

            BackRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Disposes of the report window, and the loaded report data if it's undocked.
        /// </summary>
        public void Dispose()
        {
            _reportWindow?.Close();
            Report?.Cleanup();
            Report = null;
        }
    }
}

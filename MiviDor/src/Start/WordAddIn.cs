/*
 * Constructed once when Word starts the add-in. It starts the shared services, sets the managed
 * application wrapper and logs system details. It then creates the task pane manager and
 * initialises DocumentWindowManager, which owns the per-window analysis managers. Report-ready and
 * in-app message events are resolved against whichever window is active when they fire. Dispose
 * detaches those handlers and shuts down the windows before it disposes the task pane manager they
 * use. The two provider classes give the shared code the active Word window's handle.
 */
using System;
using BrideDor;
using BrideDor.ApplicationShared;
using BrideDor.InApp;
using BrideDor.InlineAssistant;
using BrideDor.Messages;
using BrideDor.PwaService;
using BrideDor.StoryEdit;
using BrideDor.Utils;
using BrideDor.Rephrase;
using BrideDor.ViewModels.SoftwareUpdate;
using BrideDor.ViewModels.SummaryReport;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using ManagedOffice;
using MelmeFen.Utils;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Office.Tools;
using PRITENOOfficeMonitor;
using PRITENOUtils;
using Word = Microsoft.Office.Interop.Word;

namespace MiviDor
{
    /// <summary>
    /// The Word add-in: starts the shared services on Word's main thread, keeps one analysis manager per
    /// document window (through <see cref="DocumentWindowManager"/>) and answers sign-in and settings requests.
    /// </summary>
    public class WordAddIn : OfficeAddIn, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(WordAddIn));

        private readonly TaskPaneManager _taskPaneManager;
        private readonly IDisposable _dailyMetrics;

        public WordAddIn(Word.Application application, CustomTaskPaneCollection customTaskPanes)
        {
            // Current is set first, so code run during the rest of construction can already reach
            // this instance.
            Current = this;
            StartShared(false, new WordDialogOwnerProvider(application), new WordWindowHandleProvider(application));
            ManagedApplication.Current = new ManagedApplication(application, false);

            TelemetryConfiguration.Active.TelemetryInitializers.Add(new OfficeTelemetryInitializer(application.Version));
            new SystemDetails(application.Version, CommonUtils.GetCurrentAssemblyVersion(), typeof(WordAddIn).Assembly.GetName().Version.ToString(),
                new ManagedCOMAddIns(application.COMAddIns, false)).Log(_log);

            _taskPaneManager = new TaskPaneManager(customTaskPanes, this);
            // The task pane manager must exist before this call, because Initialize builds a
            // DocumentWindow, with its analysis manager, for each open window straight away.
            DocumentWindowManager.Current.Initialize(application, _taskPaneManager);
            // The lambda runs on each request, so it yields the overlay of the window active at
            // that moment, or null when no tracked window is active.
            StartAssistant(() => DocumentWindowManager.Current.ActiveWindow?.AnalysisManager.OverlaidWindow);
            StartSessionTracker.Start();
            InAppManager.Current.Initialize("word");
            InAppManager.Current.RequestShowMessage += OnRequestShowInAppMessage;
            ReportNotificationService.Instance.ReportReady += OnReportReady;
            _dailyMetrics = DailyMetricsPoster.Start();
            // Queued instead of run inline. The update task is discarded, so its failure does not
            // surface in this constructor.
            TaskRunner.Instance.BeginInvoke(() =>
            {
                AddInLoadTimeTracker.Track();
                _ = UpdateChecker.Current.UpdateApp();
            }, false);
        }

        public static WordAddIn Current { get; private set; }

        public override bool AuthenticateUser()
        {
            // A missing IsFirstLoad counts as a first load. The flag is cleared and saved only
            // after a successful sign-in, so a failed attempt leaves it set. A null result from
            // AuthenticateUser counts as failure.
            var firstRun = PwaSettings.Instance.IsFirstLoad ?? true;
            var result = PRITENOOnboarding.Authenticator.Current.AuthenticateUser() == true;
            if (result && firstRun)
            {
                PwaSettings.Instance.IsFirstLoad = false;
                PwaSettings.Instance.Save();
            }

            return result;
        }

        private void OnRequestShowInAppMessage(object sender, RequestShowMessageEventArgs e)
        {
            // With no active tracked window there is nothing to anchor the message to, so it is
            // dropped.
            var target = DocumentWindowManager.Current.ActiveWindow?.AnalysisManager.TaskPaneContent;
            if (target != null)
            {
                _ = InAppManager.Current.TryShowMessageAsync(e.Message, target, PRITENO.UI.TeachingTipPlacementMode.Auto, null, null, default);
            }
        }

        private void OnReportReady(object sender, System.ComponentModel.HandledEventArgs e)
        {
            var popup = new ReportReadyPopup(ReportNotificationService.Instance.GetReadyReport())
            {
                Target = DocumentWindowManager.Current.ActiveWindow?.AnalysisManager.TaskPaneContent,
            };
            // Resolved when the user asks to open the report. It uses the active window's loader,
            // or else a new loader bound to Word's main window handle.
            popup.OpenReportRequested += (s, item) => (DocumentWindowManager.Current.ActiveWindow?.AnalysisManager.ReportLoader
                ?? new ReportHistoryItemLoader(OfficeWindowHandleProvider.Current.GetOfficeWindowHandle())).LoadReport(item);
            popup.IsOpen = true;
            e.Handled = true;
        }

        public void Dispose()
        {
            Messenger.Default.Unregister(this);
            InAppManager.Current.RequestShowMessage -= OnRequestShowInAppMessage;
            ReportNotificationService.Instance.ReportReady -= OnReportReady;
            ReportNotificationService.Instance.AutoCheck = false;
            // Shutdown disposes every analysis manager before the task pane manager they used is
            // disposed on the last line.
            DocumentWindowManager.Current.Shutdown();
            InlineAssistantManager.Instance.Dispose();
            KeyboardMonitor.Instance.Dispose();
            UpdateChecker.Current.Dispose();
            _dailyMetrics?.Dispose();
            _taskPaneManager.Dispose();
        }
    }

    internal class WordDialogOwnerProvider : OfficeDialogOwnerProvider
    {
        private readonly Word.Application _application;

        public WordDialogOwnerProvider(Word.Application application)
        {
            _application = application;
        }

        /// <summary>
        /// Gives 0, and so IntPtr.Zero, when Word has no active window.
        /// </summary>
        protected override IntPtr GetActiveWindowHandle() => new IntPtr(_application.ActiveWindow?.Hwnd ?? 0);

        protected override string MainWindowClassName => "OpusApp";
    }

    internal class WordWindowHandleProvider : OfficeWindowHandleProvider
    {
        private readonly Word.Application _application;

        public WordWindowHandleProvider(Word.Application application)
        {
            _application = application;
        }

        protected override IntPtr GetOfficeWindowHandleCore() => new IntPtr(_application.ActiveWindow?.Hwnd ?? 0);

        protected override string OfficeWindowClassName => "OpusApp";
    }
}

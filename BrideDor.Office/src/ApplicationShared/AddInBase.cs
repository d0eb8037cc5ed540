/*
 * Ties each open document to an analysis view model, a task pane, realtime checking, a highlights
 * overlay and report windows. Each document's AnalysisViewModel lives on the task pane that
 * _taskPaneManager stores under GetTaskPaneKey. Most public methods take the active document, look
 * up or create that view model, and then start, pause or stop realtime checking and show or hide
 * the pane and overlay. Ribbon actions enter through DoAction, which authenticates first. It then
 * opens the summary report or word cloud in its own window, or cancels any running regeneration
 * and runs DoActionCommon under a spinner. Subclasses supply selection, text extraction, overlay
 * creation, window lookup, pane parent and width, and the Outlook flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using BrideDor.ViewModels.AACommon;
using BrideDor.ViewModels.WordFrequency;
using MelmeFen;
using MelmeFen.Office;
using MelmeFen.Realtime;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Interfaces;
using BrideDor.License;
using BrideDor.Messages;
using BrideDor.Utils;
using BrideDor.Views;
using BrideDor.Wizard;
using PRITENOUtils.Common;
using PRITENOUtils.Utils;
using PRITENOUtils.Settings;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Interop.Word;
using BrideDor.ViewModels;
using MelmeFen.ViewModels.Tags;
using MelmeFen.HighlightsOverlay;
using PRITENOServiceShared;
using PRITENOUtils;
using TelroRia.SDK.Model;
using ManagedOffice;
using Microsoft.Office.Tools;
using BrideDor.Utils.Experiment;
using BrideDor.Views.PritenoReports.Summary;
using BrideDor.ViewModels.SummaryReport;
using GalaSoft.MvvmLight.Messaging;
using log4net.Core;
using PRITENOTextObjectModel;
using BrideDor.ViewModels.SettingsPriteno;
using BrideDor.ViewModels.WordCloud.SettingsWordCloud;
using BrideDor.Views.Controls;
using BrideDor.Views.Dialogs.SettingsControl;
using BrideDor.Views.Onboarding;
using BrideDor.Views.WordCloud;
using PRITENOOfficeMonitor;
using Microsoft.Office.Interop.Word;
using TelroRia.SDK.Api;
using TelroRia.SDK.Client;
using TelroRia.SDK.Api.Async;
using TelroRia.SDK.Model;
using BrideDor.PritenoService;
using MelmeFen.TextPositionMaps;
using MelmeFen.WordHighlights;
using BrideDor.ViewModels.Goals;
using MelmeFen.ViewModels;
using MelmeFen.Widgets;
using static BrideDor.ViewModels.AACommon.SpinnerProgress;
using Microsoft.Office.Interop.Word;
using BrideDor.Resources;
using BrideDor.ViewModels.WordCloud;
using TelroRia.SDK.Model;
using BrideDor.ViewModels.WordCloud.SettingsWordCloud;
using MelmeFen.Highlights;
using static TelroRia.SDK.Model.TextAnalysisRequest;
using BrideDor.ViewModels;

namespace BrideDor.ApplicationShared
{
    public abstract partial class AddInBase<TTaskPaneKey>  : IDisposable, ITaskPaneSettings
    {
        public bool IsDocumentOpen { get; set; } = true;

        /// <summary>
        /// Asks PritenoService to validate the licence against the shared settings singleton and
        /// returns the service's response unchanged.
        /// </summary>
        private LicenceValidateResponse CheckLicense()
        {
            var pritenoService = PritenoService;
            bool messageShown;  //not used.
            var license = pritenoService.ValidLicence(PritenoSettings.Instance, out messageShown);

            return license;
        }

        /// <summary>
        /// Returns null when the licence is valid; otherwise returns the licence's error text. The
        /// error is returned only when IsValid compares equal to false.
        /// </summary>
        private string CheckLicenseUi()
        {
            var license = CheckLicense();
            String message = null;
            if (license.IsValid == false)
                message = license.Error;

            return message;
        }

        /// <summary>
        /// Handler for LicenseService.LicenseStatusChanged. The constructor subscribes it and
        /// Dispose removes it. It re-runs licence validation through the service.
        /// </summary>
        public void RaiseLicenseChange(object sender, EventArgs e)
        {
            CheckLicenseUi();
        }

        /// <summary>
        /// A Windows Forms timer, so each tick runs on the UI thread's message loop and calls the
        /// abstract SelectionChangedTimer_Tick that subclasses implement.
        /// </summary>
        protected System.Windows.Forms.Timer _selectionChangedTimer;
        /// <summary>
        /// Interval applied to the selection-change timer in the constructor.
        /// </summary>
        private readonly int _tmrInterval;
        protected bool _tmrBusy;

        /// <summary>
        /// Combined "full analysis" pseudo-report. GetAvailableReports builds it as a side effect,
        /// so read it through GetFullAnalysis.
        /// </summary>
        private PritenoReport _fullAnalysis;
        /// <summary>
        /// Report list built once on the first call to GetAvailableReports, then kept for the life
        /// of this instance.
        /// </summary>
        private List<PritenoReport> _availableReports;

        /// <summary>
        /// The single summary report window. Summary2nWin_Closed resets it to null, so null means
        /// no window is open.
        /// </summary>
        protected WinSummaryReport _summary2nWin;

        /// <summary>
        /// Service used for licence checks and handed to every AnalysisViewModel and
        /// SettingsViewModel created here.
        /// </summary>
        public BrideDor.PritenoService.PritenoService PritenoService { get; set; }

        /// <summary>
        /// Order matters here. The dialog owner provider must already be registered in SimpleIoc,
        /// and the service's error callback is set before anything can fail. The timer starts
        /// ticking immediately, so subclasses must be ready for SelectionChangedTimer_Tick right
        /// after construction. The task pane manager gets GetIsFullPageOpen as a callback and this
        /// instance as its settings source for pane widths.
        /// </summary>
        protected AddInBase(Microsoft.Office.Tools.CustomTaskPaneCollection taskPanes)
        {
            _dialogOwnerProvider = SimpleIoc.Default.GetInstance<IDialogOwnerProvider>();

            // Create the PRITENO Service
            PritenoService = new BrideDor.PritenoService.PritenoService();
            PritenoService.OnError = ErrorReceived;

            _selectionChangedTimer = new System.Windows.Forms.Timer();
            _selectionChangedTimer.Interval = _tmrInterval;
            _selectionChangedTimer.Tick += SelectionChangedTimer_Tick;
            _selectionChangedTimer.Start();

            _taskPaneManager = new TaskPaneManager<TTaskPaneKey>(taskPanes, GetIsFullPageOpen, this);
            _taskPaneManager.TaskPaneVisibilityChanged += TaskPaneManagerTaskPaneVisibilityChanged;

            BrideDor.License.LicenseService.LicenseStatusChanged += RaiseLicenseChange;
        }

        /// <summary>
        /// Re-entrancy guard for OnLoginRequested; it stays true until the whole login flow,
        /// including the awaited licence check, has finished.
        /// </summary>
        private bool _handlingLoginRequest;

        /// <summary>
        /// Async void message handler, so exceptions escape to the synchronization context. The
        /// guard drops any repeated request while a login flow is already running. It sets
        /// IsFirstLoad to false before calling AuthenticateUser, so AuthenticateUser skips its
        /// first-run realtime dialog. HasAccount is reset so the authenticator sees the user as
        /// having no account.
        /// </summary>
        public async void OnLoginRequested(LoginRequestedMessage m)
        {
            if (_handlingLoginRequest) return;
            _handlingLoginRequest = true;
            try
            {
                var settings = PritenoSettings.Instance;
                settings.IsFirstLoad = false;
                settings.HasAccount = false;

                // After a successful authentication, the licence is rechecked on a thread-pool
                // task and any licence dialog is queued back through TaskRunner. The guard is
                // released only after that task completes.
                if (AuthenticateUser())
                    await System.Threading.Tasks.Task.Run(() => HandleAuthFailure()).WithUIContext();
            }
            finally
            {
                _handlingLoginRequest = false;
            }
        }

        /// <summary>
        /// Callback for TaskPaneManager. A full-page view is open when the document's window
        /// reports a non-zero full-page handle. It requires GetOfficeWindowForDocument to return a
        /// BaseNativeWindow.
        /// </summary>
        private bool GetIsFullPageOpen()
        {
            return ((BaseNativeWindow)GetOfficeWindowForDocument()).GetFullPageHwnd() != IntPtr.Zero;
        }

        /// <summary>
        /// Keeps realtime and sidebar state in step with pane visibility. Hiding the pane pauses
        /// realtime (if it is enabled) and the sidebar. Showing it resumes a paused realtime
        /// checker and restarts the sidebar. The document wrapper is disposed when the handler
        /// ends.
        /// </summary>
        private void TaskPaneManagerTaskPaneVisibilityChanged(object sender, TaskPaneVisibilityChangedEventArgs e)
        {
            using (var activeDoc = e.Model.GetDocument())
            {
                // Pane events can arrive after the document has gone, in which case nothing is
                // changed.
                if (activeDoc == null)
                {
                    return; //WA-21754
                }

                if (e.IsVisible == false)
                {
                    if (e.Model.RealtimeEnabled)
                    {
                        PauseRealtime(e.Model, activeDoc);
                    }
                    PauseSidebar(e.Model, activeDoc);
                }
                else
                {
                    if (e.Model.RealtimePaused)
                    {
                        StartRealtime(e.Model);
                    }
                    StartSidebar(e.Model, activeDoc);
                }
            }
        }

        /// <summary>
        /// Service error callback. The dialog is queued through TaskRunner.BeginInvoke rather than
        /// shown inline, so it is raised wherever TaskRunner runs its work rather than on the
        /// calling thread. Only failures while queuing are caught and logged; an exception inside
        /// the queued lambda is not caught here.
        /// </summary>
        private void ErrorReceived(string message)
        {
            try
            {
                TaskRunner.Instance.BeginInvoke(() =>
                {
                    var content = new ContentDialog
                    {
                        Title = "Error",
                        Content = message,
                        PrimaryButtonText = "Dismiss"
                    };
                    content.ShowDialog();
                });
            }
            catch (Exception e1)
            {
                GlobalExceptionHandler.LogError(e1);
            }
        }

        /// <summary>
        /// The full analysis's Name is the comma-joined list of report names, and this returns the
        /// matching real reports. For example, with reports "Style" and "Grammar" the full name is
        /// "Style,Grammar", so both are returned. The pseudo-report itself is excluded because
        /// "Style,Grammar" equals neither part. With a single report named "Style", the
        /// pseudo-report's name is also "Style", so it matches too.
        /// </summary>
        public IEnumerable<PritenoReport> GetFullAnalysisReports()
        {
            var parts = GetFullAnalysis().Name.Split(',');
            return GetAvailableReports().Where(x => parts.Contains(x.Name));
        }

        /// <summary>
        /// _fullAnalysis is set only inside GetAvailableReports, so the first call here builds the
        /// whole report cache.
        /// </summary>
        public PritenoReport GetFullAnalysis()
        {
            if (_fullAnalysis == null)
            {
                GetAvailableReports();
            }

            return _fullAnalysis;
        }

        /// <summary>
        /// The cache is built once: fetch, apply the restriction filter, sort by Order, build the
        /// full-analysis report from that sorted list, then insert it at index 0. Because the full
        /// report is built before the insert, its name never includes itself. Later changes to
        /// RestrictedReports do not affect an already built list.
        /// </summary>
        public IEnumerable<PritenoReport> GetAvailableReports()
        {
            if (_availableReports == null)
            {
                _availableReports = CommonUtils.GetAvailableReports();
                _availableReports = FilterRestricted(_availableReports);
                _availableReports = _availableReports.OrderBy(x => x.Order).ToList();
                _fullAnalysis = GetFullAnalysis(_availableReports);
                _availableReports.Insert(0, _fullAnalysis);
            }

            return _availableReports;
        }

        /// <summary>
        /// RestrictedReports is a comma-separated list of report names to keep; null or empty means
        /// no restriction. Matching is exact and case-sensitive with no trimming. For example,
        /// "Style,Grammar" keeps both reports, but "Style, Grammar" keeps only Style, because "
        /// Grammar" has a leading space.
        /// </summary>
        private List<PritenoReport> FilterRestricted(List<PritenoReport> availableReports)
        {
            var settings = PritenoSettings.Instance;
            if (!string.IsNullOrEmpty(settings.RestrictedReports))
            {
                var parts = settings.RestrictedReports.Split(',');
                return availableReports.Where(x => parts.Contains(x.Name)).ToList();
            }
            else
            {
                return availableReports;
            }
        }

        /// <summary>
        /// Builds the pseudo-report whose name joins all given report names with commas, for
        /// example A, B, C gives "A,B,C". It is given an empty writing-style array.
        /// </summary>
        private PritenoReport GetFullAnalysis(IEnumerable<PritenoReport> combine)
        {
            return new FullReport(String.Join(",", combine.Select(x => x.Name)),
                AppStrings.Full_Analysis,
                AppStrings.Runs_a_full_analysis_of_your_writing_looking_for_overused_word__style_and_grammar_issues_and_more_,
                true,
                new WritingStyleShared[0]);
        }

        /// <summary>
        /// Main ribbon entry point. It sets IsBusy under BusyLk and returns false only when
        /// authentication fails. The summary report and word cloud actions are handled directly.
        /// Any other action, including NoAction, runs tag-based analysis asynchronously, so a true
        /// result means the work was scheduled, not that it finished.
        /// </summary>
        public bool DoAction(MainRibbonMnu.EnumMainRibbonActions action, string actionLabel, string tag, bool refresh = false, string token = null)
        {
            lock (BusyLk)
            {
                IsBusy = true;
            }
            // AA-2252 : Make sure all user is logged in, with valid licensing, or sample user.
            if (!AuthenticateUser())
            {
                //If authenticted failed, return immediately.
                lock (BusyLk)
                {
                    IsBusy = false;
                }
                return false;
            }
            bool isActionHandled = false;
            switch (action)
            {
                // The summary report runs in its own window, so the busy flag is cleared straight
                // after it is launched.
                case MainRibbonMnu.EnumMainRibbonActions.SummationReport2n:
                    RunSummaryReport(actionLabel);
                    lock (BusyLk)
                    {
                        IsBusy = false;
                    }
                    isActionHandled = true;
                    break;
                case MainRibbonMnu.EnumMainRibbonActions.CreateWordCloud:
                    RunWordCloud();
                    isActionHandled = true;
                    break;
                default:
                    break;
            }
            if (!isActionHandled)
            {
                // Under the new UI a sidebar message goes out first, so results have somewhere to
                // appear even if the user ran the report with the sidebar closed.
                if (Experiments.UseNewUI)
                {
                    // open the TodoSidebar if a the user ran a report with sidebar closed
                    Messenger.Default.Send(new ShowReportSidebarMessage(), token);
                }

                // The spinner below needs a window handle. If a document is open but has no pane
                // yet, a pane is created here so its window can be used.
                var window = GetOfficeWindowForDocument();
                var model = GetAnalysisViewModel();
                using (var activeDoc = GetActiveDoc())
                {
                    if (activeDoc != null && window == null)
                    {
                        var taskPane = AddTaskPane(activeDoc, model);
                        window = taskPane.Window;
                    }
                }

                // cancel the report generation if any is running
                model.CurrentRegenState?.Cts.Cancel();

                // Each run gets a fresh RegenState and token source, so the later analysis and the
                // spinner observe only this run's cancellation. Cancelling it clears all
                // highlights, which also stops realtime and removes the pane.
                model.CurrentRegenState = new RegenState { Cts = new CancellationTokenSource() };
                model.CurrentRegenState.EvCancelled += (_, __) =>
                {
                    ClearAllHighlights();
                };

                // The spinner is anchored to the pane window's handle; its boolean callback does
                // nothing.
                var progress = new SpinnerProgress(window.GetHwnd(), b => { });

                // New UI: the analysis is queued through TaskRunner and a Finish RunReportMessage
                // carrying refresh and token is sent once it completes. Old UI: the spinner runs
                // the work with this run's token source, so it can cancel it.
                if (Experiments.UseNewUI)
                {
                    TaskRunner.Instance.BeginInvoke(async () =>
                    {
                        await DoActionCommon(tag, progress);
                        var message = new RunReportMessage { Status = RunReportStatus.Finish, Refresh = refresh, Token = token };
                        Messenger.Default.Send(message);

                    });
                } 
                else
                {
                    progress.Execute(async () => { await DoActionCommon(tag, progress); }, model.CurrentRegenState.Cts);
                }

                // Selection tracking is switched on as soon as the work is scheduled, before the
                // analysis completes.
                model.SelectionChangeTracking = true;
            }
            return true;
        }

        /// <summary>
        /// A null IsFirstLoad counts as a first run. The value is read before the authenticator
        /// runs. Only when authentication succeeds on a first run is the flag persisted as false
        /// and the realtime-checking dialog shown; that dialog's answer is not used here. A null
        /// result from the authenticator counts as failure.
        /// </summary>
        private bool AuthenticateUser()
        {
            var settingsfirstRun = PritenoSettings.Instance.IsFirstLoad ?? true;

            var authResult = PRITENOOnboarding.Authenticator.Current.AuthenticateUser();
            var bResult = authResult == true;

            // If user authenticated normally and first run, try popup realtime checkbox.
            if (bResult)
            {
                var settings = PritenoSettings.Instance;

                if (settingsfirstRun)
                {
                    settings.IsFirstLoad = false;
                    settings.Save();

                    // Show real time check box.
                    ShowEnableRealTimeCheckingDialog();
                }
            }

            return bResult;
        }

        /// <summary>
        /// Returns null when there is no active document. Otherwise it delegates to the overload,
        /// which may create the view model and its pane.
        /// </summary>
        protected AnalysisViewModel GetAnalysisViewModel()
        {
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    return GetAnalysisViewModel(activeDoc);
                }
            }

            return null;
        }

        /// <summary>
        /// Modal notice shown when the text to analyse is empty or whitespace only.
        /// </summary>
        private void NoTextCancelMsg()
        {
            var message = AppStrings.DocumentEmptyMessage;
            var caption = AppStrings.EmptyDocument;

            var content = new ContentDialog
            {
                Title = caption,
                Content = message,
                PrimaryButtonText = "OK"
            };
            content.ShowDialog();
        }

        /// <summary>
        /// Host-specific parent object under which new analysis panes are created for the given
        /// window.
        /// </summary>
        protected abstract ManagedObject GetTaskPaneParent(IOverlaidWindow window);

        /// <summary>
        /// Returns the pane already registered for this document's key if there is one. Otherwise
        /// it adds a pane bound to vm, which may be null, using the window from the subclass's
        /// internal lookup.
        /// </summary>
        public OurCustomTaskPane AddTaskPane(ManagedDocument managedDoc, AnalysisViewModel vm = null)
        {
            var taskPane = _taskPaneManager.GetTaskAnalysisPane(GetTaskPaneKey(managedDoc));
            if (taskPane != null)
            {
                return taskPane;
            }
            var window = GetOfficeWindowForDocumentInternal();


            return (OurCustomTaskPane) _taskPaneManager.AddAnalysisTaskPane(vm, GetTaskPaneKey(managedDoc), window, GetTaskPaneParent(window));
        }

        /// <summary>
        /// Returns true when the run should be cancelled. Yes returns false (continue), while No or
        /// closing the dialog (a null result) returns true.
        /// </summary>
        private bool LargeTextCancelQ()
        {
            var message = AppStrings.You_have_chosen_to_analyze_a_large_amount_of_text;
            var caption = AppStrings.Continue_with_large_text;

            var content = new ContentDialog
            {
                Title = caption,
                Content = message,
                PrimaryButtonText = "Yes",
                SecondaryButtonText = "No"
            };
            var res = content.ShowDialog();

            if (res == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// First reads the text with isCheckOnly set, for a quick emptiness and size check.
        /// Whitespace-only text shows the empty-document message and stops.
        /// </summary>
        private void RunSummaryReport(string actionLabel)
        {
            string allText;
            using (var text = GetAllText(true))
            {
                allText = text?.Text ?? string.Empty;
            }

            if (string.IsNullOrEmpty(allText.Trim()))
            {
                NoTextCancelMsg();
                return;
            }

            bool isLargeText = allText.Length > PritenoSettings.AnalysisTextLengthThreshold;
            // An open summary window is hidden while the large-text question is asked, so the
            // modal prompt isn't covered by it, and is shown again whatever the answer.
            if (isLargeText)
            {
                if (_summary2nWin != null)
                {
                    _summary2nWin.Hide();
                }

                bool isToCancelForLargeText = LargeTextCancelQ();

                if (_summary2nWin != null)
                {
                    _summary2nWin.Show();
                }

                if (isToCancelForLargeText)
                {
                    return;
                }
            }

            // Large text outside Outlook runs under a spinner with its own token source.
            // Everything else calls DoSummary2n directly, with no progress and no cancellation.
            if (isLargeText && !IsOutlook)
            {
                try
                {
                    var window = GetOfficeWindowForDocument();
                    var cts = new CancellationTokenSource();
                    var progress = new SpinnerProgress(window?.GetHwnd() ?? IntPtr.Zero, null);
                    progress.Execute(() => { DoSummary2n(actionLabel, progress, cts.Token); return TaskEx.CompletedTask; }, cts);
                }
                catch (Exception ex)
                {
                    GlobalExceptionHandler.LogError(ex);
                }
            }
            else
            {
                DoSummary2n(actionLabel, null, CancellationToken.None);
            }
        }

        /// <summary>
        /// Async void, so all failures are caught and logged here. It re-reads the full text with
        /// progress and cancellation. It maps the predominant language (UK English to ENUK, US
        /// English to ENUS, anything else or null to AUTO), builds a summary request from the view
        /// model's ignores, writing style and document type, then posts it and loads the response
        /// into the summary window.
        /// </summary>
        private async void DoSummary2n(string actionLabel, IProgress progress, CancellationToken ct)
        {
            try
            {
                progress?.UpdateStatus(AppStrings.AnalysisViewModel_Analyze_Loading_Text);

                using (var allText = GetAllText(false, progress, ct))
                {
                    var text = allText?.Text;
                    var predominantLanguage = allText?.PredominantLanguage;

                    var language = SummaryAnalysisRequest.LanguageEnum.AUTO;
                    if (LanguageUtils.IsLanguageEnUk(predominantLanguage ?? ""))
                    {
                        language = SummaryAnalysisRequest.LanguageEnum.ENUK;
                    }
                    else if (LanguageUtils.IsLanguageEnUs(predominantLanguage ?? ""))
                    {
                        language = SummaryAnalysisRequest.LanguageEnum.ENUS;
                    }
                    else
                    {
                        language = SummaryAnalysisRequest.LanguageEnum.AUTO;
                    }

                    var model = GetAnalysisViewModel();

                    var api = PritenoApiFactory.SummaryApi();
                    var formattingRanges = new List<TextFormatting>();

                    var ignores = model?.GetIgnores(allText);
                    // Fixed analysis thresholds sent with every summary request; this method does
                    // not vary them.
                    var settings = new AnalysisSettings(11, 18, 30, 25, 40, 3, 15d, 4d, 2d, 30d, 0d, 0.6, 6d);
                    var style = model?.WritingStyle;
                    var doctype = model?.DocumentType?.Id;
                    var reportRequest = new SummaryAnalysisRequest(text, formattingRanges, ignores, settings, null, null, true, null, (SummaryAnalysisRequest.StyleEnum)style, doctype, language, null);
                    SummaryReportViewModel vm = null;

                    // Closing raises Closed, and its handler sets the field to null, so the next
                    // check normally creates a fresh window. The reuse branch is taken only if the
                    // field is still set after Close.
                    if (_summary2nWin != null)
                    {
                        _summary2nWin.Close();
                    }

                    if (_summary2nWin == null)
                    {
                        // The summary window needs an owner handle from the document's pane
                        // window, so a pane is created first when none exists.
                        if (GetOfficeWindowForDocument() == null)
                        {
                            using (var activeDoc = GetActiveDoc())
                            {
                                var taskPane = AddTaskPane(activeDoc, GetAnalysisViewModel());
                            }
                        }
                        
                        _summary2nWin = new WinSummaryReport(GetOfficeWindowForDocument().GetHwnd())
                        {
                            Title = actionLabel
                        };
                        _summary2nWin.Closed += Summary2nWin_Closed;
                        _summary2nWin.Show();
                        vm = _summary2nWin.VM;
                    }
                    else
                    {
                        vm = _summary2nWin.VM;
                        // A window that is still busy with a previous request is left alone, and
                        // this request is dropped.
                        if (vm.IsBusy)
                        {
                            return;
                        }
                    }

                    vm.SetBusy();
                    // Cancelling the summary's regeneration closes the window.
                    vm.CurrentRegenState.EvCancelled += (sender, args) => { _summary2nWin?.Close(); };

                    try
                    {
                        // After the await, the result is discarded if the run was cancelled or the
                        // window was closed in the meantime (closing resets the field to null).
                        var response = await ((PollingApi<SummaryAnalysisRequest, SummaryAnalysisResponse, AsyncResponseSummaryAnalysisResponse>)api).PostAsync(reportRequest).WithUIContext();
                        if (vm.CurrentRegenState.IsCancelled)
                        {
                            return;
                        }

                        if(_summary2nWin == null)
                        {
                            return;
                        }

                        // Loading is queued through TaskRunner, and that is also where the
                        // add-in-level IsBusy set by DoAction is cleared.
                        TaskRunner.Instance.BeginInvoke(() =>
                        {
                            vm.LoadReportData(response.Text, response.TOC);
                            IsBusy = false;
                        }, true);
                    }
                    catch (ApiException apiEx)
                    {
                        _summary2nWin?.Close();
                        _summary2nWin = null;

                        if (apiEx.ErrorCode == 401)
                        {
                            var license = CheckLicense();
                            TaskRunner.Instance.BeginInvoke(() => { if(license.IsValid == false) ShowLicenseProblemsDialog(license.IsExpired == true); }, false);
                        }
                    }
                    finally
                    {
                        // Runs on every exit, including the early returns, and before the queued
                        // LoadReportData has necessarily run.
                        vm.IsBusy = false;
                    }
                }
            }
            catch (Exception exception)
            {
                GlobalExceptionHandler.LogError(exception);
            }
        }

        /// <summary>
        /// Returns the model already on the document's pane. Otherwise it builds a new
        /// AnalysisViewModel, wires its events, and either adds a pane for it or attaches it to an
        /// existing pane that has no model. lock(this) keeps two callers from creating two models
        /// for the same document. Any exception is logged and null is returned, so callers must
        /// handle null.
        /// </summary>
        public AnalysisViewModel GetAnalysisViewModel(ManagedDocument activeDoc)
        {
            try
            {
                lock (this)
                {
                    var taskPane = _taskPaneManager.GetTaskAnalysisPane(GetTaskPaneKey(activeDoc));
                    if (taskPane != null && taskPane.Model != null)
                    {
                        return taskPane.Model;
                    }
                    
                    var window = GetOfficeWindowForDocumentInternal();
                    var vm = new AnalysisViewModel(PritenoSettings.Instance, PritenoService, ForceRedraw, window, CanScrollIntoView(), IsOutlook, activeDoc.FullName);
                    // Document-type changes are saved to whichever document is active when the
                    // event fires.
                    vm.DocumentTypeDataChanged += (sender, eventArgs) =>
                    {
                        using (var doc = GetActiveDoc())
                        {
                            vm.SaveDocumentTypeData(doc);
                        }
                    };
                    // New UI runs the requested reports inside the view model. Old UI goes back
                    // through DoAction with NoAction, so the call falls through to the analysis
                    // branch with ReportNames as the comma-separated tag.
                    vm.RequestViewReport += (s, e) =>
                    {
                        if (Experiments.UseNewUI)
                        {
                            vm.RunReport(e.ReportNames, e.ReportNames, false);
                        }
                        else
                        {
                            DoAction(MainRibbonMnu.EnumMainRibbonActions.NoAction, null, e.ReportNames, false);
                        }
                    };
                    // A clear request from the view model tears everything down for its own
                    // document: highlights, realtime checking and the pane.
                    vm.RequestClearAllHighlights += (sender, eventArgs) =>
                    {
                        using (var doc = vm.GetDocument())
                        {
                            if (doc != null)
                            {
                                ClearAllHighlights(vm, doc);
                            }
                        }
                    };

                    if (taskPane == null)
                    {
                        _taskPaneManager.AddAnalysisTaskPane(vm, GetTaskPaneKey(activeDoc), window, GetTaskPaneParent(window));
                    }
                    else
                    {
                        // An existing pane that has no model gets the new one. Its hosted WPF
                        // control, the first child control, expected to be an ElementHost, is
                        // rebound so bindings point at the new model.
                        taskPane.Model = vm;

                        if (taskPane.Pane.Control.HasChildren)
                        {
                            var host = (taskPane.Pane.Control.Controls[0] as ElementHost);
                            var control = host.Child as Views.TaskPaneControls.TaskPaneControl;
                            control.DataContext = vm;
                        }
                    }

                    return vm;
                }
            }
            catch (Exception e)
            {
                GlobalExceptionHandler.LogError(e);
            }
            return null;
        }

        /// <summary>
        /// This method is the same as GetAnalysisViewModel except that it will return null if there is no task pane created
        /// vs creating the AnalysisViewModel and task pane
        /// </summary>
        /// <param name="activeDoc"></param>
        /// <returns></returns>
        public AnalysisViewModel TryGetAnalysisViewModel(ManagedDocument activeDoc)
        {
            // A failure computing the pane key is logged and treated as no pane.
            try
            {
                var taskPane = _taskPaneManager.GetTaskAnalysisPane(GetTaskPaneKey(activeDoc));
                return taskPane?.Model;
            }
            catch (Exception e)
            {
                GlobalExceptionHandler.LogError(e);
            }
            return null;
        }

        /// <summary>
        /// Wraps the host selection in a ManagedSelection for use in a using block; returns null
        /// when the host has no selection.
        /// </summary>
        private ManagedSelection GetSelectionReleasable()
        {
            var selection = GetSelection();

            if (selection != null)
            {
                return new ManagedSelection(selection, true);
            }
            return null;
        }

        protected abstract Selection GetSelection();

        protected abstract void CreateHighlightOverlay();

        /// <summary>
        /// Callers pass isCheckOnly true for quick length and emptiness checks, and false with
        /// progress and a token for the text actually sent to the service.
        /// </summary>
        protected abstract ITextPositionMap GetAllText(bool isCheckOnly, IProgress progress = null, CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Runs tag-based analysis for the current selection or the whole document. It stops
        /// realtime, runs the empty and large-text checks, then asks the view model to analyse the
        /// listed report names and shows the pane and overlay on success.
        /// </summary>
        private async System.Threading.Tasks.Task DoActionCommon(string tag, IProgress progress)
        {
            using (var sel1 = GetSelectionReleasable())
            {
                // Selections in text boxes, comments, headers and other non-main stories are not
                // analysed.
                if (sel1 != null)
                {
                    if (sel1.StoryType != WdStoryType.wdMainTextStory)
                    {
                        return;
                    }
                }
            }

            using (var activeDoc = GetActiveDoc())
            {
                const string language = "en";

                var vm = GetAnalysisViewModel();
                // Realtime is stopped before the batch analysis. Under the new UI the pane is kept
                // rather than hidden.
                StopRealtime(vm, activeDoc, Experiments.UseNewUI);

                var selectionMode = WordUtils.GetSelectionMode(activeDoc);

                var overlay = _taskPaneManager.HighlightsOverlayByDocument(GetTaskPaneKey(activeDoc));

                using (var selectionWrapper =
                    GetSelectionWrapper(activeDoc, progress, selectionMode, vm.CurrentRegenState.Cts.Token))
                {
                    bool _isTooManyParas = false;
                    bool _isNoTextSelected = false;
                    // Size checks apply only to whole-document mode. More than 100 paragraphs
                    // counts as large without reading the text. Otherwise the text length is
                    // compared with the threshold and whitespace-only text counts as empty. For
                    // example, a 150-paragraph document goes straight to the large-text prompt and
                    // skips the emptiness check.
                    if (selectionMode == MelmeFen.TextPositionMaps.SelectionMode.WholeDoc)
                    {
                        using (var parasOfActiveDoc = activeDoc.Paragraphs)
                        {
                            if (parasOfActiveDoc.Count > 100)
                            {
                                _isTooManyParas = true;
                            }
                        }
                        if (!_isTooManyParas)
                        {
                            using (var textDoc = GetAllText(true))
                            {
                                var text = textDoc?.Text ?? string.Empty;
                                _isTooManyParas = text.Length > PritenoSettings.AnalysisTextLengthThreshold;
                                // WA-23173 : To catch/skip "empty" fromm Word's default empty text of 13 char length for "empty" line feed, \a and etc.
                                _isNoTextSelected = string.IsNullOrEmpty(text.Trim());
                            }
                        }
                    }

                    if (_isNoTextSelected)
                    {
                        // WA-23173 : Message  informing user that the document is empty.
                        NoTextCancelMsg();
                        return;
                    }

                    if(_isTooManyParas)
                        if (LargeTextCancelQ()) return;

                    // The document window gets focus before analysis starts.
                    using (var window = GetWindowFromDoc(activeDoc))
                    {
                        window?.SetFocus();
                    }

                    // The view model is fetched again after the prompts and realtime stop, and
                    // analysis goes ahead only if one is available.
                    vm = GetAnalysisViewModel();
                    if (vm != null)
                    {
                        var pane = _taskPaneManager.GetTaskAnalysisPane(GetTaskPaneKey(activeDoc));
                        // The old UI hides the pane while analysing; the Ok case below shows it
                        // again.
                        if (pane != null && !Experiments.UseNewUI)
                        {
                            _taskPaneManager.HideTaskPane(GetTaskPaneKey(activeDoc), activeDoc);
                        }

                        // The fixed code "en" goes through the same mapping as the other requests,
                        // and the chosen enum is whatever LanguageUtils reports for it.
                        var language_enum = TextAnalysisRequest.LanguageEnum.AUTO;
                        if (LanguageUtils.IsLanguageEnUk(language ?? ""))
                        {
                            language_enum = TextAnalysisRequest.LanguageEnum.ENUK;
                        }
                        else if (LanguageUtils.IsLanguageEnUs(language ?? ""))
                        {
                            language_enum = TextAnalysisRequest.LanguageEnum.ENUS;
                        }
                        else {
                            language_enum = TextAnalysisRequest.LanguageEnum.AUTO;
                        }

                        vm.AnalysisLanguage = language_enum;

                        CreateHighlightOverlay();
                        // The tag is split on commas into report names, for example
                        // "Style,Grammar" gives ["Style", "Grammar"]; all of them run under this
                        // run's token.
                        var result = await vm.Analyze(progress, selectionWrapper, vm.CurrentRegenState.Cts.Token, tag.Split(',').ToList()).WithUIContext();

                        // The busy flag is cleared for every result except Ok.
                        if (result != AnalysisResult.Ok)
                        {
                            //  Clear busy flag.
                            lock (BusyLk)
                            {
                                IsBusy = false;
                            }
                        }

                        switch (result)
                        {
                            // On success, tracking is enabled, the pane fetched before analysis is
                            // shown with this model, and the overlay is redrawn.
                            case AnalysisResult.Ok:
                                if (vm != null)
                                {
                                    vm.SelectionChangeTracking = true;
                                }
                                _taskPaneManager.ShowAnalysisTaskPane(pane.Pane, vm, true);
                                overlay?.ForceRedrawAndShow();
                                break;

                            // The argument of OnLoginRequested is not read, so null is enough to
                            // start the login flow.
                            case AnalysisResult.LoginRequired:
                                OnLoginRequested(null);
                                break;
                        }
                    }
                }
            }
        }

        public bool IsBusy { get; set; }

        /// <summary>
        /// Runs the licence check on the calling thread, then queues the licence dialog through
        /// TaskRunner; it is shown only for an invalid licence, with the expired flag passed
        /// through.
        /// </summary>
        private void HandleAuthFailure()
        {
            var license = CheckLicense();
            TaskRunner.Instance.BeginInvoke(() =>
            {
                if (license.IsValid == false)
                    ShowLicenseProblemsDialog(license.IsExpired == true);
            }, false);
        }

        // We need to lock this because the app can rapidly execute this code as users clicks execute tag in TODO pane at speed
        public object BusyLk = new object();

        /// <summary>
        /// Public delegate fields rather than events, raised with this as sender and null arguments
        /// whenever realtime checking is paused, stopped or started here.
        /// </summary>
        public EventHandler RealtimeStopped;
        public EventHandler RealtimeStarted;

        /// <summary>
        /// Clears everything for the active document when a view model can be obtained for it;
        /// otherwise it does nothing.
        /// </summary>
        public void ClearAllHighlights()
        {
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    var vm = GetAnalysisViewModel();
                    if (vm != null)
                    {
                        ClearAllHighlights(vm, activeDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Full teardown for one document: clear the model, stop realtime (which hides the pane
        /// under the old UI), disable selection tracking, then remove the pane.
        /// </summary>
        private void ClearAllHighlights(AnalysisViewModel vm, ManagedDocument doc)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));
            if (doc == null) throw new ArgumentNullException(nameof(doc));

            vm.ClearAll();
            StopRealtime(vm, doc);
            vm.SelectionChangeTracking = false;
            _taskPaneManager.RemoveTaskPane(GetTaskPaneKey(doc));
        }

        /// <summary>
        /// Resetting the field lets the next summary run create a new window.
        /// </summary>
        private void Summary2nWin_Closed(object sender, EventArgs e)
        {
            _summary2nWin = null;
        }

        /// <summary>
        /// Both expired and other licence problems go to the authentication flow, and the result
        /// says whether it succeeded.
        /// </summary>
        protected bool ShowLicenseProblemsDialog(bool isExpired)
        {
            return ShowWelcomeDialog();
        }

        /// <summary>
        /// The second argument is true for every host except Outlook.
        /// </summary>
        public SettingsViewModel CreateSettingsViewModel()
        {
            return new SettingsViewModel(PritenoService, !IsOutlook);
        }

        /// <summary>
        /// Modal settings window, 700 wide, with its height sized to the content.
        /// </summary>
        public void ShowSettingsDialog(SettingsViewModel settingsViewModel)
        {
            var control = new WinSettings
            {
                DataContext = settingsViewModel,
                Width = 700,
                SizeToContent = SizeToContent.Height
            };

            control.ShowDialog();
        }

        private void SelectionChangedTimer_TickChecker(object sender, EventArgs e)
        {
            SelectionChangedTimer_Tick(sender, e);
        }

        /// <summary>
        /// Called on every tick of the selection-change timer on the UI thread.
        /// </summary>
        protected abstract void SelectionChangedTimer_Tick(object sender, EventArgs e);

        /// <summary>
        /// Does nothing for a null model or when realtime is off. Otherwise it pauses checking,
        /// raises RealtimeStopped and hides the overlay. The paused state is what the pane-shown
        /// handler resumes.
        /// </summary>
        public void PauseRealtime(AnalysisViewModel vm, ManagedDocument activeDoc)
        {
            if (vm == null)
            {
                return;
            }
            if (vm.RealtimeEnabled)
            {
                vm.PauseRealtimeChecking();
                RealtimeStopped?.Invoke(this, null);
                _taskPaneManager.HighlightsOverlayByDocument(GetTaskPaneKey(activeDoc))?.Hide();
            }
        }

        /// <summary>
        /// Always turns off selection tracking. The overlay is hidden here only when realtime is
        /// off; with realtime on, PauseRealtime hides it.
        /// </summary>
        public void PauseSidebar(AnalysisViewModel vm, ManagedDocument activeDoc)
        {
            if (vm == null)
            {
                return;
            }

            vm.SelectionChangeTracking = false;
            if (!vm.RealtimeEnabled)
            {
                _taskPaneManager.HighlightsOverlayByDocument(GetTaskPaneKey(activeDoc))?.Hide();
            }
        }

        /// <summary>
        /// Restarts tracking and redraws the overlay only for sidebar results, meaning realtime is
        /// off and an earlier analysis left tags.
        /// </summary>
        public void StartSidebar(AnalysisViewModel vm, ManagedDocument activeDoc)
        {
            if (vm == null)
            {
                return;
            }

            if (!vm.RealtimeEnabled && vm.SdkTags != null && vm.SdkTags.Any()) // in WhatsNewMode SdkTags will be null
            {
                vm.SelectionChangeTracking = true;
                _taskPaneManager.HighlightsOverlayByDocument(GetTaskPaneKey(activeDoc))?.ForceRedrawAndShow();
            }
        }

        /// <summary>
        /// Under the new UI it always stops. Otherwise it stops only when realtime is enabled or
        /// paused. Stopping disables tracking and stops the checker, and the pane is hidden unless
        /// newUI is passed. DoActionCommon passes the experiment flag; the other callers use the
        /// default, so they hide the pane.
        /// </summary>
        public void StopRealtime(AnalysisViewModel vm, ManagedDocument activeDoc, bool newUI = false)
        {
            if (vm == null)
            {
                return;
            }

            if (Experiments.UseNewUI || (vm.RealtimeEnabled || vm.RealtimePaused))
            {
                vm.SelectionChangeTracking = false;
                vm.StopRealtimeChecking();

                if (!newUI)
                {
                    _taskPaneManager.HideTaskPane(GetTaskPaneKey(activeDoc), activeDoc);
                }

                RealtimeStopped?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Authentication comes first. A paused checker is resumed; otherwise a new one is started
        /// over a document wrapper and waited on synchronously, which blocks the calling thread. On
        /// success it makes sure a pane exists, shows it, redraws the overlay and turns on
        /// tracking. If the model has no document, those steps are skipped but true is still
        /// returned and RealtimeStarted still fires.
        /// </summary>
        public bool StartRealtime(AnalysisViewModel vm)
        {
            if (!AuthenticateUser())
            {
                return false;
            }
            using (var activeDoc = vm.GetDocument())
            {
                if (activeDoc != null)
                {
                    _taskPaneManager.HighlightsOverlayByDocument(GetTaskPaneKey(activeDoc))?.UnHide();

                    bool result = false;
                    if (vm.RealtimePaused)
                    {
                        vm.ResumeRealtimeChecking();
                        result = true;
                    }
                    else
                    {
                        var doc = vm.GetDocument();
                        // The wrapper reads IgnoredTags through a lambda, so later ignore changes
                        // are seen without building a new wrapper.
                        var wrapper = new WordDocumentWrapper(doc, GetOfficeWindowForDocument(), () => vm.IgnoredTags, IsOutlook);
                        result = vm.StartRealtimeChecking(wrapper).GetAwaiter().GetResult();
                    }

                    if (!result)
                    {
                        return false;
                    }

                    CanScrollIntoView();
                    if (!_taskPaneManager.HasTaskAnalysisPane(GetTaskPaneKey(activeDoc)))
                    {
                        var window = GetOfficeWindowForDocumentInternal();
                        _taskPaneManager.AddAnalysisTaskPane(vm, GetTaskPaneKey(activeDoc), window, GetTaskPaneParent(window));
                    }
                    _taskPaneManager.ShowAnalysisTaskPane(vm, GetTaskPaneKey(activeDoc));
                    _taskPaneManager.HighlightsOverlayByDocument(GetTaskPaneKey(activeDoc))?.ForceRedrawAndShow();

                    vm.SelectionChangeTracking = true;
                }
            }
            RealtimeStarted?.Invoke(this, null);
            return true; //AA-3418
        }

        /// <summary>
        /// Used to restart the realtime checker after the doc is saved.
        /// </summary>
        /// <returns></returns>
        public bool StartRealtime()
        {
            // Returns false when there is no active document or realtime is already enabled;
            // otherwise the result comes from StartRealtime(vm).
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    var vm = GetAnalysisViewModel(activeDoc);
                    if (!vm.RealtimeEnabled)
                    {
                        return StartRealtime(vm);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Saves ignore and document-type data only for documents that already have an analysis
        /// pane, so saving an unrelated document creates nothing.
        /// </summary>
        public void DocumentAfterSave(Document doc)
        {
            var managedDoc = new ManagedDocument(doc, false, "");
            if (!_taskPaneManager.HasTaskAnalysisPane(GetTaskPaneKey(managedDoc)))
            {
                return;
            }

            SaveIgnoreData(doc);
            SaveDocumentTypeData(doc);
        }

        /// <summary>
        /// Ignore data is saved only when Word reports no unsaved changes. Unlike DocumentAfterSave
        /// there is no pane check, so GetAnalysisViewModel may build a model and pane here.
        /// </summary>
        public void BeforeDocumentClose(Document doc)
        {
            if (doc.Saved)
            {
                SaveIgnoreData(doc);
            }
        }

        /// <summary>
        /// Computing the key can throw InvalidComObjectException once the COM document has been
        /// released. In that case panes whose documents are gone are swept, and RealtimeStopped is
        /// raised so listeners still learn that checking ended. Otherwise realtime is stopped and
        /// the document's pane is removed by key.
        /// </summary>
        public void DocumentShutdown(Document doc)
        {
            var managedDoc = new ManagedDocument(doc, false, "");
            bool keyObtainedSafely = true; //WA-21840. Checking for managedDoc.FullName will crash
            try
            {
                var taskPaneKey = GetTaskPaneKey(managedDoc);
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
                keyObtainedSafely = false;
            }

            if(keyObtainedSafely)
            {
                StopRealtime(TryGetAnalysisViewModel(managedDoc), managedDoc);
                _taskPaneManager.RemoveTaskPane(GetTaskPaneKey(managedDoc));
            }
            else
            {
                RemoveOrphanedTaskPanes();
                RealtimeStopped?.Invoke(this, null);
            }
        }

        /// <summary>
        /// The wrapper created here is disposed after the save. Getting the model may create one
        /// and its pane if the document has none.
        /// </summary>
        private void SaveIgnoreData(Document doc)
        {
            var managedDoc = new ManagedDocument(doc, true, "");
            using (managedDoc)
            {
                var vm = GetAnalysisViewModel(managedDoc);
                if (vm != null)
                {
                    vm.SaveIgnoreData(managedDoc);
                }
            }
        }

        private void SaveDocumentTypeData(Document doc)
        {
            var managedDoc = new ManagedDocument(doc, true, "");
            using (managedDoc)
            {
                var vm = GetAnalysisViewModel(managedDoc);
                if (vm != null)
                {
                    vm.SaveDocumentTypeData(managedDoc);
                }
            }
        }

        /// <summary>
        /// A static field, so one word-cloud window is shared by every AddInBase instance with the
        /// same TTaskPaneKey.
        /// </summary>
        private static BrideDor.Views.WordCloud.WinWordCloud _winWordCloud = null;

        /// <summary>
        /// Reads the whole text once to pick the language (UK English to ENUK, US English to ENUS,
        /// otherwise AUTO) and to check its size. It asks before analysing large text, reuses or
        /// creates the single word-cloud window, and triggers a regeneration.
        /// </summary>
        public void RunWordCloud()
        {
            String text;
            String predominantLanguage;
            using (var wholeText = GetAllText(true))
            {
                text = wholeText?.Text;
                predominantLanguage = wholeText?.PredominantLanguage;
            }

            var language = TelroRia.SDK.Model.WordCloudRequest.LanguageEnum.AUTO;
            if (LanguageUtils.IsLanguageEnUk(predominantLanguage ?? ""))
            {
                language = TelroRia.SDK.Model.WordCloudRequest.LanguageEnum.ENUK;
            }
            else if (LanguageUtils.IsLanguageEnUs(predominantLanguage ?? ""))
            {
                language = TelroRia.SDK.Model.WordCloudRequest.LanguageEnum.ENUS;
            }
            else
            {
                language = TelroRia.SDK.Model.WordCloudRequest.LanguageEnum.AUTO;
            }

            if ((text ?? string.Empty).Length > PritenoSettings.AnalysisTextLengthThreshold)
            {
                var content = new ContentDialog
                {
                    Title = AppStrings.Continue_with_large_text,
                    Content = AppStrings.You_have_chosen_to_analyze_a_large_amount_of_text,
                    PrimaryButtonText = "Yes",
                    SecondaryButtonText = "No"
                };
                var res = content.ShowDialog();
                // Anything other than Yes, including closing the dialog, aborts.
                if (res != true)
                {
                    return;
                }
            }

            WordCloudSettingsViewModel vm = null;
            //SingletonWindow
            if (AddInBase<TTaskPaneKey>._winWordCloud == null)
            {
                AddInBase<TTaskPaneKey>._winWordCloud = new WinWordCloud();
                AddInBase<TTaskPaneKey>._winWordCloud.Width = 800;
                AddInBase<TTaskPaneKey>._winWordCloud.Height = 600;
                AddInBase<TTaskPaneKey>._winWordCloud.MinWidth = 300;
                AddInBase<TTaskPaneKey>._winWordCloud.MinHeight = 300;
                vm = new WordCloudSettingsViewModel();
                AddInBase<TTaskPaneKey>._winWordCloud.Closed += WinWordCloud_Closed;
            }
            else
            {
                // An open window keeps its view model; if that model is busy the request is
                // dropped, so a regeneration in progress isn't restarted.
                vm = AddInBase<TTaskPaneKey>._winWordCloud.DataContext as WordCloudSettingsViewModel;
                if (vm.IsBusy)
                {
                    return;
                }
            }
            vm.Language = language;
            // Evaluated when the cloud regenerates, not now. It reads the active document at that
            // moment in the current selection mode and returns an empty string when no document is
            // open.
            vm.GetDocText = () =>
            {
                using (var activeDoc = GetActiveDoc())
                {
                    if (activeDoc != null)
                    {
                        var selectionMode = WordUtils.GetSelectionMode(activeDoc);
                        using (var selectionWrapper = GetSelectionWrapper(activeDoc, null, selectionMode, CancellationToken.None))
                        {
                            using (var allText = selectionWrapper.GetText())
                            {
                                return allText.Text;
                            }
                        }
                    }
                }

                return String.Empty;
            };
            AddInBase<TTaskPaneKey>._winWordCloud.DataContext = vm;
            AddInBase<TTaskPaneKey>._winWordCloud.Show();
            AddInBase<TTaskPaneKey>._winWordCloud.Focus();
            vm.CmdRegenerate.Execute(null);
        }

        /// <summary>
        /// Resetting the static field lets the next call build a new window.
        /// </summary>
        private void WinWordCloud_Closed(object sender, EventArgs e)
        {
            _winWordCloud = null;
        }

        public virtual void RemoveOrphanedTaskPanes()
        {
            _taskPaneManager.RemoveOrphanedTaskPanes();
        }

        public void HideTaskPane(ManagedDocument doc)
        {          
            _taskPaneManager.HideTaskPane(GetTaskPaneKey(doc),  doc);
        }

        /// <summary>
        /// Returns the window of the active document's pane, or null when no document is open or it
        /// has no pane yet. GetOfficeWindowForDocumentInternal is the pane-independent lookup.
        /// </summary>
        public virtual IOverlaidWindow GetOfficeWindowForDocument()
        {
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    return _taskPaneManager.GetTaskAnalysisPane(GetTaskPaneKey(activeDoc))?.Window;
                }
            }

            return null;
        }

        public bool IsOverlayVisible(ManagedDocument docValue)
        {
            // False when there is no manager, no overlay for the document, or the overlay is
            // hidden.
            var result = _taskPaneManager?.HighlightsOverlayByDocument(GetTaskPaneKey(docValue))?.IsVisible ?? false;
            return result;
        }

        public void HideOverlay(ManagedDocument docValue)
        {
            _taskPaneManager?.HighlightsOverlayByDocument(GetTaskPaneKey(docValue))?.Hide();
        }

        public void UnHideOverlay(ManagedDocument docValue,  AnalysisViewModel vm)
        {
            // Gated on selection tracking so an overlay that was paused or stopped stays hidden.
            if (vm.SelectionChangeTracking == false)
            {
                // Not enabled to actively detect selection change.
                return;
            }
            _taskPaneManager?.HighlightsOverlayByDocument(GetTaskPaneKey(docValue))?.UnHide();
        }

        public void ForceRedrawDebounced(ManagedDocument docValue,  AnalysisViewModel vm)
        {
            if (vm.SelectionChangeTracking == false)
            {
                // Not enabled to actively detect selection change.
                return;
            }
            _taskPaneManager?.HighlightsOverlayByDocument(GetTaskPaneKey(docValue))?.ForceRedrawDebounced();
        }

        /// <summary>
        /// Only the main text story is handled. When the selection is a caret (Start equals End),
        /// the model's current position is moved there and the pane's control is told which tag is
        /// at that spot. Ranged selections are ignored. Getting the model here may create one and
        /// its pane.
        /// </summary>
        public void Application_WindowSelectionChange(ManagedSelection sel1)
        {
            var sel = sel1;
            if (sel.StoryType != WdStoryType.wdMainTextStory)
            {
                // Task pane does not apply to text box, comment etc.
                return;
            }
            try
            {
                using (var doc = sel.Document)
                {
                    var vm = GetAnalysisViewModel(doc);

                    if (vm != null)
                    {
                        // Update flagged items panel.
                        if (sel.Start == sel.End)
                        {
                            using (var range = sel.Range)
                            {
                                var tDocTagViewModel = vm.SetCurrentPosition(new WordRange(range, true));
                                var pane = _taskPaneManager.GetTaskAnalysisPane(GetTaskPaneKey(doc));
                                if (pane != null && pane.Pane.Control.HasChildren)
                                {
                                    var host = (ElementHost) pane.Pane.Control.Controls[0];
                                    var control = host.Child as Views.TaskPaneControls.TaskPaneControl;
                                    control?.OnTagSelected(tDocTagViewModel);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalExceptionHandler.LogError(e);
            }
        }

        public void ToggleRealtime()
        {
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc == null)
                {
                    return;
                }
                var model1 = GetAnalysisViewModel(activeDoc);

                // The new UI treats a visible pane as "on"; the old UI uses the model's realtime
                // flag. Turning off goes through StopRealtime with its default arguments, so the
                // pane is hidden.
                if (Experiments.UseNewUI ? IsActiveDocHasTaskPane() : model1.RealtimeEnabled)
                {
                    StopRealtime(model1, activeDoc);
                }
                else
                {
                    StartRealtime(model1);

                    if (Experiments.UseNewUI)
                    {
                        // After starting, the new UI resets the pane identified by the model's
                        // token.
                        Messenger.Default.Send(new ResetTaskPaneMessage { Token = model1.Token });
                    }
                }
            }
        }

        /// <summary>
        /// True only when the active document has a pane and that pane is currently visible.
        /// </summary>
        public bool IsActiveDocHasTaskPane()
        {
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc == null)
                {
                    return false;
                }

                var pane = _taskPaneManager.GetTaskAnalysisPane(GetTaskPaneKey(activeDoc));
                if (pane != null)
                {
                    return pane.Pane.Visible;
                }
            }

            return false;
        }

        /// <summary>
        /// Useful for keyboard shortcuts
        /// </summary>
        public void CloseCurrent()
        {
            using (var activeDoc = GetActiveDoc())
            {
                if (activeDoc != null)
                {
                    _taskPaneManager.HighlightsOverlayByDocument(GetTaskPaneKey(activeDoc))?.Dispose();
                    _taskPaneManager.HideTaskPane(GetTaskPaneKey(activeDoc), activeDoc);
                    _taskPaneManager.RemoveTaskPane(GetTaskPaneKey(activeDoc));
                }
            }
        }

        /// <summary>
        /// Unregisters from the messenger and the licence event and disposes the timer. For each
        /// pane it stops the realtime checker before disposing the model, pane and overlay, then
        /// disposes the manager itself.
        /// </summary>
        public virtual void Dispose()
        {
            Messenger.Default.Unregister(this);
            BrideDor.License.LicenseService.LicenseStatusChanged -= RaiseLicenseChange;

            _selectionChangedTimer?.Dispose();

            foreach (var taskPane in _taskPaneManager.GetTaskPanes())
            {
                taskPane.Model?.StopRealtimeChecking();
                taskPane.Model?.Dispose();
                taskPane.Pane?.Dispose();
                taskPane.Overlay?.Dispose();
            }

            _taskPaneManager.Dispose();
        }

        private bool ShowWelcomeDialog()
        {
            // A null result from the authenticator counts as failure.
            var result = PRITENOOnboarding.Authenticator.Current.AuthenticateUser();
            return result == true;
        }

        protected abstract bool CanScrollIntoView();

        protected abstract bool IsOutlook { get; }

        /// <summary>
        /// Shown once on a successful first run; closing the dialog without a choice gives false.
        /// </summary>
        private bool ShowEnableRealTimeCheckingDialog()
        {
            var dlg = new EnableRealTimeCheckingView(CanScrollIntoView());
            var dlgResult = dlg.ShowDialog();
            return dlgResult.GetValueOrDefault();
        }

        /// <summary>
        /// A static, mutable flag shared by all instances with the same TTaskPaneKey.
        /// </summary>
        public static bool ShowRealtime = true;

        /// <summary>
        /// Closes the summary window if one is open; its Closed handler then resets the field.
        /// </summary>
        private void CloseSummary2n(object s, EventArgs e)
        {
            _summary2nWin?.Close();
        }

        protected abstract IOverlaidWindow GetOfficeWindowForDocumentInternal();

        /// <summary>
        /// Passed to each new AnalysisViewModel as its redraw callback. It looks up the overlay of
        /// whichever document is active when it is called and asks for a debounced redraw.
        /// </summary>
        private void ForceRedraw()
        {
            using (var activeDoc = GetActiveDoc())
            {
                _taskPaneManager.HighlightsOverlayByDocument(GetTaskPaneKey(activeDoc))?.ForceRedrawDebounced();
            }
        }

        /// <summary>
        /// Returns the text of the active document in its current selection mode, or an empty
        /// string when no document is open.
        /// </summary>
        private string GetText()
        {
            using (var doc = GetActiveDoc())
            {
                if (doc != null)
                {
                    var selectionMode = WordUtils.GetSelectionMode(doc);
                    using (var selectionWrapper = GetSelectionWrapper(doc, null, selectionMode, CancellationToken.None))
                    {
                        using (var allText = selectionWrapper.GetText())
                        {
                            return allText.Text;
                        }
                    }
                }
            }

            return String.Empty;
        }

        private readonly BrideDor.Utils.IDialogOwnerProvider _dialogOwnerProvider;

        /// <summary>
        /// Owns every pane, model and overlay, keyed by GetTaskPaneKey; Dispose disposes it last.
        /// </summary>
        protected TaskPaneManager<TTaskPaneKey> _taskPaneManager;

        /// <summary>
        /// Pane width is read from and written to the user's settings by each host subclass.
        /// </summary>
        public abstract int GetTaskPaneWidth(UserSettings userSettings);
        public abstract void SetTaskPaneWidth(UserSettings userSettings, int value);
    }
}

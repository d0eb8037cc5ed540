/*
 * Runs writing analysis for one Word document window. It builds a task pane with its view model,
 * overlay and rephrase helper, runs reports on the document text, and starts, pauses and stops
 * real-time checking. Ribbon actions enter through DoAction. A report either opens its own window,
 * which posts the text to a web API and loads the reply, or runs DoActionCommon, which analyzes
 * the selection and shows highlights in the pane. The pane, its model and the report-window fields
 * are shared state, so callbacks re-check null or disposal because they can run later. Dispose
 * unhooks global subscriptions and removes the pane.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using ManagedOffice;
using Microsoft.Office.Tools;
using BrideDor;
using BrideDor.ApplicationShared;
using BrideDor.Messages;
using BrideDor.Rephrase;
using BrideDor.Resources;
using BrideDor.Spark;
using BrideDor.SmartTemplate;
using BrideDor.ViewModels.AACommon;
using BrideDor.ViewModels.SummaryReport;
using BrideDor.ViewModels.WordCloud.SettingsWordCloud;
using BrideDor.Views;
using BrideDor.Views.Controls;
using BrideDor.Views.Onboarding;
using BrideDor.Views.WordCloud;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using log4net.Core;
using MelmeFen;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.Utils;
using MelmeFen.ViewModels;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.TextPositionMaps;
using MelmeFen.ViewModels.Tags;
using MelmeFen.Office;
using MelmeFen.WordHighlights;
using PRITENOOfficeMonitor;
using PRITENOTextObjectModel;
using PRITENOUtils.Common.MainRibbonMnu;
using PRITENOUtils.Settings;
using Word = Microsoft.Office.Interop.Word;
using System.Linq;
using BrideDor.PwaService;
using TelroRia.SDK.Api;
using TelroRia.SDK.Model;
using BrideDor.ViewModels;
using BrideDor.ViewModels.WordCloud;
using BrideDor.ViewModels.Goals;
using TelroRia.SDK.Client;
using BrideDor.Experimental;
using BrideDor.Views.PwaReports.Summary;


namespace MiviDor
{
    internal partial class WordAnalysisManager: IDisposable, ITaskPaneSettings
    {
        /// <summary>
        /// The document window this manager serves; the constructor rejects null and reads the
        /// document and window from it.
        /// </summary>
        private readonly DocumentWindow _docWin;
        /// <summary>
        /// Shared pane manager; its visibility event also fires for other windows' panes, which is
        /// why OnTaskPaneVisibilityChanged filters by model.
        /// </summary>
        private readonly TaskPaneManager _taskPaneManager;

        /// <summary>
        /// Instantiates the task pane (and the top-level objects that go with it) if not already done.
        /// </summary>
        private void EnsureTaskPane()
        {
            if (_taskPane == null)
            {
                _taskPane = CreateTaskPane();
            }

            if (SparkContinueManager.IsFeatureEnabled)
            {
                // Trigger the spark continue instantiation after the highlight window is created.
                _taskPane.Overlay.RunOnHighlightWindowCreated(EnsureSparkContinueManager);
            }
        }

        /// <summary>
        /// Order matters: the view model needs the native window, AddTaskPane joins pane, model and
        /// window into the returned wrapper, and the rephrase manager needs that wrapper's overlay,
        /// so it can only be built last.
        /// </summary>
        private OurCustomTaskPane CreateTaskPane()
        {
            CustomTaskPane pane = _taskPaneManager.CreateTaskPane(_window);

            IOverlaidWindow nativeWindow = CreateNativeWindow();
            AnalysisViewModel vm = CreateAnalysisViewModel(nativeWindow);
            var taskPane = _taskPaneManager.AddTaskPane(pane, vm, nativeWindow);

            _rephraseManager = new RephraseManager(ManagedApplication.Current, vm, taskPane.Overlay, null);
            _taskPaneManager.TaskPaneVisibilityChanged += OnTaskPaneVisibilityChanged;
            return taskPane;
        }

        /// <summary>
        /// The redraw callback reads the _taskPane field, not a local, so it only works once
        /// CreateTaskPane has returned and the field is assigned; the null-conditional covers an
        /// overlay that is not yet present.
        /// </summary>
        private AnalysisViewModel CreateAnalysisViewModel(IOverlaidWindow window)
        {
            var vm = new AnalysisViewModel(
                PwaSettings.Instance, 
                AddIn.PwaService, 
                () =>
                {
                    _taskPane.Overlay?.ForceRedrawDebounced();
                }, 
                window, 
                true, 
                false, 
                _doc.FullName, 
                "Microsoft Word");

            // Each change to the document type data is written back to the document at once, so it
            // stays with the file.
            vm.DocumentTypeDataChanged += (a, b) => vm.SaveDocumentTypeData(_doc);
            // The new UI runs the report inside the view model. The old UI sends it back through
            // DoAction with the enum's default value and the report names as the tag, taking the
            // same path as a ribbon click from the real-time sidebar.
            vm.RequestViewReport += (s, e) =>
            {
                if (Experiments.UseNewUI)
                {
                    vm.RunReport(e.ReportNames, e.ReportNames);
                }
                else
                {
                    DoAction(default(MainRibbonMnu.EnumMainRibbonActions), null, e.ReportNames,
                        ProductMetricsLocation.RealtimeSidebarControls);
                }
            };
            vm.RequestClearAllHighlights += (a, b) => ClearAllHighlights();
            vm.RequestStartRealtime += (a, b) => StartRealtime();

            // Loads any data saved in the document only after every handler is attached, so a
            // change raised during loading is not lost.
            vm.LoadDocumentTypeData(_doc);

            return vm;
        }

        //
        // Implementation of the ITaskPaneSettings interface
        //
        public int GetTaskPaneWidth(UserSettings userSettings)
        {
            return userSettings.TaskPaneWordWidth;
        }
                 
        public void SetTaskPaneWidth(UserSettings userSettings, int value)
        {
            userSettings.TaskPaneWordWidth = value;
        }

        /// <summary>
        /// Showing the pane resumes paused real-time checking and restores the sidebar. Hiding it
        /// pauses real-time checking and selection tracking, so a hidden pane does no background
        /// work. The overlay's tags follow the pane's visibility in both cases.
        /// </summary>
        private void OnTaskPaneVisibilityChanged(object sender, TaskPaneVisibilityChangedEventArgs e)
        {
            // The pane manager is shared, so events for other documents arrive here too; identity
            // with this manager's model is the only filter.
            if (!ReferenceEquals(e.Model, VM))
            {
                // Visibility changed on a different task pane for a different window
                return;
            }

            if (e.IsVisible)
            {
                if (VM.RealtimePaused)
                {
                    StartRealtime();
                }

                StartSidebar();
            }
            else
            {
                if (VM.RealtimeEnabled)
                {
                    PauseRealtime();
                }

                PauseSidebar();
            }

            if (_taskPane.Overlay != null)
            {
                _taskPane.Overlay.ShowTags = e.IsVisible;
            }
        }


        /// <summary>
        /// Returns false only when authentication fails, and true otherwise, even when the report
        /// later shows no-text or error dialogs. EnsureTaskPane runs before authentication so the
        /// pane exists for the later steps.
        /// </summary>
        public bool DoAction(MainRibbonMnu.EnumMainRibbonActions action, String actionLabel, String tag,
            ProductMetricsLocation location, bool refresh = false, string token = null)
        {
            EnsureTaskPane();

            if (!AddIn.AuthenticateUser())
            {
                return false;
            }

            // Word-cloud runs are not tracked here; every other action logs a "Run Report" event
            // with the tag as its report name.
            if (action != MainRibbonMnu.EnumMainRibbonActions.WORD_CLOUD)
            {
                AppInsights.TrackEvent(
                    ProductMetricsType.Ribbon, 
                    "Run Report", 
                    location, 
                    properties: new Dictionary<string, string>
                    {
                        ["report"] = tag
                    });
            }

            // Any action other than the four below counts as unhandled and goes to the in-pane
            // analysis path, where tag names the reports to run.
            var handled = false;

            //* Call corresponding implementation
            switch (action)
            {
                case MainRibbonMnu.EnumMainRibbonActions.DOWRITE_SUMMARY:
                    RunSummaryReport(actionLabel);
                    handled = true;
                    break;
                case MainRibbonMnu.EnumMainRibbonActions.CRITIQUE:
                    RunCritiqueReport();
                    handled = true;
                    break;
#pragma warning disable CS0618 // Type or member is obsolete
                case MainRibbonMnu.EnumMainRibbonActions.INSPIRATION_SKETCH:
#pragma warning restore CS0618 // Type or member is obsolete
                    RunInspirationReport(tag);
                    handled = true;
                    break;
                case MainRibbonMnu.EnumMainRibbonActions.WORD_CLOUD:
                    RunWordCloud();
                    handled = true;
                    break;
            }

            // In-pane analysis: cancel any run still going, give this run a fresh cancellation
            // source, and run DoActionCommon either on the task runner (new UI) or under a spinner
            // tied to that source (old UI).
            if (!handled)
            {
                if (Experiments.UseNewUI)
                {
                    Messenger.Default.Send(new ShowReportSidebarMessage(), token);
                }

                var window = _taskPane.Window;
                var vm = _taskPane.Model;

                // Setup how to run the report and the command to cancel it
                vm.CurrentRegenState?.Cts.Cancel(false);
                // Each run gets its own RegenState; cancelling it clears all highlights through
                // the handler below, which also hides the pane.
                vm.CurrentRegenState = new RegenState 
                    { Cts = new CancellationTokenSource() };
                vm.CurrentRegenState.EvCancelled += (a, b) =>
                {
                    ClearAllHighlights();
                };

                // The spinner is parented to the pane's window handle; its progress callback does
                // nothing.
                SpinnerProgress progress = new SpinnerProgress(window.GetHwnd(), v => { });

                // Marks runs that came from the sidebar controls, as the RequestViewReport handler
                // does; the flag is passed on to Analyze.
                var initiatedFromRealtime = location == ProductMetricsLocation.RealtimeSidebarControls;
            
                if (Experiments.UseNewUI)
                {
                    TaskRunner.Instance.BeginInvoke(async () =>
                    {
                        // This call changes some UI elements, needs awaiting.
                        await DoActionCommon(tag, progress, initiatedFromRealtime);

                        // Task Pane has been created, all good, send message to gray out options
                        Messenger.Default.Send(new RunReportMessage
                        {
                            Status = RunReportStatus.Success,
                            Refresh = refresh,
                            Token = token,
                        });

                    }, false);
                }
                else
                {
                    progress.Execute(async () =>
                        {
                            // This call changes some UI elements, needs awaiting.
                            await DoActionCommon(tag, progress, initiatedFromRealtime);
                        }, 
                        vm.CurrentRegenState.Cts);
                }

                // Set as soon as the run is scheduled, before the async analysis completes;
                // DoActionCommon sets it again on success.
                vm.SelectionChangeTracking = true;
            }

            return true;
        }

        /// <summary>
        /// Handler for the Summary and 2nd Opinion Report
        /// </summary>
        private void RunSummaryReport(String actionLabel)
        {
            EnsureTaskPane();

            string text;
            using (var fullText = GetAllText(true))
            {
                text = fullText?.Text ?? string.Empty;
            }

            if (string.IsNullOrEmpty(text.Trim()))
            {
                NoTextCancelMsg();
                return;
            }

            DoSummary2n(actionLabel);
        }

        /// <summary>
        /// Async void, so the caller cannot await it; all failures are caught and logged below.
        /// Only one summary window is kept in _summary2nWin, and a second request while that
        /// window's model is busy returns without effect.
        /// </summary>
        private async void DoSummary2n(String actionLabel,
            IProgress progress = null, CancellationToken ct = default)
        {
            try
            {
                progress?.UpdateStatus(AppStrings.AnalysisViewModel_Analyze_Loading_Text, 0, 0);

                TelroRia.SDK.Model.SummaryAnalysisResponse response2;
                SummaryReportViewModel vm;
                // The text is read again here with the full (not check-only) option, and the
                // predominant language of the same map picks the API language.
                using (var selWrapper = GetAllText(false, progress, ct))
                {
                    var text = selWrapper?.Text;

                    var language = GetApiLanguage(selWrapper?.PredominantLanguage);

                    var api = PwaApiFactory.SummaryApi();

                    var reports = new List<TelroRia.SDK.Model.TextFormatting>();
                    // A fixed set of analysis settings, sent unchanged with every summary request.
                    var settings = new TelroRia.SDK.Model.AnalysisSettings(
                        11, 18, 30, 25, 40, 3, 15.0, 4.0, 2.0, 30.0, 0.0, 0.6, 6.0);

                    var vmMain = _taskPane.Model;
                    var request = new TelroRia.SDK.Model.SummaryAnalysisRequest(
                        text,
                        reports,
                        settings,
                        null, // No need to include Html Output
                        null, // No need to include Documentwide analysis
                        true,
                        null, // Should not include corrected text for now
                        null, // Should not ignore anything
                        vmMain?.WritingStyle,
                        vmMain?.DocumentType?.Id,
                        language);

                    vm = null;
                    if (_summary2nWin != null)
                    {
                        // Closing the window if it is open cancels the previous report
                        // For now, we cancel immediately, later we can do somthing more fancy
                        _summary2nWin.Close();
                    }

                    // Close raises Closed, whose handler clears the field. If it is cleared by now
                    // a new window is built and shown; otherwise the open window's model is
                    // reused.
                    if (_summary2nWin == null)
                    {
                        _summary2nWin = new WinSummaryReport(SummaryReportKind.Summary_2nd_Opinion, 
                            _taskPane.Window.GetHwnd());
                        _summary2nWin.Closed += Summary2nWin_Closed;
                        _summary2nWin.Show();
                        vm = _summary2nWin.VM;
                    }
                    else
                    {
                        vm = _summary2nWin.VM;
                        if (vm.IsBusy)
                        {
                            return;
                        }
                    }

                    vm.SetBusy();

                    // Cancelling from the report window closes it; the null-conditional covers a
                    // window already closed and cleared.
                    vm.CurrentRegenState.EvCancelled += (a, b) =>
                    {
                        _summary2nWin?.Close();
                    };
                    try
                    {
                        // WithUIContext resumes on the UI context, so the checks and window fields
                        // below are touched on the UI thread.
                        response2 = await api.PostAsync(request)
                            .WithUIContext();

                        // Cancelled while waiting for web request
                        if (vm.CurrentRegenState.IsCancelled || _summary2nWin == null)
                        {
                            return;
                        }

                        // Loading is queued on the task runner rather than done in this
                        // continuation.
                        TaskRunner.Instance.BeginInvoke(() => vm.LoadReportData(response2.Text), true);
                    }
                    catch (ApiException e)
                    {
                        // On an API error the window is closed and the field cleared at once, so
                        // the next request starts with a new window.
                        _summary2nWin?.Close();
                        _summary2nWin = null;

                        if (e.ErrorCode == 401) // unauthorized
                        {
                            // Important to NOT wait for this; otherwise we deadlock because it is waiting for us to exit.
                            TaskRunner.Instance.BeginInvoke(() =>
                            {
                                AddIn.OnLoginRequested();
                            }, false);
                            return;
                        }

                        GlobalExceptionHandler.LogError(e);
                    }
                    finally
                    {
                        // Runs on every exit from the inner try, including the early returns, so
                        // the model never stays busy.
                        vm.IsBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Outer catch for errors outside the API call, such as reading text or building
                // the window; because the method is async void, anything not caught here would
                // escape to the synchronization context.
                GlobalExceptionHandler.LogError(ex);
            }
        }

        /// <summary>
        /// UK is tested before US, and anything else, null included, maps to undefined. The same
        /// mapping serves the summary, critique and inspiration requests.
        /// </summary>
        private static ApiLanguageEnum GetApiLanguage(string docPredominantLanguage)
        {
            if (LanguageUtils.IsLanguageEnUk(docPredominantLanguage))
            {
                return ApiLanguageEnum.eLangEnUk;
            }

            if (LanguageUtils.IsLanguageEnUs(docPredominantLanguage))
            {
                return ApiLanguageEnum.eLangEnUs;
            }

            return ApiLanguageEnum.eLangUndefined;
        }

        /// <summary>
        /// Clearing the field on close lets DoSummary2n tell an open window from a closed one.
        /// </summary>
        private void Summary2nWin_Closed(object sender, EventArgs e)
        {
            _summary2nWin = null;
        }


        /// <summary>
        /// Handler for the contextual report
        /// </summary>
        private void RunCritiqueReport()
        {
            EnsureTaskPane();

            string text;
            using (var fullText = GetAllText(true))
            {
                text = fullText?.Text;
            }

            // Check for empty Text
            if (string.IsNullOrWhiteSpace(text))
            {
                NoTextCancelMsg();
                return;
            }

            DoCritique();
        }

        /// <summary>
        /// Unlike the summary, any open critique window is closed and replaced on every run, with
        /// no busy check. The response's HTML, not its plain text, is loaded into the window.
        /// </summary>
        private async Task DoCritique()
        {
            try
            {
                CritiqueAnalysisResponse response;
                CritiqueAnalysisRequest request;
                using (var selWrapper = GetAllText(false))
                {
                    var text = selWrapper?.Text;
                    ApiLanguageEnum language = GetApiLanguage(selWrapper?.PredominantLanguage);

                    var api = PwaApiFactory.CritiqueApi();

                    var vmMain = _taskPane.Model;
                    request = new TelroRia.SDK.Model.CritiqueAnalysisRequest(
                        text,
                        true,
                        style: vmMain?.WritingStyle,
                        doctype: vmMain?.DocumentType?.Id,
                        language: language);

                    _critiqueWin?.Close();
                    _critiqueWin = new WinSummaryReport(SummaryReportKind.Sentences_To_Replace, _taskPane.Window.GetHwnd());
                    // The closed handler clears the field so later checks see no window; this
                    // covers the user closing it as well as the code.
                    _critiqueWin.Closed += (a, b) => _critiqueWin = null;
                    _critiqueWin.Show();

                    var vm = _critiqueWin.VM;
                    vm.SetBusy();

                    vm.CurrentRegenState.EvCancelled += (a, b) =>
                    {
                        _critiqueWin?.Close();
                    };
                    try
                    {
                        response = await api.PostAsync(request)
                            .WithUIContext();

                        // Cancelled while waiting for web request
                        if (vm.CurrentRegenState.IsCancelled || _critiqueWin == null)
                        {
                            return;
                        }

                        TaskRunner.Instance.BeginInvoke(() => vm.LoadReportData(response.Html), true);
                    }
                    catch (ApiException e)
                    {
                        _critiqueWin?.Close();
                        _critiqueWin = null;

                        if (e.ErrorCode == 401) // unauthorized
                        {
                            // Important to NOT wait for this; otherwise we deadlock because it is waiting for us to exit.
                            TaskRunner.Instance.BeginInvoke(() =>
                            {
                                AddIn.OnLoginRequested();
                            }, false);
                            return;
                        }

                        GlobalExceptionHandler.LogError(e);
                    }
                    finally
                    {
                        vm.IsBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
            }
        }

        /// <summary>
        /// inspirationMode is the tag from DoAction and is passed through as the request's mode
        /// string.
        /// </summary>
        private void RunInspirationReport(string inspirationMode)
        {
            EnsureTaskPane();

            string text;
            using (var fullText = GetAllText(true))
            {
                text = fullText?.Text;
            }

            //* Check for empty Text
            if (string.IsNullOrWhiteSpace(text))
            {
                NoTextCancelMsg();
                return;
            }

            DoInspiration(inspirationMode);
        }

        /// <summary>
        /// Follows the same pattern as DoCritique: replace the window, mark it busy, post the
        /// request, and load the HTML unless it was cancelled or closed. The boolean after the mode
        /// is fixed to false.
        /// </summary>
        private async Task DoInspiration(string inspirationMode)
        {
            try
            {
                InspirationAnalysisResponse response;
                using (var selWrapper = GetAllText(false))
                {
                    var text = selWrapper?.Text;
                    ApiLanguageEnum language = GetApiLanguage(selWrapper?.PredominantLanguage);

                    var api = PwaApiFactory.InspirationApi();

                    var vmMain = _taskPane.Model;
                    var request = new TelroRia.SDK.Model.InspirationAnalysisRequest(
                        text,
                        inspirationMode,
                        false,
                        style: vmMain?.WritingStyle,
                        doctype: vmMain?.DocumentType?.Id,
                        language: language);

                    _inspirationWin?.Close();
                    _inspirationWin = new WinSummaryReport(SummaryReportKind.Inspiration, _taskPane.Window.GetHwnd());
                    _inspirationWin.Closed += (a, b) => _inspirationWin = null;
                    _inspirationWin.Show();

                    var vm = _inspirationWin.VM;
                    vm.SetBusy();

                    vm.CurrentRegenState.EvCancelled += (a, b) =>
                    {
                        _inspirationWin?.Close();
                    };
                    try
                    {
                        response = await api.PostAsync(request)
                            .WithUIContext();

                        // Cancelled while waiting for web request
                        if (vm.CurrentRegenState.IsCancelled || _inspirationWin == null)
                        {
                            return;
                        }

                        TaskRunner.Instance.BeginInvoke(() =>
                            vm.LoadReportData(response.Html), true);
                    }
                    catch (ApiException e)
                    {
                        _inspirationWin?.Close();
                        _inspirationWin = null;

                        if (e.ErrorCode == 401) // unauthorized
                        {
                            // Important to NOT wait for this; otherwise we deadlock because it is waiting for us to exit.
                            TaskRunner.Instance.BeginInvoke(() =>
                            {
                                AddIn.OnLoginRequested();
                            }, false);
                            return;
                        }

                        GlobalExceptionHandler.LogError(e);
                    }
                    finally
                    {
                        vm.IsBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
            }
        }

        protected ManagedWindow GetWindowFromDoc(ManagedDocument activeDoc)
        {
            return activeDoc?.ActiveWindow;
        }

        /// <summary>
        /// The language DoActionCommon always maps to an API language; the document's own language
        /// is not used on that path.
        /// </summary>
        const string CDefaultLanguage = "en";


        ManagedSelection GetSelectionReleasable()
        {
            return _window.Selection;
        }

        /// <summary>
        /// Works only when the selection is in the main text story; headers, notes and other
        /// stories end the run at once. A null selection is let through.
        /// </summary>
        async Task DoActionCommon(String tag, IProgress progress, bool initiatedFromRealtime)
        {
            string language = null;

            using (var pSel = GetSelectionReleasable())
            {
                if (pSel != null && pSel.StoryType != Word.WdStoryType.wdMainTextStory)
                {
                    return; //* Do nothing, we want review now to work only in the story text.
                }
            }

            using (var document = _doc)
            {
                language = CDefaultLanguage;

                var vm = _taskPane.Model;

                // Real-time checking is stopped before a full analysis. In the new UI the pane
                // stays open; in the old UI it is hidden.
                StopRealtime(Experiments.UseNewUI);

                var selMode = document.GetSelectionMode();

                var overlay = _taskPane.Overlay;
                using (var selWrapper = GetSelectionWrapper(_window, progress, selMode, vm.CurrentRegenState.Cts.Token))
                {
                    // Only in parse-all mode. Above 100 paragraphs the text is not read at all, so
                    // the empty-document dialog can only appear for shorter documents; otherwise
                    // the text is read and tested against the length threshold and for being
                    // blank.
                    if (selMode == SelectionMode.ParseAll)
                    {
                        bool needsTruncate = false;
                        bool noText = false;
                        using (var paragraphs = document.Paragraphs)
                        {
                            if (paragraphs.Count > 100)
                            {
                                needsTruncate = true;
                            }
                        }

                        if (!needsTruncate)
                        {
                            using (var textMap = GetAllText(true))
                            {
                                var doc_text = textMap?.Text ?? string.Empty;
                                needsTruncate = doc_text.Length > PwaSettings.AnalysisTextLengthThreshold;
                                noText = string.IsNullOrEmpty(doc_text.Trim());
                            }
                        }

                        if (noText)
                        {
                            NoTextCancelMsg();
                            return;
                        }
                    }

                    // Returns keyboard focus to the document window before the pane is hidden and
                    // the analysis starts.
                    using (var window = GetWindowFromDoc(document))
                    {
                        window?.SetFocus();
                    }

                    // Read again after the awaits and dialogs above; a null model ends the run
                    // without analyzing.
                    vm = _taskPane.Model;
                    if (vm == null)
                    {
                        return;
                    }

                    var taskPane = _taskPane.Pane;
                    if (taskPane != null)
                    {
                        if (!Experiments.UseNewUI)
                        {
                            _taskPaneManager.HideTaskPane(_taskPane.Pane);
                        }
                    }

                    // The default constant is what gets mapped here, so the result does not vary
                    // with the document.
                    var apiLanguage = TelroRia.SDK.Model.TextAnalysisRequest.LanguageEnum.UNDEFINED;
                    if (LanguageUtils.IsLanguageEnUk(language))
                    {
                        apiLanguage = TelroRia.SDK.Model.TextAnalysisRequest.LanguageEnum.UK;
                    }
                    else if (LanguageUtils.IsLanguageEnUs(language))
                    {
                        apiLanguage = TelroRia.SDK.Model.TextAnalysisRequest.LanguageEnum.US;
                    }

                    vm.AnalysisLanguage = apiLanguage;

                    // The overlay must exist before Analyze so that highlights from the results
                    // have a window to draw into.
                    CreateHighlightOverlay();

                    // The tag is a comma-separated list of report names; "A,B" becomes the list
                    // ["A", "B"]. Both the selection wrapper and the run's cancellation token come
                    // from the RegenState set up in DoAction.
                    var result = await vm.Analyze(progress, selWrapper, vm.CurrentRegenState.Cts.Token, 
                            tag.Split(',').ToList(), initiatedFromRealtime)
                        .WithUIContext();

                    // On success the pane is shown and the overlay redrawn; an unauthorized result
                    // asks for login instead. Any other result leaves the pane as it is.
                    if (result == AnalysisResult.Success)
                    {
                        if (vm != null)
                        {
                            vm.SelectionChangeTracking = true;
                        }

                        _taskPaneManager.ShowTaskPane(taskPane, vm, true);

                        overlay?.ForceRedrawAndShow();
                    }
                    else if (result == AnalysisResult.Unauthorized)
                    {
                        AddIn.OnLoginRequested();
                    }
                }                
            }
        }


        /// <summary>
        /// Create our highlight overlay for this window if it has not been created yet
        /// </summary>
        protected void CreateHighlightOverlay()
        {
            // Creates the overlay through the task pane; calling it when one already exists is
            // left to the overlay's Create.
            using (_doc)
            {
                _taskPane.Overlay.Create();
            }
        }

        /// <summary>
        /// It removes all highlights and hides the task pane
        /// </summary>
        public void ClearAllHighlights()
        {
            if (_taskPane == null)
            {
                return;
            }

            VM.ClearAll();
            StopRealtime();
            VM.SelectionChangeTracking = false;
            _taskPaneManager.HideTaskPane(_taskPane.Pane);
        }

        protected ManagedObject GetTaskPaneParent(IOverlaidWindow window)
        {
            // The overlaid window's inner object is cast to a Word window, so the cast fails for
            // any other type.
            return (ManagedWindow)window.Window;
        }

        /// <summary>
        /// Builds a fresh selection wrapper (English-only language filter) for the document's
        /// current selection mode and returns the text map it produces. The wrapper is disposed
        /// here, but the returned map belongs to the caller, who disposes it with using. Returns
        /// null when there is no document. A dummy progress stands in when none is given.
        /// </summary>
        protected ITextPositionMap GetAllText(bool isCheckOnly, MelmeFen.ViewModels.Interfaces.IProgress progress = null, CancellationToken ct = default(CancellationToken))
        {
            using (var doc = _doc)
            {
                if (doc != null)
                {
                    var selMode = doc.GetSelectionMode();
                    using (var selWrapper = new WordSelectionWrapper(_window, LanguageFilter.CheckOnlyEnglish, ct, progress, selMode))
                    {
                        return selWrapper.GetText(progress ?? new DummyProgress(), ct, isCheckOnly);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Pauses rather than stops, so StartRealtime can later resume the same session;
        /// RealtimeStopped is raised only if checking was actually on.
        /// </summary>
        private void PauseRealtime()
        {
            var model = VM;
            if (model == null)
            {
                return;
            }

            if (model.RealtimeEnabled)
            {
                model.PauseRealtimeChecking();
                RealtimeStopped?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Only stops following the selection; real-time state is left alone.
        /// </summary>
        private void PauseSidebar()
        {
            var model = VM;
            if (model == null)
            {
                return;
            }

            model.SelectionChangeTracking = false;
        }

        /// <summary>
        /// Restores the sidebar only when real-time checking is off and earlier report tags exist,
        /// so a report's highlights come back when the pane is shown again.
        /// </summary>
        public void StartSidebar()
        {
            var model = VM;
            if (model == null)
            {
                return;
            }

            if (!model.RealtimeEnabled && model.SdkTags != null && model.SdkTags.Any())
            {
                model.SelectionChangeTracking = true;
                _taskPane.Overlay?.ForceRedrawAndShow();
            }
        }

        public event EventHandler RealtimeStopped;
        public event EventHandler RealtimeStarted;

        /// <summary>
        /// No-op before the pane exists. In the new UI it always runs; otherwise only when
        /// real-time is on or paused. newUI true keeps the pane visible, which DoActionCommon
        /// relies on.
        /// </summary>
        public void StopRealtime(bool newUI = false)
        {
            if (_taskPane == null)
            {
                return;
            }

            var model = _taskPane.Model;
            var doc = _doc;
            // The model is dereferenced without a null check here, unlike VM-based methods.
            if (Experiments.UseNewUI || model.RealtimeEnabled || model.RealtimePaused)
            {
                // Closing the window while realtime or report is running: abort the wait for "Start real-time checking"
                _pendingShowEnableRealTimeCheckingDialog?.Abort();

                model.SelectionChangeTracking = false;
                model.StopRealtimeChecking();

                if (!newUI)
                {
                    _taskPaneManager.HideTaskPane(_taskPane.Pane);
                }
            
                RealtimeStopped?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Start the real-time analysis engine. See Remarks.
        /// </summary>
        /// <returns>True if success</returns>
        /// <remarks>
        /// DoAction sometimes displays an error message for any error in the middle of deep analysis.
        /// In this case it returns S_OK but we don't know if the real-time analysis started up. 
        /// Callers of this function should therefore not tell the user it started if the addin already has realtime on.
        /// </remarks>
        public bool StartRealtime()
        {
            if (_taskPane?.Model.RealtimeEnabled ?? false)
            {
                return true;
            }

            if (!AddIn.AuthenticateUser())
            {
                return false;
            }

            EnsureTaskPane();

            var overlay = _taskPane.Overlay;
            overlay?.UnHide();

            bool isStartOk = false;
            if (VM.RealtimePaused)
            {
                VM.ResumeRealtimeChecking();
                isStartOk = true;
            }
            else
            {
                var editorWrapper = new WordDocumentWrapper(_doc, (BaseNativeWindow)_taskPane.Window, false);
                isStartOk = VM.StartRealtimeChecking(editorWrapper).GetAwaiter().GetResult();
                if (!isStartOk)
                {
                    editorWrapper.Dispose();
                }
            }

            if (!isStartOk)
            {
                return false;
            }

            // Shows the pane only if hidden, then redraws the overlay and turns on selection
            // tracking so results follow the cursor.
            if (!_taskPane.Pane.Visible)
            {
                _taskPaneManager.ShowTaskPane(_taskPane.Pane, VM, false);
            }

            overlay?.ForceRedrawAndShow();

            VM.SelectionChangeTracking = true;

            // Null means the user has not yet answered whether real-time checking should start by
            // itself. The dialog is queued at background priority so the start finishes first, and
            // the handle is kept so StopRealtime can abort it.
            if (PwaSettings.Instance.AutoStartRealtimeWord == null)
            {
                _pendingShowEnableRealTimeCheckingDialog = TaskRunner.Instance.Dispatcher.BeginInvoke(
                    new Action(ShowEnableRealTimeCheckingDialog), DispatcherPriority.Background);

                // Clears the handle once the operation aborts or completes, so a later Abort never
                // targets a finished operation.
                void OnAbortedOrCompleted(object sender, EventArgs v)
                {
                    _pendingShowEnableRealTimeCheckingDialog = null;
                }

                _pendingShowEnableRealTimeCheckingDialog.Aborted += OnAbortedOrCompleted;
                _pendingShowEnableRealTimeCheckingDialog.Completed += OnAbortedOrCompleted;
            }

            RealtimeStarted?.Invoke(this, null);
            return true;
        }

        /// <summary>
        /// Persists the document-type data after each save, through the model when the pane exists.
        /// </summary>
        public void DocumentAfterSave()
        {
            SaveDocumentTypeData();
        }

        private void SaveDocumentTypeData()
        {
            var model = _taskPane?.Model;
            model?.SaveDocumentTypeData(_doc);
        }

        WinWordCloud _winWordCloud;

        /// <summary>
        /// Reads the text and language once to pick the API language (UK, US or best fit) and to
        /// check size. A text above the threshold asks for confirmation first. One word-cloud
        /// window is reused; if its model is busy the call returns. The settings model then gets a
        /// GetDocText callback and CmdRegenerate is run.
        /// </summary>
        public void RunWordCloud()
        {
            string text;
            string language;
            using (var textMap = GetAllText(true))
            {
                text = textMap?.Text;
                language = textMap?.PredominantLanguage;
            }

            var apiLanguage = WordCloudRequest.LanguageEnum.BestFit;
            // A null language is tested as an empty string, which here falls through to best fit.
            if (LanguageUtils.IsLanguageEnUk(language ?? ""))
            {
                apiLanguage = WordCloudRequest.LanguageEnum.Uk;
            }
            else if (LanguageUtils.IsLanguageEnUs(language ?? ""))
            {
                apiLanguage = WordCloudRequest.LanguageEnum.Us;
            }
            else
            {
                apiLanguage = WordCloudRequest.LanguageEnum.BestFit;
            }

            if (text.Length > PwaSettings.AnalysisTextLengthThreshold)
            {
                if (new ContentDialog
                    {
                        Title = AppStrings.Continue_with_large_text,
                        Content = AppStrings.You_have_chosen_to_analyze_a_large_amount_of_text,
                        PrimaryButtonText = "Yes",
                        SecondaryButtonText = "No",
                    }.ShowDialog() != true)
                {
                    return;
                }
            }


            WordCloudSettingsViewModel wcVM = null;
            if (_winWordCloud == null)
            {
                _winWordCloud = new WinWordCloud
                {
                    Width = 800,
                    Height = 600,
                    MinWidth = 300,
                    MinHeight = 300
                };
                wcVM = new WordCloudSettingsViewModel();
                _winWordCloud.Closed += WinWordCloud_Closed;
            }
            else
            {
                // For a reused window the model is taken from its DataContext, where the first run
                // put it.
                wcVM = _winWordCloud.DataContext as WordCloudSettingsViewModel;
                if (wcVM.IsBusy)
                {
                    return;
                }
            }

            wcVM.Language = apiLanguage;
            // Reads the document again when regeneration runs, using the selection mode at that
            // moment, so later edits are included.
            wcVM.GetDocText = () =>
            {
                var selMode = _doc.GetSelectionMode();
                using (var selWrapper = GetSelectionWrapper(_window, null, selMode, default(CancellationToken)))
                using (var fullText = selWrapper.GetText(null, CancellationToken.None, false))
                {
                    return fullText.Text;
                }
            };

            _winWordCloud.DataContext = wcVM;
            _winWordCloud.Show();
            _winWordCloud.Focus();

            wcVM.CmdRegenerate.Execute(null);
        }

        /// <summary>
        /// Clearing the field makes the next RunWordCloud build a new window and model.
        /// </summary>
        private void WinWordCloud_Closed(object sender, EventArgs e)
        {
            _winWordCloud = null;
        }


        private IOverlaidWindow CreateNativeWindow()
        {
            return new WordNativeWindow(_window);
        }

        /// <summary>
        /// Same wrapper type and English-only filter as GetAllText, but returned to the caller, who
        /// must dispose it.
        /// </summary>
        private ISelectionWrapper GetSelectionWrapper(ManagedWindow window, MelmeFen.ViewModels.Interfaces.IProgress progress, SelectionMode selMode, CancellationToken ct)
        {
            return new WordSelectionWrapper(window, LanguageFilter.CheckOnlyEnglish, ct, progress, selMode);
        }

        public void UnHideOverlay()
        {
            // The pattern is true when there is no model or selection tracking is off; the overlay
            // is touched only while tracking is on.
            if (VM is not { SelectionChangeTracking: true })
            {
                return;
            }

            _taskPane.Overlay?.UnHide();
        }

        public void ForceRedrawDebounced()
        {
            if (VM is not { SelectionChangeTracking: true })
            {
                return;
            }

            _taskPane.Overlay?.ForceRedrawDebounced();
        }


        /// <summary>
        /// In the new UI the toggle follows pane visibility; in the old UI it follows whether
        /// real-time is enabled. The tracked event names the action taken: "Off" when stopping,
        /// "On" when starting.
        /// </summary>
        public void ToggleRealtime()
        {
            EnsureTaskPane();

            using (var doc = _doc)
            {
                if (doc != null)
                {
                    var model = _taskPane.Model;

                    var show = Experiments.UseNewUI
                        ? IsActiveDocHasTaskPane()
                        : model.RealtimeEnabled;

                    AppInsights.TrackEvent(ProductMetricsType.Ribbon, show ? "Real-Time Off" : "Real-Time On", ProductMetricsLocation.MainRibbon);

                    if (show)
                    {
                        StopRealtime();
                    }
                    else
                    {
                        StartRealtime();

                        if (Experiments.UseNewUI)
                        {
                            // Release the back-end task pane to the front, including passing on its Token.
                            Messenger.Default.Send(new ResetTaskPaneMessage { Token = model.Token });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the selection to the model so the sidebar can follow it; no-op without a pane or
        /// model.
        /// </summary>
        public void CheckSelectionChange(ManagedSelection sel)
        {
            _taskPane?.Model?.FollowSelection(_doc, sel);
        }

        /// <summary>
        /// Selection changes go to the rephrase and Spark helpers, separate from
        /// CheckSelectionChange; each may be null and is then skipped.
        /// </summary>
        internal void NotifySelectionChange(ManagedSelection sel)
        {
            _rephraseManager?.HandleSelectionChange(sel);
            _sparkContinueManager?.HandleSelectionChange(sel);
        }

        /// <summary>
        /// True only with a document and a pane that is visible.
        /// </summary>
        private bool IsActiveDocHasTaskPane()
        {
            using (var activeDoc = _doc)
            {
                if (activeDoc == null)
                {
                    return false;
                }

                var pane = _taskPane;
                if (pane != null)
                {
                    return pane.Pane.Visible;
                }
            }

            return false;
        }

        public event EventHandler Disposed;

        WinSummaryReport _summary2nWin;
        WinSummaryReport _critiqueWin;
        WinSummaryReport _inspirationWin;

        /// <summary>
        /// Modal dialog shared by every report path when the document has no usable text.
        /// </summary>
        private void NoTextCancelMsg()
        {
            string message = AppStrings.DocumentEmptyMessage;
            string title = AppStrings.EmptyDocument;
            new ContentDialog
            {
                Title = title,
                Content = message,
                PrimaryButtonText = "OK",
            }.ShowDialog();
        }

        private OurCustomTaskPane _taskPane;

        /// <summary>
        /// Comparing to true makes a missing pane or model read as off.
        /// </summary>
        public bool IsRealtimeOn => _taskPane?.Model?.RealtimeEnabled == true;

        public bool IsDisposed { get; private set; }

        public IOverlaidWindow OverlaidWindow => _taskPane?.Window;

        internal WordAddIn AddIn => WordAddIn.Current;

        private AnalysisViewModel VM => _taskPane?.Model;
        private RephraseManager _rephraseManager;
        private SparkContinueManager _sparkContinueManager;

        /// <summary>
        /// The queued first-run real-time dialog, or null once it has run or been aborted.
        /// </summary>
        private DispatcherOperation _pendingShowEnableRealTimeCheckingDialog;

        /// <summary>
        /// Pane creation errors are logged and swallowed, so the manager can exist with no pane;
        /// later methods null-check _taskPane. The message and settings subscriptions made here are
        /// undone in Dispose.
        /// </summary>
        public WordAnalysisManager(DocumentWindow docWin, TaskPaneManager taskPaneManager)
        {
            _docWin = docWin ?? throw new ArgumentNullException(nameof(docWin));
            _taskPaneManager = taskPaneManager ?? throw new ArgumentNullException(nameof(taskPaneManager));
            _doc = _docWin.Document;
            _window = _docWin.Window;

            try
            {
                EnsureTaskPane();
            }
            catch (Exception e)
            {
                GlobalExceptionHandler.LogError(e);
            }

            Messenger.Default.Register(
                this, new Action<FeatureStateChangedMessage>(OnFeatureStateChanged));
            PwaSettings.Instance.PropertyChanged += OnSettingsChanged;
        }

        /// <summary>
        /// Runs once; later calls return at once. Global subscriptions are removed first so no
        /// callback arrives during teardown. The finally block marks the manager disposed and
        /// raises Disposed even if a cleanup step throws.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            try
            {
                PwaSettings.Instance.PropertyChanged -= OnSettingsChanged;
                Messenger.Default.Unregister(this);

                _rephraseManager?.Dispose();
                _sparkContinueManager?.Dispose();
                _taskPaneManager.TaskPaneVisibilityChanged -= OnTaskPaneVisibilityChanged;
                if (_taskPane != null)
                {
                    // Real-time checking and tracking are stopped and results cleared before the
                    // pane is removed from the manager.
                    StopRealtime();
                    _taskPane.Model.SelectionChangeTracking = false;
                    _taskPane.Model.ClearAll();
                    _taskPaneManager.RemoveTaskPane(_taskPane);
                }

                // Close all windows of reports
                _summary2nWin?.Close();
                _critiqueWin?.Close();
                _inspirationWin?.Close();
                ReportLoader?.Dispose();
            }
            finally
            {
                IsDisposed = true;
                Disposed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when the highlight window is ready, which can be after disposal or after the
        /// feature is switched off, so both are checked again. It needs the overlay's highlight
        /// window, which is why EnsureTaskPane defers it.
        /// </summary>
        private void EnsureSparkContinueManager()
        {
            if (IsDisposed || !SparkContinueManager.IsFeatureEnabled)
            {
                return;
            }

            if (_sparkContinueManager == null)
            {
                _sparkContinueManager = new SparkContinueManager(_doc, VM, _taskPane.Overlay.HighlightWindow,
                    () => _window.Selection, () => _window.Active);
            }
        }

        /// <summary>
        /// Switching the feature on re-registers creation for when the highlight window exists;
        /// switching it off disposes the manager and clears the field so it can be built again
        /// later.
        /// </summary>
        private void OnSparkContinueIsEnabledChanged()
        {
            if (SparkContinueManager.IsFeatureEnabled)
            {
                _taskPane?.Overlay?.RunOnHighlightWindowCreated(EnsureSparkContinueManager);
            }
            else
            {
                _sparkContinueManager?.Dispose();
                _sparkContinueManager = null;
            }
        }

        private void OnFeatureStateChanged(FeatureStateChangedMessage m)
        {
            if (m.FeatureName == "ExtendedRephrasingOnDemand")
            {
                OnSparkContinueIsEnabledChanged();
            }
        }

        /// <summary>
        /// Only the SparksOn property matters; the reaction is queued on the task runner rather
        /// than run inside the settings event.
        /// </summary>
        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PwaSettings.SparksOn))
            {
                TaskRunner.Instance.BeginInvoke(OnSparkContinueIsEnabledChanged, false);
            }
        }

        /// <summary>
        /// Checked again because the setting may have been answered between scheduling and running.
        /// Any result other than true, such as a cancelled dialog, is stored as false, so the
        /// dialog appears only once.
        /// </summary>
        private void ShowEnableRealTimeCheckingDialog()
        {
            var pwaSettings = PwaSettings.Instance;
            if (pwaSettings.AutoStartRealtimeWord == null)
            {
                var dlg = new EnableRealTimeCheckingView
                {
                    OwnerHandle = _taskPane.Window.GetHwnd()
                };
                pwaSettings.AutoStartRealtimeWord = dlg.ShowDialog() == true;
                pwaSettings.Save();
            }
        }

        ManagedDocument _doc { get; }
        ManagedWindow _window { get; }
    }
}

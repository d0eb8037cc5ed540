/*
 * Drives the checking of one mail body. Its task pane and view model are created only on first
 * need by EnsureTaskPane, which every command path calls first. Realtime checking, ribbon reports
 * and the word cloud all work through that pane's view model. Visibility events from the shared
 * pane manager pause and resume realtime, and RealtimeChanged tells listeners whenever realtime
 * turns on or off. Reports run under a spinner with a cancellation source kept on the view model,
 * so starting a report cancels the one in flight. Dispose detaches from the pane manager, stops
 * checking and removes the pane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrideDor;
using BrideDor.ApplicationShared;
using BrideDor.ViewModels;
using BrideDor.Resources;
using BrideDor.ViewModels.AACommon;
using BrideDor.ViewModels.WordCloud.SettingsWordCloud;
using BrideDor.Views.Controls;
using BrideDor.Views.WordCloud;
using ManagedOffice;
using MelmeFen.HighlightsOverlay;
using MelmeFen.TextPositionMaps;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.WordHighlights;
using PRITENOOfficeMonitor;
using PRITENOUtils.Common.MainRibbonMnu;
using LanguageFilter = MelmeFen.WordHighlights.LanguageFilter;
using WordCloudRequest = TelroRia.SDK.Model.WordCloudRequest;

namespace SyneDex.Project
{
    /// <summary>
    /// The analysis of one mail body (a Word document shown in an inspector or as an inline answer): its task pane,
    /// realtime checking and the reports the ribbon and the sidebar ask for.
    /// </summary>
    public class OutlookAnalysisManager : OfficeAnalysisManager, IDisposable
    {
        private readonly ManagedDocument _doc;
        private readonly ManagedWindow _window;
        /// <summary>
        /// The inspector or explorer that owns the body; it is wrapped and given to CreateTaskPane
        /// as the pane's parent.
        /// </summary>
        private readonly object _taskPaneParent;
        private readonly TaskPaneManager _taskPaneManager;
        /// <summary>
        /// Null until EnsureTaskPane runs and again after Dispose; VM and OverlaidWindow read
        /// through it, so they are null over the same spans.
        /// </summary>
        private OurCustomTaskPane _taskPane;

        public OutlookAnalysisManager(ManagedDocument doc, ManagedWindow window, object taskPaneParent, TaskPaneManager taskPaneManager)
        {
            _doc = doc;
            _window = window;
            _taskPaneParent = taskPaneParent;
            _taskPaneManager = taskPaneManager;
        }

        public override AnalysisViewModel VM => _taskPane?.Model;

        public IOverlaidWindow OverlaidWindow => _taskPane?.Window;

        /// <summary>
        /// False while no pane exists, because VM is null then.
        /// </summary>
        public bool IsRealtimeOn => VM?.RealtimeEnabled == true;

        public event EventHandler RealtimeChanged;

        /// <summary>
        /// Builds the pane at most once. The redraw callback reads _taskPane when it is called, so
        /// it does nothing if it fires before the pane is assigned.
        /// </summary>
        private void EnsureTaskPane()
        {
            if (_taskPane != null)
            {
                return;
            }

            var pane = _taskPaneManager.CreateTaskPane(new ManagedObject(_taskPaneParent, false));
            var nativeWindow = new WordNativeWindow(_window);
            var vm = new AnalysisViewModel(PritenoSettings.Instance, OutlookAddIn.Current.PwaService,
                () => _taskPane?.Overlay?.ForceRedrawDebounced(), nativeWindow, false, true, _doc.FullName, "Microsoft Outlook");
            vm.RequestRefreshReport += OnRequestRefreshReport;
            vm.RequestClearAllHighlights += (s, e) => ClearAllHighlights();
            vm.RequestStartRealtime += (s, e) => StartRealtime();
            // Sidebar report requests pass NoAction, so DoAction skips the word-cloud branch and
            // runs the named reports.
            vm.RequestViewReport += (s, e) => DoAction(EnumMainRibbonActions.NoAction, e.ReportNames, ProductMetricsLocation.RealtimeSidebarControls);
            _taskPane = _taskPaneManager.AddTaskPane(pane, vm, nativeWindow);
            // The pane manager raises this event for every pane it holds, so the handler filters
            // by model; Dispose unsubscribes.
            _taskPaneManager.TaskPaneVisibilityChanged += OnTaskPaneVisibilityChanged;
        }

        /// <summary>Hiding the pane pauses realtime checking and the caret-following; showing it again resumes them.</summary>
        private void OnTaskPaneVisibilityChanged(object sender, TaskPaneVisibilityChangedEventArgs e)
        {
            // Events for other bodies' panes are ignored.
            if (!ReferenceEquals(e.Model, VM))
            {
                return;
            }

            // When shown, paused realtime resumes. With no realtime but tags left from a report,
            // caret following restarts and the tags are redrawn. When hidden, running realtime is
            // paused rather than stopped, so showing the pane resumes it, and caret following
            // ends.
            if (e.IsVisible && VM.RealtimePaused)
            {
                StartRealtime();
            }
            else if (e.IsVisible && !VM.RealtimeEnabled && VM.SdkTags?.Any() == true)
            {
                VM.SelectionChangeTracking = true;
                _taskPane.Overlay?.ForceRedrawAndShow();
            }
            else if (!e.IsVisible)
            {
                if (VM.RealtimeEnabled)
                {
                    VM.PauseRealtimeChecking();
                    RealtimeChanged?.Invoke(this, EventArgs.Empty);
                }

                VM.SelectionChangeTracking = false;
            }

            // Whatever branch ran, tags are drawn exactly while the pane is visible.
            if (_taskPane.Overlay != null)
            {
                _taskPane.Overlay.ShowTags = e.IsVisible;
            }
        }

        /// <summary>Follows the caret in the mail body as Word's analysis manager does: the suggestion under it is selected.</summary>
        public void CheckSelectionChange(ManagedSelection sel)
        {
            // Does nothing until the pane exists.
            VM?.FollowSelection(_doc, sel);
        }

        public void ToggleRealtime()
        {
            // The pane is made first so IsRealtimeOn reads a real model; the metric names the
            // state being switched to, e.g. 'Real-Time Off' when it is on now.
            EnsureTaskPane();
            AppInsights.TrackEvent(ProductMetricsType.Ribbon, IsRealtimeOn ? "Real-Time Off" : "Real-Time On", ProductMetricsLocation.MainRibbon);
            if (IsRealtimeOn)
            {
                StopRealtime();
            }
            else
            {
                StartRealtime();
            }
        }

        /// <summary>
        /// Returns whether realtime is on afterwards: true at once if it already was, false if
        /// sign-in fails or the checker doesn't start.
        /// </summary>
        public bool StartRealtime()
        {
            EnsureTaskPane();
            if (IsRealtimeOn)
            {
                return true;
            }

            if (!OutlookAddIn.Current.AuthenticateUser())
            {
                return false;
            }

            // A paused run is resumed, not restarted; a fresh start wraps the body in a new
            // document wrapper.
            if (VM.RealtimePaused)
            {
                VM.ResumeRealtimeChecking();
            }
            else
            {
                var wrapper = new WordDocumentWrapper(_doc, _taskPane.Window, true);
                // Blocks until the checker reports whether it started; on failure the new wrapper
                // is disposed and nothing below runs.
                if (!VM.StartRealtimeChecking(wrapper).GetAwaiter().GetResult())
                {
                    wrapper.Dispose();
                    return false;
                }
            }

            // The pane, overlay, caret following and listeners are updated only after a successful
            // start or resume.
            _taskPaneManager.ShowTaskPane(_taskPane.Pane, VM, false);
            _taskPane.Overlay?.ForceRedrawAndShow();
            VM.SelectionChangeTracking = true;
            RealtimeChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void StopRealtime()
        {
            // Acts when realtime is on or paused; otherwise there is nothing to stop.
            if (VM == null || !(VM.RealtimeEnabled || VM.RealtimePaused))
            {
                return;
            }

            VM.SelectionChangeTracking = false;
            VM.StopRealtimeChecking();
            // Checking is stopped before the pane is hidden, so if hiding raises the visibility
            // event, the handler finds realtime already off and doesn't pause it.
            _taskPaneManager.HideTaskPane(_taskPane.Pane);
            RealtimeChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ClearAllHighlights()
        {
            if (_taskPane == null)
            {
                return;
            }

            // StopRealtime returns early when realtime was never on, so caret following and hiding
            // are repeated here for a pane that only showed a report.
            VM.ClearAll();
            StopRealtime();
            VM.SelectionChangeTracking = false;
            _taskPaneManager.HideTaskPane(_taskPane.Pane);
        }

        /// <summary>
        /// The label plays no part; the call goes to the three-argument overload.
        /// </summary>
        public bool DoAction(EnumMainRibbonActions action, string actionLabel, string tag, ProductMetricsLocation location)
        {
            return DoAction(action, tag, location);
        }

        public override bool DoAction(EnumMainRibbonActions action, string tag, ProductMetricsLocation location)
        {
            EnsureTaskPane();
            if (!OutlookAddIn.Current.AuthenticateUser())
            {
                return false;
            }

            // The word cloud opens in its own window, so it skips the metric, report cancellation
            // and spinner below.
            if (action == EnumMainRibbonActions.WORD_CLOUD)
            {
                RunWordCloud();
                return true;
            }

            AppInsights.TrackEvent(ProductMetricsType.Ribbon, "Run Report", location,
                properties: new Dictionary<string, string> { ["report"] = tag });

            var vm = VM;
            // Cancels any report still running for this model before a new state replaces it.
            vm.CurrentRegenState?.Cts.Cancel(false);
            vm.CurrentRegenState = new RegenState { Cts = new CancellationTokenSource() };
            // If this report is cancelled, its highlights are cleared and the pane is hidden.
            vm.CurrentRegenState.EvCancelled += (a, b) => ClearAllHighlights();
            // The progress callback ignores its value; the spinner is tied to the pane's window
            // handle.
            var progress = new SpinnerProgress(_taskPane.Window.GetHwnd(), v => { });
            progress.Execute(async () =>
            {
                // A report and realtime checking don't run together: realtime stops before the
                // selection is read.
                StopRealtime();
                using (var selWrapper = new WordSelectionWrapper(_window, LanguageFilter.CheckOnlyEnglish, vm.CurrentRegenState.Cts.Token, progress, _doc.GetSelectionMode()))
                {
                    // tag is a comma-separated list, so 'grammar,style' becomes two report names.
                    var result = await vm.Analyze(progress, selWrapper, vm.CurrentRegenState.Cts.Token, tag.Split(',').ToList(), false)
                        .WithUIContext();
                    if (result == AnalysisResult.Success)
                    {
                        vm.SelectionChangeTracking = true;
                        _taskPaneManager.ShowTaskPane(_taskPane.Pane, vm, true);
                        _taskPane.Overlay?.ForceRedrawAndShow();
                    }
                    else if (result == AnalysisResult.Unauthorized)
                    {
                        // Any other result leaves the pane as it was.
                        OutlookAddIn.Current.OnLoginRequested();
                    }
                }
            }, vm.CurrentRegenState.Cts);
            // True means the report was started, not that it succeeded.
            return true;
        }

        /// <summary>The word cloud of the mail body in a window of its own, as Word's analysis manager makes it.</summary>
        private void RunWordCloud()
        {
            // length is the character count of the checked text, 0 when no text could be read.
            var model = CreateWordCloudModel(out var length);
            // Above the threshold the user must confirm; 'No' or closing the dialog both cancel,
            // because only an explicit true goes on.
            if (length > PritenoSettings.AnalysisTextLengthThreshold && new ContentDialog
                {
                    Title = AppStrings.Continue_with_large_text,
                    Content = AppStrings.You_have_chosen_to_analyze_a_large_amount_of_text,
                    PrimaryButtonText = "Yes",
                    SecondaryButtonText = "No",
                }.ShowDialog() != true)
            {
                return;
            }

            // The window is shown modeless, then the cloud is generated at once through the
            // model's command.
            new WinWordCloud { Width = 800, Height = 600, MinWidth = 300, MinHeight = 300, DataContext = model }.Show();
            model.CmdRegenerate.Execute(null);
        }

        /// <summary>The word cloud's settings for the mail body: its language, and the body's text when the cloud is made.</summary>
        public WordCloudSettingsViewModel CreateWordCloudModel(out int length)
        {
            // This first read only gives the length and the predominant language; GetDocText reads
            // the body again when the cloud is made, so the cloud reflects later edits.
            string language;
            using (var map = GetBodyText(true))
            {
                length = map?.Text?.Length ?? 0;
                language = map?.PredominantLanguage ?? "";
            }

            // English (UK) and English (US) get their own cloud languages; anything else,
            // including an unknown language read as "", gets BestFit.
            return new WordCloudSettingsViewModel
            {
                Language = LanguageUtils.IsLanguageEnUk(language) ? WordCloudRequest.LanguageEnum.Uk
                    : LanguageUtils.IsLanguageEnUs(language) ? WordCloudRequest.LanguageEnum.Us : WordCloudRequest.LanguageEnum.BestFit,
                GetDocText = () =>
                {
                    using (var map = GetBodyText(false))
                    {
                        // The text is taken before the map is disposed.
                        return map.Text;
                    }
                },
            };
        }

        /// <summary>
        /// Reads through a fresh selection wrapper with no progress and no cancellation; the
        /// returned map is the caller's to dispose.
        /// </summary>
        private ITextPositionMap GetBodyText(bool isCheckOnly)
        {
            using (var selWrapper = new WordSelectionWrapper(_window, LanguageFilter.CheckOnlyEnglish, CancellationToken.None, null, _doc.GetSelectionMode()))
            {
                return selWrapper.GetText(new DummyProgress(), CancellationToken.None, isCheckOnly);
            }
        }

        /// <summary>
        /// Unsubscribes before stopping, so hiding the pane can't call back into this manager. A
        /// second call finds _taskPane null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_taskPane != null)
            {
                _taskPaneManager.TaskPaneVisibilityChanged -= OnTaskPaneVisibilityChanged;
                StopRealtime();
                _taskPane.Model.ClearAll();
                _taskPaneManager.RemoveTaskPane(_taskPane);
                _taskPane = null;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrideDor;
using BrideDor.ApplicationShared;
using BrideDor.ViewModels;
using BrideDor.ViewModels.AACommon;
using BrideDor.ViewModels.WordCloud.SettingsWordCloud;
using ManagedOffice;
using MelmeFen.HighlightsOverlay;
using MelmeFen.TextPositionMaps;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.WordHighlights;
using PRITENOOfficeMonitor;
using PRITENOUtils.Common.MainRibbonMnu;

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
        private readonly object _taskPaneParent;
        private readonly TaskPaneManager _taskPaneManager;
        private OurCustomTaskPane _taskPane;

        public OutlookAnalysisManager(ManagedDocument doc, ManagedWindow window, object taskPaneParent, TaskPaneManager taskPaneManager)
        {
            _doc = doc;
            _window = window;
            _taskPaneParent = taskPaneParent;
            _taskPaneManager = taskPaneManager;
        }

        public override AnalysisViewModel VM => _taskPane?.Model;

        public bool IsRealtimeOn => VM?.RealtimeEnabled == true;

        public event EventHandler RealtimeChanged;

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
            vm.RequestViewReport += (s, e) => DoAction(EnumMainRibbonActions.NoAction, e.ReportNames, ProductMetricsLocation.RealtimeSidebarControls);
            _taskPane = _taskPaneManager.AddTaskPane(pane, vm, nativeWindow);
        }

        public void ToggleRealtime()
        {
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

            var wrapper = new WordDocumentWrapper(_doc, _taskPane.Window, true);
            if (!VM.StartRealtimeChecking(wrapper).GetAwaiter().GetResult())
            {
                wrapper.Dispose();
                return false;
            }

            _taskPaneManager.ShowTaskPane(_taskPane.Pane, VM, false);
            _taskPane.Overlay?.ForceRedrawAndShow();
            VM.SelectionChangeTracking = true;
            RealtimeChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void StopRealtime()
        {
            if (VM == null || !VM.RealtimeEnabled)
            {
                return;
            }

            VM.SelectionChangeTracking = false;
            VM.StopRealtimeChecking();
            _taskPaneManager.HideTaskPane(_taskPane.Pane);
            RealtimeChanged?.Invoke(this, EventArgs.Empty);
        }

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

            AppInsights.TrackEvent(ProductMetricsType.Ribbon, "Run Report", location,
                properties: new Dictionary<string, string> { ["report"] = tag });

            var vm = VM;
            vm.CurrentRegenState?.Cts.Cancel(false);
            vm.CurrentRegenState = new RegenState { Cts = new CancellationTokenSource() };
            vm.CurrentRegenState.EvCancelled += (a, b) => ClearAllHighlights();
            var progress = new SpinnerProgress(_taskPane.Window.GetHwnd(), v => { });
            progress.Execute(async () =>
            {
                StopRealtime();
                using (var selWrapper = new WordSelectionWrapper(_window, LanguageFilter.CheckOnlyEnglish, vm.CurrentRegenState.Cts.Token, progress, _doc.GetSelectionMode()))
                {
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
                        OutlookAddIn.Current.OnLoginRequested();
                    }
                }
            }, vm.CurrentRegenState.Cts);
            return true;
        }

        public void Dispose()
        {
            if (_taskPane != null)
            {
                StopRealtime();
                _taskPane.Model.ClearAll();
                _taskPaneManager.RemoveTaskPane(_taskPane);
                _taskPane = null;
            }
        }
    }
}

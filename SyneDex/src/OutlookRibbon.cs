/*
 * Backs an Outlook ribbon: it supplies the ribbon's custom UI XML and answers its callbacks for
 * labels, images, visibility and button clicks. Each public callback forwards to a private Impl
 * method, and most of these find the Outlook window behind the clicked control through
 * OutlookWindowManager and act on that window's analysis manager. Ribbon_Load stores the IRibbonUI
 * that the invalidation helpers use and subscribes to window-manager events and the feature-state
 * message; Dispose removes those subscriptions once. A change to a window's document, its realtime
 * state or the plagiarism feature flag makes the ribbon query the affected controls again.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications;
using MethodBoundaryAspect.Fody.Attributes;
using PRITENOAddInHelpers;
using BrideDor;
using BrideDor.Messages;
using BrideDor.Ribbons;
using PRITENOOfficeMonitor;
using SyneDex.Project;
using PRITENOServiceShared;
using PRITENOUtils;
using PRITENOUtils.Common;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Win32;
using WindowsHelpers;

namespace SyneDex.Ribbons
{
    [ComVisible(true)]
    [LogAndIgnoreExceptionAttribute(AttributeTargetMemberAttributes = MulticastAttributes.Public)]
    public class OutlookRibbon : BrideDor.Ribbons.RibbonBase, IRibbonExtensibility, IDisposable
    {
        /// <summary>
        /// Produces the XML that GetCustomUI hands back to Office.
        /// </summary>
        private readonly CustomUIBuilder _customUIBuilder;
        /// <summary>
        /// Null until Ribbon_Load runs, so Invalidate and InvalidateControl need Ribbon_Load to
        /// have been called first.
        /// </summary>
        private IRibbonUI _ribbon;
        /// <summary>
        /// Built on first request and reused afterwards.
        /// </summary>
        private string _ribbonLabel;
        /// <summary>
        /// Makes a second Dispose call a no-op, so the handlers are detached only once.
        /// </summary>
        private bool _disposed;

        public OutlookRibbon()
        {
            _customUIBuilder = new CustomUIBuilder();
        }

        #region IRibbonExtensibility Members
        public string GetCustomUI(string ribbonID)
        {
            return GetCustomUIImpl(ribbonID);
        }
        #endregion

        #region Ribbon Callbacks
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            Ribbon_LoadImpl(ribbonUI);
        }

        public void Dispose()
        {
            DisposeImpl();
        }

        public string GetRibbonLabel(IRibbonControl control)
        {
            return GetRibbonLabelImpl(control);
        }
        
        public string GetToggleRealTimeLabel(IRibbonControl control)
        {
            return GetToggleRealTimeLabelImpl(control);
        }
        
        [LogAndIgnoreExceptionAttribute(DefaultReturnValue = false)]
        public bool GetWordCloudButtonVisible(IRibbonControl control)
        {
            return GetWordCloudButtonVisibleImpl(control);
        }

        [LogAndIgnoreExceptionAttribute(DefaultReturnValue = false)]
        public bool GetSendFeedbackButtonVisible(IRibbonControl control)
        {
            return GetSendFeedbackButtonVisibleImpl(control);
        }

        [LogAndIgnoreExceptionAttribute(DefaultReturnValue = false)]
        public bool HasDocument(IRibbonControl control)
        {
            return HasDocumentImpl(control);
        }

        public Image GetButtonImage(IRibbonControl control)
        {
            return GetButtonImageImpl(control);
        }

        public void ToggleRealTime(IRibbonControl control)
        {
            ToggleRealTimeImpl(control);
        }

        public void RunReport(IRibbonControl control)
        {
            RunReportImpl(control);
        }

        public void ShowSettingsWindow(IRibbonControl control)
        {
            ShowSettingsWindowImpl(control);
        }

        public void SendFeedback(IRibbonControl control)
        {
            SendFeedbackImpl(control);
        }

        public void ClearHighlights(IRibbonControl control)
        {
            ClearHighlightsImpl(control);
        }
        #endregion

        #region Private Helpers
        private void UpdateRealTimeButtons()
        {
            // These three ids must match the toggle buttons in the custom UI and the first cases
            // in GetButtonImageImpl; invalidating them makes Office call the label and image
            // callbacks again.
            InvalidateControl("ToggleRealTimeButton");
            InvalidateControl("ToggleRealTimeButtonTabHome");
            InvalidateControl("ToggleRealTimeButtonL");
        }

        private bool GetIsRealTimeOn(IRibbonControl control)
        {
            var window = GetWindow(control);
            // A control with no context or no known window is treated as realtime off.
            return window?.IsRealtimeOn ?? false;
        }

        // Plagiarism report button visible
        public bool Plagiarism_GetVisible(IRibbonControl control)
        {
            return Plagiarism_GetVisibleImpl(control);
        }

        private IOutlookWindow GetWindow(IRibbonControl control)
        {
            var context = control.Context;
            if (context == null)
            {
                return null;
            }

            // The COM context is released right after the lookup, so the callback keeps no
            // reference to the Outlook object.
            var w = OutlookWindowManager.Current.GetWindow(context);
            ComHelper.TryRelease(context);
            return w;
        }

        private OutlookAnalysisManager GetAnalysisManager(IRibbonControl control)
        {
            // Null when the control has no window; HasDocumentImpl and the action handlers rely on
            // this.
            return GetWindow(control)?.AnalysisManager;
        }
        
        private void Invalidate()
        {
            // Once add-in shutdown has begun, no invalidation is sent to the ribbon.
            if (Globals.ThisAddIn.HasShutdownStarted)
            {
                return;
            }

            _ribbon.Invalidate();
        }

        private void InvalidateControl(string controlId)
        {
            if (Globals.ThisAddIn.HasShutdownStarted)
            {
                return;
            }

            _ribbon.InvalidateControl(controlId);
        }

        #endregion

        #region Events

        private void OnWindowHasDocumentChanged(object sender, EventArgs e)
        {
            // A document change may affect the enabled state of many controls, so the whole ribbon
            // is invalidated rather than single ids.
            Invalidate();
        }
        
        private void OnWindowIsRealtimeOnChanged(object sender, EventArgs e)
        {
            UpdateRealTimeButtons();
        }

        [LogAndIgnoreException]
        private void OnFeatureStateChanged(FeatureStateChangedMessage m)
        {
            // Only this flag is handled here; its name must match the one read in
            // Plagiarism_GetVisibleImpl.
            if (m.FeatureName == "PlagiarismReportEnabled")
            {
                InvalidateControl("Plagiarism");
            }
        }
        #endregion

        #region Main Ribbon Impl
        /// <summary>
        /// Suffixes are appended in a fixed order: an enterprise development build with local
        /// models gives "TelroRia Enterprise - Dev - Local", and a plain build gives "TelroRia".
        /// </summary>
        internal static string GetRibbonLabelDefault()
        {
            var label = "TelroRia";
            if (PritenoSettings.Instance.IsEnterprise)
            {
                label += " Enterprise";
            }
            if (CommonUtils.IsDevelopment)
            {
                label += " - Dev";
            }
            if (LocalModels.Current != null)
            {
                label += " - Local";
            }

            return label;
        }

        #endregion

        #region MethodsImpl

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string GetCustomUIImpl(string ribbonID)
        {
            return _customUIBuilder.Build(ribbonID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Ribbon_LoadImpl(IRibbonUI ribbonUI)
        {
            _ribbon = ribbonUI;
            OutlookWindowManager.Current.WindowHasDocumentChanged += OnWindowHasDocumentChanged;
            OutlookWindowManager.Current.WindowIsRealtimeOnChanged += OnWindowIsRealtimeOnChanged;
            Messenger.Default.Register<FeatureStateChangedMessage>(this, OnFeatureStateChanged);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DisposeImpl()
        {
            if (_disposed)
            {
                return;
            }

            OutlookWindowManager.Current.WindowHasDocumentChanged -= OnWindowHasDocumentChanged;
            OutlookWindowManager.Current.WindowIsRealtimeOnChanged -= OnWindowIsRealtimeOnChanged;
            Messenger.Default.Unregister(this);
            _disposed = true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string GetRibbonLabelImpl(IRibbonControl control)
        {
            // Because the label is cached, a later change to the enterprise or local-model state
            // is not reflected in it.
            return _ribbonLabel ?? (_ribbonLabel = GetRibbonLabelDefault());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string GetToggleRealTimeLabelImpl(IRibbonControl control)
        {
            // With no window the state reads as off, so the button offers "Start Realtime".
            return GetIsRealTimeOn(control) ? "Stop Realtime" : "Start Realtime";
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool GetWordCloudButtonVisibleImpl(IRibbonControl control)
        {
            // The word cloud and feedback buttons are both hidden in enterprise mode.
            return !PritenoSettings.Instance.IsEnterprise;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool GetSendFeedbackButtonVisibleImpl(IRibbonControl control)
        {
            return !PritenoSettings.Instance.IsEnterprise;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool HasDocumentImpl(IRibbonControl control)
        {
            // True only when the control resolves to a window that has an analysis manager.
            return GetAnalysisManager(control) != null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Image GetButtonImageImpl(IRibbonControl control)
        {
            // Ids without an explicit case fall through to an image named after the id. For
            // example, "Plagiarism" loads "Plagiarism.png".
            switch (control.Id)
            {
                case "ToggleRealTimeButton":
                case "ToggleRealTimeButtonTabHome":
                case "ToggleRealTimeButtonL":
                    // Which picture is shown depends on the window's current realtime state, which
                    // is why UpdateRealTimeButtons invalidates these ids.
                    return LoadImage(GetIsRealTimeOn(control) ? "realtime.png" : "realtime_off.png");
                case "SettingsButton":
                case "SettingsButtonL":
                    return LoadImage("cog.png");
                case "SendFeedbackButton":
                case "SendFeedbackButtonL":
                    return LoadImage("feedback.png");
                case "WordCloudReportButton":
                    return LoadImage("wordcloud.png");
                case "ClearReportButton":
                    return LoadImage("clearhighlights.png");
                default:
                    return LoadImage($"{control.Id}.png");
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ToggleRealTimeImpl(IRibbonControl control)
        {
            var am = GetAnalysisManager(control);
            if (am != null)
            {
                // When there is no analysis manager nothing is toggled and the buttons are not
                // refreshed.
                am.ToggleRealtime();
                // Refreshes the buttons at once instead of waiting for the
                // WindowIsRealtimeOnChanged event.
                UpdateRealTimeButtons();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RunReportImpl(IRibbonControl control)
        {
            // The Tag is read as "actionName;argument". For example, "Summary;Short" looks up the
            // action "Summary" and passes "Short" and "Summary" on. The Tag must contain a ';'
            // because sep[1] is read unconditionally, and a null Tag is split as an empty string.
            var sep = (control.Tag ?? "").Split(';');
            var a = MenuActionsManager.Instance.GetActionByName(sep[0]);
            var am = GetAnalysisManager(control);
            // The action is looked up even when no window is found, but it runs only if an
            // analysis manager exists.
            am?.DoAction(a, sep[1], sep[0], ProductMetricsLocation.HomeRibbonPane);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ShowSettingsWindowImpl(IRibbonControl control)
        {
            // The settings dialog belongs to the whole add-in, so the control's window plays no
            // part.
            OutlookAddIn.Current.ShowSettingsDialog();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SendFeedbackImpl(IRibbonControl control)
        {
            // Opens the configured feedback URL with the system's default handler.
            Process.Start(PritenoSettings.Instance.FeedbackUrl);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ClearHighlightsImpl(IRibbonControl control)
        {
            // Does nothing when the control has no document window.
            GetAnalysisManager(control)?.ClearAllHighlights();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool Plagiarism_GetVisibleImpl(IRibbonControl control)
        {
            // Re-queried whenever OnFeatureStateChanged invalidates the "Plagiarism" control.
            return FeatureToggleManager.Instance.IsFeatureEnabled("PlagiarismReportEnabled");
        }
        #endregion
    }
}

/*
 * Shows a summary or critique report as HTML in an embedded WebView2. Every public constructor
 * goes through the private one, which wires the view model, shows a wait message and picks the
 * visual state for the report kind. When the view model raises ReportDataLoaded, the content is
 * navigated again, and messages from the page are handed back to the view model. Closing unhooks
 * the owner, disposes the browser and the view model, and raises a flag that stops any pending
 * navigation.
 */
using Newtonsoft.Json.Linq;
using BrideDor.ExtensionMethods;
using BrideDor.Models;
using BrideDor.UIIntegration.Commands;
using BrideDor.Utils;
using BrideDor.Utils.Settings;
using BrideDor.ViewModels.SummaryReport;
using BrideDor.Views.Controls;
using PRITENOOfficeMonitor;
using PRITENOOfficeMonitor.Threading;
using PRITENOOfficeMonitor.Utils;
using MelmeFen;
using MelmeFen.Utils;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using BrideDor.Real_Time;
using BrideDor.Real_time;
using BrideDor.Real_time.Spelling;
using Microsoft.Web.WebView2.Core;

namespace BrideDor.Views.PritenoReports.Summary
{
    public partial class WinSummaryReport : PritenoWindow
    {
        /// <summary>
        /// Set only by Close, so OnClosed can skip tracking a close that came from code.
        /// </summary>
        private bool _closingProgrammatically;
        /// <summary>
        /// Checked by queued navigations, which may still run after the window has closed.
        /// </summary>
        private bool _closed;

        public WinSummaryReport(SummaryReportKind reportKind, IntPtr owner)
            : this(new SummaryReportViewModel(reportKind))
        {
            WindowExtensions.SetOwner(this, owner);
        }

        public WinSummaryReport(SummaryReportKind reportKind, Window owner)
            : this(new SummaryReportViewModel(reportKind))
        {
            Owner = owner;
            if (Owner != null)
                Owner.IsVisibleChanged += OnOwnerIsVisibleChanged;
        }

        public WinSummaryReport(SummaryReportViewModel viewModel, IntPtr owner)
            : this(viewModel)
        {
            WindowExtensions.SetOwner(this, owner);
        }

        public WinSummaryReport(SummaryReportViewModel viewModel, Window owner)
            : this(viewModel)
        {
            Owner = owner;
            if (Owner != null)
                Owner.IsVisibleChanged += OnOwnerIsVisibleChanged;
        }

        /// <summary>
        /// Follows the owner window's visibility: it shows again as a modal dialog when the owner
        /// appears and hides when the owner hides.
        /// </summary>
        private void OnOwnerIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                ShowDialog();
            else Hide();
        }

        /// <summary>
        /// The view model must be set before NavigateToContent and DetermineReportKindState, since
        /// both read VM.
        /// </summary>
        private WinSummaryReport(SummaryReportViewModel viewModel)
        {
            InitializeComponent();
            VM = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            VM.ReportDataLoaded += VM_ReportDataLoaded;
            DataContext = VM;
            // With no content yet, this shows the wait text until ReportDataLoaded triggers
            // another navigation.
            NavigateToContent("Please wait...");
            GoToState(DetermineReportKindState());
        }

        public SummaryReportViewModel VM { get; }

        public void Close()
        {
            // Raised before base.Close, because base.Close runs OnClosed, which reads this flag.
            _closingProgrammatically = true;
            base.Close();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            //  Applicable only for Windows App
            if (PritenoConfig.IsWindowsApp)
            {
                Debug.WriteLine("Activating summary window");
                this.Activate();
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The first layout pass has a default PreviousSize, so the limits stay in place for
            // the initial size and are only cleared once the window has been resized.
            if (sizeInfo.PreviousSize != default(Size))
            {
                LayoutRoot.ClearValue(SizeLimiter.ChildDesiredWidthProperty);
                LayoutRoot.ClearValue(SizeLimiter.ChildDesiredHeightProperty);
            }
        }

        /// <summary>
        /// Queued on the dispatcher so the browser can finish initializing asynchronously. The
        /// closed check is repeated after the await, because the window can close while the wait is
        /// pending.
        /// </summary>
        private void NavigateToContent(string fallbackContent = null)
        {
            this.Dispatcher.BeginInvoke(new Func<Task>(async () =>
            {
                //Abort when window is closed
                if (_closed)
                    return;

                await wb.EnsureInitializedAsync().WithUIContext();

                //Abort when window is closed
                if (_closed)
                    return;

                // Report content takes priority over the fallback text; with neither, an empty
                // page is loaded.
                if (VM.Content == null)
                    wb.NavigateToString(fallbackContent ?? "");
                else
                    wb.NavigateToString(VM.Content);
            }));
        }

        private void VM_ReportDataLoaded(object sender, EventArgs e)
        {
            NavigateToContent();
        }

        private void Wb_CoreWebView2InitializationCompleted(object sender,
            CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // Hooks the page up only after a successful initialization, passing a callback so
                // that the current content state is read each time it is needed.
                HtmlReportHelper.PrepareWebView(wb, () => VM.ContentState);
            }
            else
            {
                GlobalExceptionHandler.LogError(e.InitializationException);
            }
        }

        private void Wb_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Passes the raw JSON text on unchanged; the view model does all parsing.
            VM.ProcessMessage(e.WebMessageAsJson);
        }

        private VisualState DetermineReportKindState()
        {
            // Any report kind other than Critique falls back to the Summary state.
            VisualState state = VM.ReportKind == SummaryReportKind.Critique ? Critique : Summary;
            return state;
        }

        private void GoToState(VisualState state)
        {
            VisualStateManager.GoToElementState(this, state.Name, false);
        }

        protected override void OnClosed(EventArgs e)
        {
            if (Owner != null)
                Owner.IsVisibleChanged -= OnOwnerIsVisibleChanged;

            // Records only closes that the user made, such as with the window's close button.
            if (!_closingProgrammatically)
                VM.TrackUIAction("Close Summary");
            // Raised before the browser is disposed, so navigations still queued return early
            // instead of using the disposed control.
            _closed = true;
            wb.Dispose();
            (VM as IDisposable)?.Dispose();
            base.OnClosed(e);
        }
    }
}

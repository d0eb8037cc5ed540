/*
 * A teaching-tip popup that announces a ready report and offers an "Open Report" button, which
 * closes the popup and raises OpenReportRequested with the report. It closes itself 15 seconds
 * after opening unless the mouse enters it. Closing stops the timer and cleans up its view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PRITENO.UI;
using BrideDor.Views.Controls;

namespace BrideDor.StoryEdit
{
    public partial class ReportReadyPopup : TeachingTip
    {
        private readonly DispatcherTimer _closeTimer;
        private readonly ReportReadyPopupViewModel _viewModel;

        public event EventHandler<ReportHistoryItemInfo> OpenReportRequested;

        public ReportReadyPopup(ReportHistoryItemInfo report)
        {
            App.EnsureApp();
            InitializeComponent();

            // A DispatcherTimer ticks on the UI thread, so the tick handler can set IsOpen
            // directly.
            _closeTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(15),
            };
            _closeTimer.Tick += OnCloseTimerTick;

            _viewModel = new ReportReadyPopupViewModel(report);
            DataContext = _viewModel;

            Opened += OnOpened;
            Closed += OnClosed;
        }

        private void OpenReportButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.TrackUIAction("Open Report");

            // Closes the popup first, so it is gone by the time the handler opens the report.
            IsOpen = false;
            OpenReportRequested?.Invoke(this, _viewModel.Report);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Hovering cancels the auto-close for this opening; nothing in this class starts the
            // timer again on mouse leave.
            _closeTimer.Stop();
        }

        private void OnOpened(object sender, EventArgs e)
        {
            _closeTimer.Start();
        }

        private void OnClosed(object sender, TeachingTipClosedEventArgs e)
        {
            _closeTimer.Stop();

            _viewModel.Cleanup();
        }

        private void OnCloseTimerTick(object sender, EventArgs e)
        {
            // Stopped so the tick fires only once per opening.
            _closeTimer.Stop();
            IsOpen = false;
        }
    }
}

namespace BrideDor.Views.TaskPaneControls
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using BrideDor.StoryEdit;
    using BrideDor.ViewModels;
    using BrideDor.ViewModels.Realtime;
    using BrideDor.Views.Sidebar;
    using MelmeFen.Utils;
    using MelmeFen.ViewModels.Tags;

    /// <summary>
    /// Interaction logic for TaskPaneControl.xaml
    /// </summary>
    [Obfuscation(Exclude = true)]
    public partial class TaskPaneControl : UserControl, IDisposable
    {
        /// <summary>
        /// The analysis view model dependency property
        /// </summary>
        public static readonly DependencyProperty AnalysisViewModelProperty =
            DependencyProperty.Register(nameof(AnalysisViewModel), typeof(AnalysisViewModel), typeof(TaskPaneControl));

        /// <summary>
        /// Gets the view model that is bound to the user control.
        /// </summary>
        /// <value>
        /// The analysis view model.
        /// </value>
        public AnalysisViewModel AnalysisViewModel => this.DataContext as AnalysisViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskPaneControl" /> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public TaskPaneControl(AnalysisViewModel viewModel)
        {
            App.EnsureApp();
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        /// <summary>
        /// Disposes the child controls.
        /// </summary>
        public void Dispose()
        {
            this.ReportsArchive.Dispose();
            this.DockedReportView.Dispose();
        }

        /// <summary>
        /// Scrolls to the specified edit, whether a selected highlight or edit box's location.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="curEdit">The current edit.</param>
        private void ScrollToSelectedEdit(object sender, DocTagViewModel curEdit)
        {
            if (curEdit == null || this.AnalysisViewModel == null)
            {
                return;
            }

            if (curEdit.ParentViewModel is RealtimeViewModel)
            {
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.RealtimeSidebar.ScrollIntoView(curEdit);
                    }),
                    DispatcherPriority.DataBind);
            }
        }

        private void TaskPaneControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.AnalysisViewModel.OnSelectionChanged -= this.ScrollToSelectedEdit;
            this.AnalysisViewModel.OnSelectionChanged += this.ScrollToSelectedEdit;
        }

        private void ReportsArchive_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = this.ReportsArchive.VM;
            if ((bool)e.NewValue)
            {
                viewModel.OnOpen();
            }
            else
            {
                viewModel.OnClose();
            }
        }

        private void ReportsArchive_BackRequested(object sender, EventArgs e)
        {
            this.AnalysisViewModel.CloseFeedbackHistory();
        }

        private void ReportsArchive_OpenReportRequested(object sender, ReportHistoryItemInfo item)
        {
            this.AnalysisViewModel.OpenReportHistoryItem(item);
        }

        private void ReportsArchive_RunCritiqueRequested(object sender, EventArgs e)
        {
            this.AnalysisViewModel.RunCritique();
        }
    }
}

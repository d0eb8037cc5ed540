/*
 * Content dialog that presents a StoryEditIntroViewModel and mirrors that view model's State into
 * a visual state of the same name. It closes when the view model raises GenerationStarted or
 * Dismissed; in the first case it also raises OpenFeedbackHistoryRequested, so the host can show
 * the report history. Closing the dialog calls the view model's Cleanup.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using BrideDor.Views.Controls;

namespace BrideDor.StoryEdit
{
    /// <summary>
    /// Intro popup for story edit.
    /// </summary>
    public partial class StoryEditIntroPopup : ContentDialog
    {
        private readonly StoryEditIntroViewModel _viewModel;

        public event EventHandler OpenFeedbackHistoryRequested;

        /// <summary>
        /// Intro popup for story edit.
        /// </summary>
        public StoryEditIntroPopup(StoryEditIntroViewModel viewModel)
        {
            App.EnsureApp();
            InitializeComponent();
            PrimaryButtonClick += OnPrimaryButtonClick;
            CloseButtonClick += OnCloseButtonClick;
            // A null view model throws here, after InitializeComponent has already run.
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            _viewModel.GenerationStarted += ViewModel_GenerationStarted;
            _viewModel.Dismissed += ViewModel_Dismissed;
            DataContext = _viewModel;
            // Applies the starting state once, since the handler only reacts to later State
            // changes.
            UpdateVisualState();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _viewModel.Cleanup();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(StoryEditIntroViewModel.State))
            {
                UpdateVisualState();
            }
        }

        private void ViewModel_GenerationStarted(object sender, EventArgs e)
        {
            // The dialog closes before the event is raised, so handlers run with the popup already
            // closed.
            Close();
            OpenFeedbackHistoryRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ViewModel_Dismissed(object sender, EventArgs e)
        {
            Close();
        }
        
        private void UpdateVisualState()
        {
            // The visual state name is the State value's ToString, so states in the XAML must be
            // named after the enum members.
            VisualStateManager.GoToElementState(this, _viewModel.State.ToString(), false);
        }

        private void OnPrimaryButtonClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the dialog open on a primary button click; it closes through the
            // view model's GenerationStarted or Dismissed events instead.
            e.Cancel = true;
        }

        private void OnCloseButtonClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _viewModel.TrackUIAction("Close");
        }
    }
}

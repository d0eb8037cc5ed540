/*
 * Shows the chapter-critique launcher as a modal content dialog. The constructor builds a view
 * model for the given mode and binds it as DataContext. The dialog closes itself when that view
 * model raises Dismissed. After closing, callers read Result, which is null if no choice was made.
 */
using BrideDor.Views.Controls;
using PRITENO.UI;
using System;

namespace BrideDor.StoryEdit
{
    /// <summary>
    /// Interaction logic for CritiqueLauncherDialog.xaml
    /// </summary>
    public partial class CritiqueLauncherDialog : ContentDialog
    {
        private readonly CritiqueLauncherViewModel _viewModel;

        public CritiqueLauncherDialog(CritiqueLauncherMode mode) : base()
        {
            App.EnsureApp();

            InitializeComponent();

            // The close button only records a "Close" UI action. It never sets Result, so closing
            // this way leaves Result null.
            this.CloseButtonClick += OnCloseButtonClick;

            _viewModel = new CritiqueLauncherViewModel(mode);
            _viewModel.Dismissed += ViewModel_Dismissed;
            this.DataContext = _viewModel;
        }

        public CritiqueLauncherResult? Result => _viewModel.Result;

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            _viewModel.Cleanup();
        }

        private void ViewModel_Dismissed(object sender, EventArgs e)
        {
            Close();
        }

        private void OnCloseButtonClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _viewModel.TrackUIAction("Close");
        }
    }
}

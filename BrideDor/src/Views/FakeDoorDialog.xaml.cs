/*
 * Dialog that hosts a FakeDoorViewModel, closes when the view model raises CloseRequested and
 * calls the view model's Cleanup once it has closed.
 */
using BrideDor.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views
{
    /// <summary>
    /// Interaction logic for FakeDoorDialog.xaml
    /// </summary>
    public partial class FakeDoorDialog : Controls.ContentDialog
    {
        public FakeDoorDialog(FakeDoorViewModel viewModel)
        {
            InitializeComponent();

            // The view model is required, and it also serves as the data context for the bindings.
            VM = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            VM.CloseRequested += OnCloseRequested;
            DataContext = VM;
        }

        public FakeDoorViewModel VM { get; }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Cleanup runs after the base close logic has finished.
            VM.Cleanup();
        }

        private void OnCloseRequested(object sender, EventArgs e)
        {
            Close();
        }

        private void OnPrimaryButtonClick(object sender, CancelEventArgs e)
        {
            // The click is marked as canceled, so closing is left to the view model's
            // CloseRequested.
            e.Cancel = true;
        }
    }
}

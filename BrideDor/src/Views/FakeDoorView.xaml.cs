/*
 * User control bound to the same view model that raises drag, back and close requests for its host
 * instead of acting on them itself. A close request from the view model is passed on as a back
 * request.
 */
using BrideDor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrideDor.Views
{
    /// <summary>
    /// Interaction logic for FakeDoorView.xaml
    /// </summary>
    public partial class FakeDoorView : UserControl
    {
        public FakeDoorView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        public event EventHandler DragMoveRequested;
        public event EventHandler BackRequested;
        public event EventHandler CloseRequested;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooks the old view model before hooking the new one, so a replaced view model no
            // longer reaches this view.
            if (e.OldValue is FakeDoorViewModel oldModel)
                oldModel.CloseRequested -= VM_CloseRequested;
            if (DataContext is FakeDoorViewModel newModel)
                newModel.CloseRequested += VM_CloseRequested;
        }

        private void VM_CloseRequested(object sender, EventArgs e)
        {
            // Raised as BackRequested rather than CloseRequested, so it reaches the same listeners
            // as the back button.
            BackRequested?.Invoke(this, EventArgs.Empty);
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Raised on mouse down in the header; moving the window is up to whoever handles the
            // event.
            DragMoveRequested?.Invoke(this, EventArgs.Empty);
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            BackRequested?.Invoke(this, EventArgs.Empty);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}

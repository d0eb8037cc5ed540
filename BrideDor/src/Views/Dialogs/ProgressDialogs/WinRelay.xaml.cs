/*
 * Progress window whose close and cancel buttons both call Cancel on the ProgressViewModel
 * expected as DataContext; App.EnsureApp runs before InitializeComponent.
 */
using BrideDor.ViewModels.AACommon;
using BrideDor.Views.Controls;
using System.Windows;

namespace BrideDor.Views.Dialogs.ProgressDialogs
{
    /// <summary>
    /// Interaction logic for WinRelay.xaml
    /// </summary>
    public partial class WinRelay : PwaWindow
    {
        public WinRelay()
        {
            App.EnsureApp();

            this.InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Cancel()
        {
            ((ProgressViewModel) this.DataContext).Cancel();
            CancelButton.IsEnabled = false;
        }
    }
}

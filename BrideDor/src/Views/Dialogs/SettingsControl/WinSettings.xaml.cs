/*
 * Settings window that requires a SettingsViewModel. It sets the window icon and binds the view
 * model. After the first render it switches from automatic to manual sizing. It calls the view
 * model's Cleanup once the window has closed.
 */
using BrideDor.ViewModels.SettingsPwa;
using BrideDor.Views.Controls;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace BrideDor.Views.Dialogs.SettingsControl
{
    /// <summary>
    /// Interaction logic for WinSettings.xaml
    /// </summary>
    public partial class WinSettings : PwaWindow
    {
        private readonly SettingsViewModel _viewModel;

        public WinSettings( SettingsViewModel viewModel )
        {
            this.InitializeComponent();

            this.Icon = new BitmapImage( new Uri( "pack://application:,,,/BrideDor;component/Assets/pwa.ico" ) );
            _viewModel = viewModel ?? throw new ArgumentNullException( nameof(viewModel) );

            this.DataContext = _viewModel;
        }

        protected override void OnContentRendered( EventArgs e )
        {
            base.OnContentRendered( e );

            // Now that the window is visible, adjust the height so the
            // user can scroll.
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosed( EventArgs e )
        {
            base.OnClosed( e );
            
            _viewModel.Cleanup();
        }
    }
}

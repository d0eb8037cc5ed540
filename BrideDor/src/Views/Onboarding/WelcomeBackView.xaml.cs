/*
 * Shows the welcome-back dialog: the constructor binds it to a WelcomeBackViewModel built from the
 * service and the Windows Forms owner window, and once loaded the window is centred on its owner
 * with no size given, unlike the sign-up window.
 */
using System.Windows;
using BrideDor.ExtensionMethods;
using BrideDor.Managers;
using BrideDor.Stategies.Product;
using BrideDor.ViewModels.Onboarding;
using BrideDor.Views.Dialogs;

namespace BrideDor.Views.Onboarding
{
    public partial class WelcomeBackView : ICloseable
    {
        public WelcomeBackView(IPritenoService pritenoService, System.Windows.Forms.IWin32Window owner)
        {
            InitializeComponent();
			DataContext = new WelcomeBackViewModel(pritenoService, owner);
            Loaded += OnLoaded;
        }

        

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.CenteredOwner();
        }
    }
}

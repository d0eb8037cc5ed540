using System.Windows.Navigation;
using BrideDor.ExtensionMethods;

namespace BrideDor.Views.Dialogs.LoginDialog
{
    public partial class LoginDialog
    {
        /// <summary>
        /// The site leaves the login page once the user has signed in; the page it lands on carries
        /// the session cookies that Login reads.
        /// </summary>
        private void DocumentCompleted(object sender, NavigationEventArgs e)
        {
            if (e.Uri == null || e.Uri.AbsolutePath.EqualsIgnoreCase("/en/applogin/login") || e.Uri.Scheme == "about") return;
            Login();
        }
    }
}

using System.Windows.Navigation;
using BrideDor.ExtensionMethods;

namespace BrideDor.Views.Onboarding
{
    public partial class SignupView
    {
        /// <summary>
        /// The site leaves the registration page once the account exists and the user is signed in;
        /// the page it lands on carries the session cookies that Login reads.
        /// </summary>
        private void DocumentCompleted(object sender, NavigationEventArgs e)
        {
            if (e.Uri == null || e.Uri.AbsolutePath.EqualsIgnoreCase("/en/applogin/register") || e.Uri.Scheme == "about") return;
            Login();
        }
    }
}

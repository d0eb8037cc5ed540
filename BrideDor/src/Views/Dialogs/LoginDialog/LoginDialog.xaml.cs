/*
 * Hosts the sign-in web page in a dialog and turns its outcome into the dialog result. The
 * constructor sets up the embedded browser and navigates to the view model's login URL, passing
 * the stored licence code and email URL-encoded as query parameters. Navigation to the register
 * path closes the dialog with a sign-up close reason. The forgotten-password path opens in an
 * external process instead. Login reads the page's cookies and, on success, stores and broadcasts
 * the user details and checks the licence before returning true.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;
using System.Windows;
using System.Windows.Navigation;
using mshtml;
using BrideDor.ExtensionMethods;
using BrideDor.Messages;
using BrideDor.Utils;
using BrideDor.ViewModels.Login;
using GalaSoft.MvvmLight.Messaging;
using TelroRia.SDK.Model;

namespace BrideDor.Views.Dialogs.LoginDialog
{
    public partial class LoginDialog : Window
    {
        private readonly LoginViewModel _loginViewModel;

        private readonly int WindowCaptionHeight = System.Windows.Forms.SystemInformation.ToolWindowCaptionHeight;

        private readonly List<object> _comObjects = new List<object>();

        public LoginDialog(LoginViewModel loginViewModel)
        {
            InitializeComponent();
            _loginViewModel = loginViewModel;
            Loaded += OnLoaded;
            new WebBrowserHostUIHandler(webBrowser);
            WebBrowserExtensions.SupressCookiePersist();
            WebBrowserExtensions.DisableJavaScriptErrorWarning(webBrowser);

            webBrowser.LoadCompleted += DocumentCompleted;
            webBrowser.Navigating += OnNavigating;

            webBrowser.Navigate($"{loginViewModel.LoginUrl}?licenceCode={HttpUtility.UrlEncode(PritenoSettings.Instance.LicenceCode)}&email={HttpUtility.UrlEncode(PritenoSettings.Instance.Email)}&platform=win-office");
        }

        private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // AbsolutePath leaves out the query string, so links that carry parameters still
            // match.
            if (e.Uri.AbsolutePath.EqualsIgnoreCase("/en/applogin/register"))
            {
                e.Cancel = true;
                OnSignUpClicked();
                return;
            }

            if (e.Uri.AbsolutePath.EqualsIgnoreCase("/en/Account/ForgottenPassword"))
            {
                e.Cancel = true;
                Process.Start(e.Uri.ToString());
            }
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // This runs however the window closes, including the Close calls made by the sign-up
            // and cancel handlers.
            WebBrowserExtensions.EndBrowserSession();
            webBrowser.Dispose();

            base.OnClosed(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The caption height is added so that the area below the title bar stays 668 units
            // tall.
            this.CenteredOwner(450, 668 + WindowCaptionHeight);
        }

        private bool OnCancelVerifyingEmail()
        {
            DialogResult = false;
            this.Close();
            return true;
        }


        private bool OnSignUpClicked()
        {
            DialogResult = false;
            this.Close();
            this.SetCloseReason("ShowSignUpDialog");
            return true;
        }

        private void Login()
        {
            var htmlDocument = webBrowser.Document as IHTMLDocument2;
            // A null result means no user details were found, so the dialog result becomes false;
            // setting DialogResult on a modal window also closes it.
            var details = _loginViewModel.CheckLogin(htmlDocument.cookie);
            if (details != null)
            {
                User.Current = details;
                Messenger.Default.Send(new GetUserDetailsCompletedMessage(details));
                _loginViewModel.CheckLicence();
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
        }
    }
}

/*
 * Shows the web registration page in an embedded browser and steers selected links out of it. The
 * constructor sets a SignupViewModel as data context, hooks the load and navigation events and
 * navigates to the view model's register address. OnNavigating cancels navigation to the terms and
 * privacy paths, opening them through Process.Start. It also cancels the app login path and closes
 * the window with a false result and a "ShowLoginDialog" close reason. Closing ends the browser
 * session and disposes the control.
 */
using System.Collections.Generic;
using BrideDor.ExtensionMethods;
using BrideDor.Hooks;
using BrideDor.Messages;
using BrideDor.PritenoService;
using BrideDor.Utils;
using BrideDor.ViewModels.Onboarding;
using BrideDor.ViewModels.Login;
using BrideDor.Views.Login;
using BrideDor.Views.Office;
using TelroRia.SDK.Model;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using BrideDor.Managers;
using BrideDor.Stategies.Product;
using BrideDor.ViewModels;
using BrideDor.Utils.Analytics;
using BrideDor.Views.Onboarding.Ribbon;
using BrideDor.Views.Wpf;
using PRITENOOfficeMonitor.Contracts;
using MelmeFen.OptionsDialog;
using System.Windows.Navigation;
using AppDomainToolkit;
using GalaSoft.MvvmLight.Messaging;
using mshtml;

namespace BrideDor.Views.Onboarding
{
    /// <summary>
    /// Interaction logic for SignupView.xaml
    /// </summary>
    public partial class SignupView: Window
    {
        private readonly IPritenoService _pritenoService;
        private readonly List<object> _comObjects = new List<object>();

        public SignupView(IPritenoService pritenoService)
        {
            InitializeComponent();
            var vm = new SignupViewModel();
            DataContext = vm;
            _pritenoService = pritenoService;

            Loaded += OnLoaded;
            var handler = new WebBrowserHostUIHandler(webBrowser);
            WebBrowserExtensions.SupressCookiePersist();
            webBrowser.DisableJavaScriptErrorWarning();
            webBrowser.LoadCompleted += DocumentCompleted;
            webBrowser.Navigating += OnNavigating;

            // The browser is configured and every handler attached before this call, so the first
            // load already passes through OnNavigating and DocumentCompleted.
            webBrowser.Navigate(vm.RegisterUrl);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The session is ended before the browser control is disposed and before base.OnClosed
            // raises Closed.
            WebBrowserExtensions.EndBrowserSession();
            webBrowser.Dispose();
            base.OnClosed(e);
        }



		private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri.AbsolutePath.EqualsIgnoreCase("/en/Home/TermsOfService") ||
                e.Uri.AbsolutePath.EqualsIgnoreCase("/en/Home/Privacy"))
            {
                e.Cancel = true;
                Process.Start(e.Uri.ToString()); 
                return;
            }

            // Any other path, registration pages included, keeps loading in the embedded browser.
            if (e.Uri.AbsolutePath.EqualsIgnoreCase("/en/applogin/login"))
            {
                e.Cancel = true;
                OnLoginClicked();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The height is 545 plus the title bar height, e.g. 575 for a 30-pixel bar.
            this.CenteredOwner(450, 545 + this.GetTitleBarHeight());
        }

        private bool OnLoginClicked()
        {
            DialogResult = false; //this closes dialog in wrapper
            Close();
            this.SetCloseReason("ShowLoginDialog");
            return true;
        }

        private bool OnCancelVerifyingEmail()
        {
            DialogResult = false; //this closes dialog in wrapper
            Close();

            return true;
        }

        private void Login()
        {
            var doc = webBrowser.Document as IHTMLDocument2;
            LoginViewModel model = new LoginViewModel(_pritenoService);

            var user = model.CheckLogin(doc.cookie);
            if (user != null)
            {
                User.Current = user;
                Messenger.Default.Send(new GetUserDetailsCompletedMessage(user));
                model.CheckLicence();
                DialogResult = true;
                return;
            }
            DialogResult = false;
        }
    }
}

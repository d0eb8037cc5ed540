using System;
using System.Windows;
using BrideDor;
using BrideDor.ExtensionMethods;
using BrideDor.PwaService;
using BrideDor.Utils;
using BrideDor.ViewModels.Login;
using BrideDor.Views.Dialogs.LoginDialog;
using BrideDor.Views.Onboarding;
using GalaSoft.MvvmLight.Ioc;

namespace PRITENOOnboarding
{
    /// <summary>
    /// Makes sure the user is signed in with a valid licence before a feature runs. Without a usable
    /// session (none stored, or the server rejected it) the login dialog is shown, or the sign-up page on
    /// a first run without an account; each can pass to the other. A signed-in user whose licence the
    /// service does not confirm gets the welcome-back dialog (check licence, start trial, purchase) and
    /// passes only if the service confirms the licence afterwards.
    /// </summary>
    public class Authenticator
    {
        public static Authenticator Current { get; } = new Authenticator();

        private readonly IPwaService _service = new BrideDor.PwaService.PwaService();

        public bool? AuthenticateUser()
        {
            var settings = PritenoSettings.Instance;
            App.EnsureApp();
            var owner = SimpleIoc.Default.GetInstance<IDialogOwnerProvider>().GetDialogOwner();

            if (!settings.IsEnterprise && !AuthenticationService.Current.HasValidSession)
            {
                var signedIn = ShowSignIn(settings, owner);
                if (signedIn != true) return signedIn;
            }

            if (IsLicenceValid(settings)) return true;
            // The licence check found the stored session expired: sign in again.
            if (!settings.IsEnterprise && !AuthenticationService.Current.HasValidSession) return AuthenticateUser();

            var welcome = new WelcomeBackView(_service, new OwnerWindow(owner));
            welcome.SetOwner(owner);
            welcome.ShowDialog();
            return IsLicenceValid(settings);
        }

        private bool IsLicenceValid(PritenoSettings settings)
        {
            return _service.ValidLicence(settings, out _).IsValid == true;
        }

        private bool? ShowSignIn(PritenoSettings settings, IntPtr owner)
        {
            var signUp = (settings.IsFirstLoad ?? true) && !settings.HasAccount;
            while (true)
            {
                Window dialog = signUp ? new SignupView(_service) : new LoginDialog(new LoginViewModel(_service));
                dialog.SetOwner(owner);
                var result = dialog.ShowDialog();
                if (result == true)
                {
                    // The dialog stored the session from the page's cookies; the shared sign-in state follows it.
                    AuthenticationService.Current.SignIn(settings.SessionId ?? 0, settings.SessionName, User.Current);
                    return true;
                }

                switch (dialog.GetCloseReason())
                {
                    case "ShowSignUpDialog":
                        signUp = true;
                        break;
                    case "ShowLoginDialog":
                        signUp = false;
                        break;
                    default:
                        return result;
                }
            }
        }

        private class OwnerWindow : System.Windows.Forms.IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}

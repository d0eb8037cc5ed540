/*
 * Keeps one shared view of whether the user is signed in, read from the persisted settings, and
 * turns changes to it into SignedIn and SignedOut events. Sign-in and sign-out write the settings
 * and save them. A settings reload is bracketed by Reloading and Reloaded, so the state before and
 * after can be compared. The Session object is rebuilt only when the stored session id, name or
 * licence no longer match it, and a 401 while loading the user marks it invalid.
 */
using System;
using System.ComponentModel;
using MelmeFen;
using GalaSoft.MvvmLight;
using BrideDor.Utils;
using MelmeFen.Utils;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using PRITENOServiceShared;

namespace BrideDor.PwaService
{
    public class AuthenticationService : ObservableObject
    {
        public static AuthenticationService Current { get; } = new AuthenticationService();
        private readonly PwaSettings _settings;
        /// <summary>
        /// Sign-in state captured in OnSettingsReloading and compared in OnSettingsReloaded to
        /// decide which event, if any, to raise.
        /// </summary>
        private bool _wasSignedIn;

        private AuthenticationService()
        {
            _settings = PwaSettings.Instance;
            _settings.Reloading += OnSettingsReloading;
            _settings.Reloaded += OnSettingsReloaded;

            UpdateSession();
            User = new User(this);
            User.LoadCompleted += OnLoadUserCompleted;
        }

        public Session Session { get; private set; }
        public bool HasValidSession => Session is { IsInvalid: false };
        public User User { get; }
        public bool IsSignedIn => _settings.IsSessionOrLicenseSet();

        public event EventHandler<SignedInEventArgs> SignedIn;

        public event EventHandler SignedOut;

        public void SignIn(long sessionId, string sessionName, AppUserDetails userDetails)
        {
            _settings.SessionId = sessionId;
            _settings.SessionName = sessionName;
            _settings.HasAccount = true;
            if (PwaConfig.IsOffice)
            {
                _settings.IsFirstLoad = false;
            }
            _settings.Save();

            OnSignedIn(userDetails);
        }

        public void SignOut()
        {
            _settings.SessionId = null;
            _settings.SessionName = null;
            _settings.LicenceCode = null;
            _settings.Save();

            OnSignedOut();
        }

        private void UpdateSession()
        {
            if (IsSessionCurrent())
            {
                return;
            }
            // Session is null exactly when nothing is signed in. A new object is created, so any
            // IsInvalid flag set on the old one does not carry over.
            Session = IsSignedIn ? new Session(_settings.SessionId, _settings.SessionName, _settings.LicenceCode) : null;
        }

        private void OnSignedIn(AppUserDetails userDetails)
        {
            UpdateSession();
            // Listeners run on the dispatcher thread. When this is called from another thread the
            // notification is queued, so listeners see it after this method returns.
            TaskRunner.Instance.Dispatcher.BeginInvokeIfRequired(() =>
            {
                RaisePropertyChanged(nameof(IsSignedIn));
                SignedIn?.Invoke(this, new SignedInEventArgs(userDetails));
            });
        }

        private void OnSignedOut()
        {
            UpdateSession();
            TaskRunner.Instance.Dispatcher.BeginInvokeIfRequired(() =>
            {
                RaisePropertyChanged(nameof(IsSignedIn));
                SignedOut?.Invoke(this, EventArgs.Empty);
            });
        }

        private void OnLoadUserCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error is ApiException { ErrorCode: 401 } && Session is { } session)
            {
                // Only an HTTP 401 invalidates the session; other load errors leave it usable.
                session.IsInvalid = true;
            }
        }

        private void OnSettingsReloading(object sender, EventArgs e)
        {
            _wasSignedIn = IsSignedIn;
        }

        private void OnSettingsReloaded(object sender, EventArgs e)
        {
            if (IsSignedIn)
            {
                // A changed session id, name or licence while still signed in counts as a fresh
                // sign-in. The event then carries null user details.
                if (!_wasSignedIn || !IsSessionCurrent())
                {
                    OnSignedIn(null);
                }
            }
            else if (_wasSignedIn)
            {
                OnSignedOut();
            }
        }

        private bool IsSessionCurrent()
        {
            var session = Session;
            return IsSignedIn
                ? session != null && session.Id == _settings.SessionId && session.Name == _settings.SessionName && session.LicenceCode == _settings.LicenceCode
                : session == null;
        }
    }
}

/*
 * Keeps a cached copy of the signed-in user's details and two settings objects, fetched from the
 * web API on sign-in, every 30 minutes, on the first read of Details and when a caller asks for a
 * refresh of stale data. Each fetch captures the current session and drops its result if the
 * session object has changed by the time the response arrives. Network calls run on a background
 * thread. LoadAsync switches back to the foreground before it assigns Details, so the change
 * events are raised there. StartSessionTracker listens to DetailsChanged and records a
 * session-start event whenever a different user id appears.
 */
using TelroRia.SDK.Api;
using TelroRia.SDK.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using MelmeFen;
using MelmeFen.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using BrideDor.Messages;
using BrideDor.PwaService;
using PRITENOServiceShared;
using PRITENOOfficeMonitor;


namespace BrideDor
{
    public static class StartSessionTracker
    {
        /// <summary>
        /// Bound once, when the class is first used, to the User of AuthenticationService.Current
        /// at that moment; the field is readonly, so a later replacement of Current is not
        /// followed.
        /// </summary>
        private static readonly User _user = AuthenticationService.Current.User;
        private static bool _started;
        /// <summary>
        /// Id of the last user a session start was recorded for; null until the first one.
        /// </summary>
        private static long? _lastUserId;

        public static void Start()
        {
            // Repeated calls do nothing, so the handler is attached only once.
            if (_started) return;
            _started = true;

            // Checked up front because details may already be loaded before the handler is
            // attached.
            TrackIfUserIdChanged();
            _user.DetailsChanged += OnUserDetailsChanged;
        }

        private static void OnUserDetailsChanged(object sender, EventArgs e)
        {
            TrackIfUserIdChanged();
        }

        private static void TrackIfUserIdChanged()
        {
            // Reading Details can itself start a background load when the user is signed in but
            // not yet loaded.
            var details = _user.Details;
            // Signing out sets Details to null and returns here with _lastUserId unchanged. A user
            // who signs out and back in with the same id, say 7, is not tracked again, while
            // switching to id 8 is.
            if (details is null) return;

            if (details.Id != _lastUserId)
            {
                _lastUserId = details.Id;
                Track();
            }
        }

        /// <summary>
        /// Calls to this method are kept only in builds that define the RELEASE symbol, so other
        /// builds send nothing.
        /// </summary>
        [System.Diagnostics.Conditional("RELEASE")]
        private static void Track()
        {
#pragma warning disable 4014
            // The post is started and not awaited; neither its result nor any failure is observed
            // here.
            PwaApiFactory.EditActionApi().PostAsync(new AppEditActionApiModel(PwaConfig.Product, AppEditActionApiModel.ActionTypeEnum.StartSession));
#pragma warning restore 4014
            AppInsights.TrackEvent(ProductMetricsType.Action, AnalyticEvents.StartSession);
        }
    }

    public class User : ObservableObject, IUser
    {
        private readonly AuthenticationService _authService;
        /// <summary>
        /// Thread-pool timer that requests a reload every 30 minutes, first firing 30 minutes after
        /// construction.
        /// </summary>
        private readonly Timer _refreshTimer;
        /// <summary>
        /// 1 while AutoLoadAsync runs a load and 0 otherwise; it is changed only through
        /// Interlocked.
        /// </summary>
        private int _autoLoadInProgress;
        private AppUserDetails _details;
        private AnalysisSettingsResponse _analysisSettings;
        private SimpleStyleGuideUserSettings _simpleStyleGuideSettings;
        /// <summary>
        /// UTC time of the last successful load, stored via DateTime.ToBinary so it can be read and
        /// written atomically; 0 means never loaded.
        /// </summary>
        private long _lastLoaded;
        /// <summary>
        /// Cleared once the first load attempt ends, whether it succeeded or not, so only a 401 on
        /// that first attempt prompts for login.
        /// </summary>
        private bool _neverLoaded = true;

        internal User(AuthenticationService authenticationService)
        {
            _authService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            _authService.SignedIn += OnSignedIn;
            _authService.SignedOut += OnSignedOut;

            var period = TimeSpan.FromMinutes(30);
            _refreshTimer = new Timer(RefreshTimerCallback, null, period, period);
        }

        public event EventHandler DetailsChanged;
        public event EventHandler<IsPremiumChangedEventArgs> IsPremiumChanged;

        /// <summary>
        /// Fires when a load attempt completes, successfully, canceled or not. It is not fired when a redundant
        /// load request is ignored.
        /// </summary>
        internal event AsyncCompletedEventHandler LoadCompleted;

        public AppUserDetails Details
        {
            get
            {
                // Reading details that are not loaded yet starts a background load and returns
                // null for now; callers learn of the result through DetailsChanged.
                if (_details is null && _authService.IsSignedIn) AutoLoadAsync();
                return _details;
            }
            private set
            {
                var oldIsPremium = _details?.IsPremium;
                // Set returns false when the new value equals the old one, and then neither event
                // fires.
                if (Set(ref _details, value))
                {
                    DetailsChanged?.Invoke(this, EventArgs.Empty);

                    var newIsPremium = value?.IsPremium;
                    // Compared as nullable values, so going from null (no details) to false counts
                    // as a change, as does clearing the details of a loaded user.
                    if (oldIsPremium != newIsPremium)
                        IsPremiumChanged?.Invoke(this, new IsPremiumChangedEventArgs(oldIsPremium, newIsPremium));
                }
            }
        }
        public bool IsLoaded => _details != null;

        /// <summary>The details of the signed-in user; the sign-in dialogs set them when a login succeeds.</summary>
        public static AppUserDetails Current
        {
            get => AuthenticationService.Current.User.Details;
            set => AuthenticationService.Current.User.Details = value;
        }
        public bool? IsPremium => Details?.IsPremium;
        public PremiumLicenceType? PremiumType => (PremiumLicenceType?)Details?.PremiumType;
        /// <summary>
        /// False until analysis settings are loaded; once they are loaded, a missing server value
        /// counts as true.
        /// </summary>
        public bool BlockSendingAngryEmails => _analysisSettings != null && (_analysisSettings.BlockSendingAngryEmails ?? true);

        public bool? CanEditSimpleStyleGuide => _simpleStyleGuideSettings?.CanEdit;

        private DateTime? LastLoaded
        {
            get
            {
                var lastLoaded = Interlocked.Read(ref _lastLoaded);
                // Interlocked.Read keeps the 64-bit read whole when the timer thread and the UI
                // thread touch the field at once.
                return lastLoaded == 0 ? null : (DateTime?)DateTime.FromBinary(lastLoaded);
            }
            set => _ = Interlocked.Exchange(ref _lastLoaded, DateTime.UtcNow.ToBinary());
        }

        public bool HasFeature(string feature)
        {
            if (string.IsNullOrEmpty(feature)) return false;
            // An override that has a value wins over the server list in either direction; an
            // override entry holding null falls through to the list.
            if (PwaSettings.Instance.FeatureOverrides is { } overrides && overrides.TryGetValue(feature, out var value) && value.HasValue)
                return value.Value;
            // Matching ignores case. With no details loaded the answer is false, and reading
            // Details here may start a load.
            return Details?.Features.Contains(feature, StringComparer.OrdinalIgnoreCase) ?? false;
        }

        public async Task LoadAsync()
        {
            var session = _authService.Session; // Remember current session because we only set per-user data on the same user.
            if (session == null || session.IsInvalid) return;

            // After a 403 the session is blocked for a minute. Inside that window the call waits 5
            // seconds and returns without fetching, and when it runs through AutoLoadAsync the
            // in-progress flag stays held for those 5 seconds, which throttles further auto-loads.
            if (session.ForbiddenUntil != null)
            {
                if (DateTime.Now > session.ForbiddenUntil)
                {
                    session.ForbiddenUntil = null;
                }
                else
                {
                    await Task.Delay(5000);
                    return;
                }
            }

            AppUserDetails userDetails = null;
            Exception error = null;
            try
            {
                // Perform network activity on background thread.
                await ThreadSwitcher.ResumeBackground();
                userDetails = await PwaApiFactory.AuthApi().GetUserDetailsAsync(info: PwaApiFactory.CreateSessionInfo(session.Id, session.Name));
            }
            catch (Exception ex)
            {
                if (HasSessionChanged()) return; // Error on stale request, ignore.

                error = ex;

                bool reportError = true;
                if (ex is TelroRia.SDK.Client.ApiException apiError)
                {
                    switch (apiError.ErrorCode)
                    {
                        // Status 0 and 502 are treated as transient and are not logged.
                        case 0:
                        case 502: // Various HTTP errors. No additional logging required.
                            reportError = false;
                            break;
                        // A 401 marks the session invalid, so later loads return at the top until
                        // a new session exists. On the first load in the Windows app it also asks
                        // the UI thread to show the login prompt, and the error is still logged.
                        case 401:
                            session.IsInvalid = true;
                            if (_neverLoaded && PwaConfig.IsWindowsApp)
                                TaskRunner.Instance.BeginInvoke(() => Messenger.Default.Send(new LoginRequestedMessage()));
                            break;
                        // Example: forbidden at minute 0, calls before minute 1 wait and return,
                        // and the first call after that clears the block and fetches.
                        case 403:
                            reportError = false;
                            session.ForbiddenUntil = DateTime.Now.AddMinutes(1);
                            break;
                    }
                }

                if (reportError)
                    GlobalExceptionHandler.LogError(ex);
            }
            finally
            {
                // Runs even for the early return on a changed session.
                _neverLoaded = false;
            }

            if (userDetails != null)
            {
                // Both settings loads are started without being awaited; they run through
                // CallApiAsync, which swallows their errors.
                _ = LoadAnalysisSettingsAsync();
                _ = LoadSimpleStyleGuideSettingsAsync();
            }

            // Update state on main thread.
            await ThreadSwitcher.ResumeForeground();

            // A sign-out or a new session during the fetch discards the result, and LoadCompleted
            // is not raised.
            if (HasSessionChanged()) return;

            if (userDetails != null)
            {
                Details = userDetails;
                LastLoaded = DateTime.UtcNow;
            }

            // The error is null on success, and the canceled flag is always false.
            LoadCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, false, null));

            bool HasSessionChanged() => session != _authService.Session;
        }

        public void BeginAutoLoad() => _ = AutoLoadAsync();

        public void BeginRefreshIfStale()
        {
            const int staleMinutes = 5;
            // Reloads when nothing has been loaded yet or the last success is more than 5 minutes
            // old: a load 4 minutes ago does nothing, one 6 minutes ago triggers a reload.
            if (!(LastLoaded is { } lastLoaded) || DateTime.UtcNow - lastLoaded > TimeSpan.FromMinutes(staleMinutes))
                BeginAutoLoad();
        }

        public Task SetBlockSendingAngryEmailsAsync(bool value)
        {
            return CallApiAsync(async hasSessionChanged =>
            {
                // The cached value changes at once, before the server is read or written.
                if (_analysisSettings != null)
                    _analysisSettings.BlockSendingAngryEmails = value;

                var api = PwaApiFactory.SettingsApi();
                // The current server settings are read first so that every other field of the save
                // request carries its existing value.
                var original = await api.GetSettingsAsync();
                // Skips the save if the user signed out or changed during the read.
                if (hasSessionChanged()) return;
                await api.SaveSettingsAsync(new SaveAnalysisSettingsRequest
                {
                    BlockSendingAngryEmails = value,

                    ComboReports = original.ComboReports,
                    DefaultReports = original.DefaultReports,
                    MaximumRepeatCharacterDistance = original.MaximumRepeatCharacterDistance,
                    MinimumPhraseOccurrences = original.MinimumPhraseOccurrences,
                    MinimumPhraseWordLength = original.MinimumPhraseWordLength,
                    ShowCliches = original.ShowCliches,
                    ShowDiction = original.ShowDiction,
                    ShowRedundant = original.ShowRedundant,
                    ShowVague = original.ShowVague
                });
            });
        }

        private async Task AutoLoadAsync()
        {
            // Exchange returns the old flag, so only the caller that sees 0 runs a load;
            // overlapping calls from the timer, the Details getter or sign-in return at once.
            if (Interlocked.Exchange(ref _autoLoadInProgress, 1) == 0)
            {
                // The flag is reset in finally so that a failed load does not block later ones.
                try { await LoadAsync(); }
                finally { _ = Interlocked.Exchange(ref _autoLoadInProgress, 0); }
            }
        }

        private void OnSignedIn(object sender, SignedInEventArgs e)
        {
            // A sign-in that already carries details uses them directly and fetches only the
            // settings not yet cached; otherwise a full load is started.
            if (e.UserDetails != null)
            {
                Details = e.UserDetails;
                if (_analysisSettings == null) _ = LoadAnalysisSettingsAsync();
                if (_simpleStyleGuideSettings == null) _ = LoadSimpleStyleGuideSettingsAsync();
            }
            else
            {
                BeginAutoLoad();
            }
        }

        private void OnSignedOut(object sender, EventArgs e)
        {
            // Setting Details to null raises DetailsChanged, and also IsPremiumChanged when the
            // old premium flag was not null.
            Details = null;
            _analysisSettings = null;
            _simpleStyleGuideSettings = null;
        }

        private void RefreshTimerCallback(object state)
        {
            // Runs on a thread-pool thread; the auto-load guard keeps it from overlapping a load
            // already in flight.
            BeginAutoLoad();
        }

        private Task LoadAnalysisSettingsAsync()
        {
            // Analysis settings are fetched only for the Google Docs add-on; for other products
            // they stay null and BlockSendingAngryEmails reads false.
            if (PwaConfig.Product != PWAProduct.GoogleDocsAddon)
                return Task.CompletedTask;

            return CallApiAsync(async hasSessionChanged =>
            {
                var response = await PwaApiFactory.SettingsApi().GetSettingsAsync();
                if (hasSessionChanged()) return;
                _analysisSettings = response;
            });
        }

        private Task LoadSimpleStyleGuideSettingsAsync()
        {
            return CallApiAsync(async hasSessionChanged =>
            {
                var response = await PwaApiFactory.SimpleStyleGuideApi().GetSimpleStyleGuideSettingsAsync();
                if (hasSessionChanged()) return;
                _simpleStyleGuideSettings = response;
            });
        }

        /// <summary>
        /// Calls the specified API on a background thread, ignoring any exception it throws.
        /// </summary>
        /// <param name="function">The function to perform. The function should return as soon as
        /// as possible when the <c>hasSessionChanged</c> delegate returns <c>true</c>. The delegate
        /// <c>hasSessionChanged</c> is safe to call either on the main or a background thread.</param>
        private async Task CallApiAsync(
            Func<Func<bool>, Task> function)
        {
            // Record the session we're loading for so we can check if the user
            // logs out while the API perform is in progress.
            var session = _authService.Session;

            try
            {
                // Perform network activity on background thread.
                await ThreadSwitcher.ResumeBackground();
                // The function receives HasSessionChanged and checks it after its awaits before
                // storing anything.
                await function(HasSessionChanged);
            }
            catch
            {
                // Ignore exceptions as the caller currently has no sane way of recovering.
            }

            // Compares by reference against the session captured before the switch to the
            // background thread.
            bool HasSessionChanged() => session != _authService.Session;
        }
    }
}

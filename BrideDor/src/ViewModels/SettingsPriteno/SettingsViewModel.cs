/*
 * Backs the settings window. On construction it builds the writing-style list and the commands,
 * copies stored values from PritenoSettings into bindable properties, and subscribes to
 * user-detail changes so the title and subscription fields refresh. Edits stay in memory until the
 * Done command calls SaveSettings; subclasses can extend this through the virtual InitCommands,
 * LoadCurrentSettings and SaveSettings. The link commands open website pages and add a one-time
 * access code when a session exists. Sign-out clears the licence code property, signs out of the
 * authentication service and drops the website session held by an embedded WebView2; Cleanup
 * releases the subscription and that view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using BrideDor.PritenoService;
using BrideDor.Rephrase;
using BrideDor.Spark;
using BrideDor.Views.Controls;
using BrideDor.Views.Dialogs;
using PRITENOOfficeMonitor;
using MelmeFen;
using MelmeFen.Utils;
using MelmeFen.ViewModels;
using PRITENOServiceShared;
using PRITENOUtils;
using TelroRia.SDK.Api;
using TelroRia.SDK.Model;
using UrlCombineLib;

namespace BrideDor.ViewModels.SettingsPriteno
{
    public class SettingsViewModel : ViewModelBase
    {
        private PritenoSettings _pritenoSettings;

        private readonly AuthenticationService _authService = AuthenticationService.Current;

        public string AddInVersion { get; } = CommonUtils.GetCurrentAssemblyVersion();

        /// <summary>
        /// Order matters here. LoadCurrentSettings assigns _pritenoSettings, which CanSignOut and
        /// Title read, and SettingsLoaded is set only afterwards so that loading the stored values
        /// does not send on/off metric events.
        /// </summary>
        public SettingsViewModel(IPritenoService pritenoService)
        {
            PritenoService = pritenoService ?? throw new ArgumentNullException(nameof(pritenoService));
            LoadWritingStyleList();
            InitCommands();
            LoadCurrentSettings();
            SettingsLoaded = true;

            CanSignOut = _pritenoSettings.IsSessionOrLicenseSet();
            
            _authService.User.DetailsChanged += OnUserDetailsChanged;
            // The handler is subscribed before the load starts, so details arriving from that load
            // raise the property changes for Title, SubscriptionName and IsUserPremium.
            _authService.User.BeginAutoLoad();
        }

        private void OnUserDetailsChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(SubscriptionName));
            RaisePropertyChanged(nameof(IsUserPremium));
        }

        public IPritenoService PritenoService { get; }

        private string _licenceCode;
        public string LicenceCode
        {
            get => _licenceCode;
            set
            {
                if (string.Equals(_licenceCode, value))
                {
                    return;
                }
                _licenceCode = value;
                RaisePropertyChanged(nameof(LicenceCode));
            }
        }

        private ObservableCollection<WritingStyleShared> _writingStyles;
        public ObservableCollection<WritingStyleShared> WritingStyles
        {
            get => _writingStyles;
            set
            {
                if (Equals(WritingStyles, value))
                {
                    return;
                }
                _writingStyles = value;
                RaisePropertyChanged(nameof(WritingStyles));
            }
        }

        private WritingStyleShared _writingStyle;
        public WritingStyleShared WritingStyle
        {
            get { return _writingStyle; }
            set
            {
                if (_writingStyle == value)
                {
                    return;
                }

                _writingStyle = value;
                
                RaisePropertyChanged(nameof(WritingStyle));
            }
        }

        private bool _autoStartRealtimeChecking;
        public bool AutoStartRealtimeChecking
        {
            get => _autoStartRealtimeChecking;
            set
            {
                if (_autoStartRealtimeChecking == value)
                {
                    return;
                }

                // Set stores the value and returns true when it changed; the guard above already
                // ensures a change. The metric is therefore sent for each user toggle once
                // SettingsLoaded is true, while the assignment made in LoadCurrentSettings is not
                // tracked.
                if (Set(ref _autoStartRealtimeChecking, value) && SettingsLoaded)
                {
                    AppInsights.TrackEvent(ProductMetricsType.ActionClick, value ? "AutoStartRealtime On" : "AutoStartRealtime Off",
                        ProductMetricsLocation.Settings);
                }

                RaisePropertyChanged(nameof(AutoStartRealtimeChecking));
            }
        }

        private bool _showSuggestionPopupWindow;
        public bool ShowSuggestionPopupWindow
        {
            get => _showSuggestionPopupWindow;
            set
            {
                if (_showSuggestionPopupWindow == value)
                {
                    return;
                }
                _showSuggestionPopupWindow = value;
                RaisePropertyChanged(nameof(ShowSuggestionPopupWindow));
            }
        }

        private bool _textExpansionOn;
        public bool TextExpansionOn
        {
            get => _textExpansionOn;
            set
            {
                if (_textExpansionOn == value)
                {
                    return;
                }
                _textExpansionOn = value;
                RaisePropertyChanged(nameof(TextExpansionOn));
            }
        }

        private bool _rephraseOn;
        public bool RephraseOn
        {
            get => _rephraseOn;
            set
            {
                if (_rephraseOn == value)
                {
                    return;
                }

                // Same pattern as AutoStartRealtimeChecking: an on/off metric is sent only for
                // changes made after construction.
                if (Set(ref _rephraseOn, value) && SettingsLoaded)
                {
                    AppInsights.TrackEvent(ProductMetricsType.ActionClick, value ? "Rephrase On" : "Rephrase Off",
                        ProductMetricsLocation.Settings);
                }

                RaisePropertyChanged(nameof(RephraseOn));
            }
        }

        private bool _sparksOn;
        public bool SparksOn
        {
            get => _sparksOn;
            set
            {
                if (_sparksOn == value)
                {
                    return;
                }

                if (Set(ref _sparksOn, value) && SettingsLoaded)
                {
                    AppInsights.TrackEvent(ProductMetricsType.ActionClick, 
                        value ? "Spark On" : "Spark Off", ProductMetricsLocation.Settings);
                }

                RaisePropertyChanged(nameof(SparksOn));
            }
        }

        private bool _isEnterprise;
        public bool IsEnterprise
        {
            get => _isEnterprise;
            set
            {
                if (_isEnterprise == value)
                {
                    return;
                }
                _isEnterprise = value;
                RaisePropertyChanged(nameof(IsEnterprise));
            }
        }

        /// <summary>
        /// Derives a label from the user details. It is null until details load and "Free" unless
        /// IsPremium is true. "Premium Pro" is returned only when PremiumPlanType holds the integer
        /// value of PlanType.PremiumPro; e.g. IsPremium true with no plan type gives "Premium".
        /// </summary>
        public string SubscriptionName
        {
            get
            {
                var userDetails = _authService.User.Details;
                if (userDetails == null)
                {
                    return null;
                }

                string subStatus;
                if (userDetails.IsPremium == true)
                {
                    if (userDetails.PremiumPlanType is {} planType && planType == (int)PlanType.PremiumPro)
                    {
                        subStatus = "Premium Pro";
                    }
                    else
                    {
                        subStatus = "Premium";
                    }
                }
                else
                {
                    subStatus = "Free";
                }

                return subStatus;
            }
        }

        /// <summary>
        /// False both when details are not loaded yet and when IsPremium is null or false.
        /// </summary>
        public bool IsUserPremium => _authService.User.Details?.IsPremium == true;

        private ICommand _doneCommand;
        public ICommand DoneCommand
        {
            get => _doneCommand;
            private set
            {
                if (Equals(_doneCommand, value))
                {
                    return;
                }
                _doneCommand = value;
                RaisePropertyChanged(nameof(DoneCommand));
            }
        }

        private ICommand _openDictionaryCommand;
        public ICommand OpenDictionaryCommand
        {
            get => _openDictionaryCommand;
            private set
            {
                if (Equals(_openDictionaryCommand, value))
                {
                    return;
                }
                _openDictionaryCommand = value;
                RaisePropertyChanged(nameof(OpenDictionaryCommand));
            }
        }
        
        private ICommand _openAnalysisSettingsCommand;
        public ICommand OpenAnalysisSettingsCommand
        {
            get => _openAnalysisSettingsCommand;
            private set
            {
                if (Equals(_openAnalysisSettingsCommand, value))
                {
                    return;
                }
                _openAnalysisSettingsCommand = value;
                RaisePropertyChanged(nameof(OpenAnalysisSettingsCommand));
            }
        }

        private ICommand _openStyleGuidesCommand;
        public ICommand OpenStyleGuidesCommand
        {
            get => _openStyleGuidesCommand;
            private set
            {
                if (Equals(_openStyleGuidesCommand, value))
                {
                    return;
                }
                _openStyleGuidesCommand = value;
                RaisePropertyChanged(nameof(OpenStyleGuidesCommand));
            }
        }

        private ICommand _openSubscriptionCommand;
        public ICommand OpenSubscriptionCommand
        {
            get => _openSubscriptionCommand;
            private set
            {
                if (Equals(_openSubscriptionCommand, value))
                {
                    return;
                }
                _openSubscriptionCommand = value;
                RaisePropertyChanged(nameof(OpenSubscriptionCommand));
            }
        }

        private ICommand _openTermPageCommand;
        public ICommand OpenTermPageCommand
        {
            get => _openTermPageCommand;
            private set
            {
                if (Equals(_openTermPageCommand, value))
                {
                    return;
                }
                _openTermPageCommand = value;
                RaisePropertyChanged(nameof(OpenTermPageCommand));
            }
        }

        private ICommand _openTextExpansionPageCommand;
        public ICommand OpenTextExpansionPageCommand
        {
            get => _openTextExpansionPageCommand;
            private set
            {
                if (Equals(_openTextExpansionPageCommand, value))
                {
                    return;
                }
                _openTextExpansionPageCommand = value;
                RaisePropertyChanged(nameof(OpenTextExpansionPageCommand));
            }
        }

        private ICommand _signOutCommand;
        public ICommand SignOutCommand
        {
            get => _signOutCommand;
            private set
            {
                if (Equals(_signOutCommand, value))
                {
                    return;
                }
                _signOutCommand = value;
                RaisePropertyChanged(nameof(SignOutCommand));
            }
        }

        private bool _isSpinnerVisible;
        public bool IsSpinnerVisible
        {
            get => _isSpinnerVisible;
            set
            {
                if (_isSpinnerVisible == value)
                {
                    return;
                }
                _isSpinnerVisible = value;
                RaisePropertyChanged(nameof(IsSpinnerVisible));
            }
        }

        private bool _canSignOut;
        public bool CanSignOut
        {
            get => _canSignOut;
            set
            {
                if (_canSignOut == value)
                {
                    return;
                }
                _canSignOut = value;
                RaisePropertyChanged(nameof(CanSignOut));
            }
        }

        private PritenoWebView2 _webView;
        public PritenoWebView2 WebView
        {
            get => _webView;

            private set
            {
                if (Equals(_webView, value))
                {
                    return;
                }
                _webView = value;
                RaisePropertyChanged(nameof(WebView));
            }
        }

        /// <summary>
        /// E.g. a non-enterprise user whose details hold an email X gets "TelroRia | Settings (X)".
        /// Enterprise installs, and users whose email is not loaded or is empty, get the bare text.
        /// </summary>
        public string Title
        {
            get
            {
                var title = "TelroRia | Settings";
                
                if (!_pritenoSettings.IsEnterprise)
                {
                    var email = _authService.User.Details?.Email;
                    if (!string.IsNullOrEmpty(email))
                    {
                        title += $" ({email})";
                    }
                }
                
                return title;
            }
        }

        public string UpdateStatus
        {
            get
            {
                // Only IsWord picks "Word"; any other host is named Outlook.
                var product = PritenoConfig.IsWord ? "Word" : "Outlook";
                return $"Nearly up to date! Restart {product} to finish updating.";
            }
        }

        public bool ShowRephraseToggle => RephraseManagerBase.UserHasFeatureOrExperiment;
        public bool ShowSparksToggle => SparkContinueManagerBase.UserHasFeature;

        /// <summary>
        /// Becomes true in the constructor right after LoadCurrentSettings, so the setters' metric
        /// tracking is off during the initial load, including loads done by overrides.
        /// </summary>
        protected bool SettingsLoaded { get; }

        private void LoadWritingStyleList()
        {
            // Default is left out of the choices, and LoadCurrentSettings maps a stored Default to
            // Standard, so the selected value matches an entry in this list.
            var styles = Enum.GetValues(typeof(WritingStyleShared))
                .Cast<WritingStyleShared>().Where(ws => ws != WritingStyleShared.Default);
            WritingStyles = new ObservableCollection<WritingStyleShared>(styles);
        }

        protected virtual void InitCommands()
        {
            DoneCommand = new DelegateCommand(OnDone);
            OpenDictionaryCommand = new DelegateCommand(OpenDictionary);
            OpenAnalysisSettingsCommand = new DelegateCommand(OpenAnalysisSettings);
            OpenStyleGuidesCommand = new DelegateCommand(OpenStyleGuides);
            OpenSubscriptionCommand = new DelegateCommand(OpenSubscription);
            OpenTermPageCommand = new DelegateCommand(OpenTermPage);
            OpenTextExpansionPageCommand = new DelegateCommand(OpenTextExpansionPage);
            SignOutCommand = new DelegateCommand(SignOut);
        }

        protected virtual void LoadCurrentSettings()
        {
            _pritenoSettings = PritenoSettings.Instance;

            WritingStyle = _pritenoSettings.WritingStyle;
            if (WritingStyle == WritingStyleShared.Default)
            {
                WritingStyle = WritingStyleShared.Standard;
            }

            // Word and Outlook keep separate stored values, and a missing value reads as false.
            // Outside Office the property keeps its default.
            if (PritenoConfig.IsOffice)
            {
                AutoStartRealtimeChecking = PritenoConfig.IsWord
                    ? _pritenoSettings.AutoStartRealtimeWord.GetValueOrDefault()
                    : _pritenoSettings.AutoStartRealtimeOutlook.GetValueOrDefault();
            }

            ShowSuggestionPopupWindow = _pritenoSettings.ShowCorrectionPopup;
            TextExpansionOn = _pritenoSettings.TextExpansionOn;
            RephraseOn = _pritenoSettings.RephraseOn;
            SparksOn = _pritenoSettings.SparksOn;
            IsEnterprise = _pritenoSettings.IsEnterprise;
            LicenceCode = _pritenoSettings.LicenceCode;
        }

        /// <summary>
        /// Virtual so subclasses can persist additional settings; the base writes only the Priteno
        /// values.
        /// </summary>
        protected virtual void SaveSettings()
        {
            SavePritenoSettings();
        }

        /// <summary>
        /// Copies the bound values back into the shared settings instance and saves them in one
        /// call. IsEnterprise and the session fields are read here but not written.
        /// </summary>
        protected void SavePritenoSettings()
        {
            _pritenoSettings.WritingStyle = WritingStyle;
            _pritenoSettings.LicenceCode = LicenceCode;
            _pritenoSettings.ShowCorrectionPopup = ShowSuggestionPopupWindow;
            _pritenoSettings.TextExpansionOn = TextExpansionOn;
            _pritenoSettings.SparksOn = SparksOn;
            _pritenoSettings.RephraseOn = RephraseOn;
            
            if (PritenoConfig.IsOffice)
            {
                if (PritenoConfig.IsWord)
                {
                    _pritenoSettings.AutoStartRealtimeWord = AutoStartRealtimeChecking;
                }
                else
                {
                    _pritenoSettings.AutoStartRealtimeOutlook = AutoStartRealtimeChecking;
                }
            }

            _pritenoSettings.Save();
        }

        /// <summary>
        /// A one-time access code is requested only when a session name is stored. Surrounding
        /// quotes are trimmed from the code and it is appended as the oac query parameter, so a
        /// page url becomes url?oac=CODE. Any failure in that step is swallowed and the page opens
        /// without the code. Because "?" is added directly, the url is expected to have no query of
        /// its own.
        /// </summary>
        private void OpenUrl(string url)
        {
            var api = PritenoApiFactory.AuthApi();

            if (!string.IsNullOrEmpty(_pritenoSettings.SessionName))
            {
                try
                {
                    var code = api.CreateOneTimeAccessCode(PritenoApiFactory.CreateSessionInfo(_pritenoSettings.SessionId, _pritenoSettings.SessionName));
                    code = code.Trim('\"');
                    url = url + "?oac=" + code;
                }
                catch
                {
                    // ignored
                }
            }

            Process.Start(url);
        }

        /// <summary>
        /// Saves first, then closes the window only if the command parameter implements ICloseable.
        /// </summary>
        private void OnDone(object param)
        {
            SaveSettings();
            (param as ICloseable)?.Close();
        }

        private void OpenDictionary(object param)
        {
            OpenUrl(PritenoService.DictionaryUrl);
        }

        private void OpenAnalysisSettings(object param)
        {
            OpenUrl(PritenoService.AnalysisSettingsUrl);
        }

        private void OpenStyleGuides(object param)
        {
            OpenUrl(PritenoService.StyleGuidesUrl);
        }

        private void OpenSubscription(object param)
        {
            OpenUrl(PritenoService.SubscriptionInfoUrl);
        }

        private void OpenTermPage(object param)
        {
            OpenUrl(PritenoService.TermPageUrl);
        }

        /// <summary>
        /// Opens a fixed article under the website path with no access code, unlike the other link
        /// commands.
        /// </summary>
        private void OpenTextExpansionPage(object param)
        {
            Process.Start(UrlCombine.Combine(PritenoSettings.Instance.PritenoWebsitePath, "art/1478/how-telroria-s-snippets-feature-will-change-the-way-you-write.aspx"));
        }

        /// <summary>
        /// Because this method is async void, the whole body is wrapped in try/catch so any
        /// exception is logged instead of escaping. The finally block hides the spinner, disables
        /// sign-out and refreshes the title even when a step failed.
        /// </summary>
        private async void SignOut(object param)
        {
            try
            {
                LicenceCode = null;
                IsSpinnerVisible = true;

                AuthenticationService.Current.SignOut();
                
                // The view is created once and reused by later sign-outs; Cleanup disposes it.
                if (WebView == null)
                {
                    WebView = new PritenoWebView2();
                }

                try
                {
                    // Initialisation is given 3 seconds. If it has not completed, CoreWebView2 is
                    // null and the cookie steps below are skipped.
                    await SynchronizationContextHelper.WithUIContext(WebView.EnsureInitializedAsync().TimeoutAfter(TimeSpan.FromSeconds(3)));
                }
                catch (TimeoutException)
                {
                    // Probably because this is the Realtime userstore but there's no webview installed.
                }
                
                if (WebView.CoreWebView2 != null)
                {
                    var cookieManager = WebView.CoreWebView2.CookieManager;
                    var cookies = await SynchronizationContextHelper.WithUIContext(cookieManager.GetCookiesAsync(_pritenoSettings.PritenoWebsitePath));
                    // Only a website session cookie named sessionId leads to a navigation to the
                    // logout page, which lets the site end its session before the local cookies
                    // are dropped.
                    if (!string.IsNullOrEmpty(GetCookieValue(cookies, "sessionId")))
                    {
                        var navigationCompleted = new TaskCompletionSource<bool>();
                        // The local handler removes itself on its first call so it runs once per
                        // logout. TrySetResult would also tolerate a repeated completion.
                        void OnNavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
                        {
                            WebView.NavigationCompleted -= OnNavigationCompleted;
                            navigationCompleted.TrySetResult(e.IsSuccess);
                        }
                        WebView.NavigationCompleted += OnNavigationCompleted;

                        var logoutUri = _pritenoSettings.GetWebsiteUrl("en/account/logout");
                        WebView.Source = new Uri(logoutUri);
                        var logOutSucceeded = false;
                        try
                        {
                            // Waits up to 20 seconds for the logout navigation. The returned
                            // success flag is discarded below, so a failed page load does not stop
                            // sign-out.
                            logOutSucceeded = await SynchronizationContextHelper.WithUIContext(navigationCompleted.Task.TimeoutAfter(TimeSpan.FromSeconds(20)));
                        }
                        catch (TimeoutException)
                        {
                            // Ignore this as otherwise a bad network connection can stop you logging out!
                        }

                        _ = logOutSucceeded;
                    }

                    // Cookies are deleted whether or not a logout navigation happened, provided
                    // the WebView initialised.
                    cookieManager.DeleteAllCookies();
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
            }
            finally
            {
                IsSpinnerVisible = false;
                CanSignOut = false;
                RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Returns null when the list holds no cookie with exactly that name; the match is
        /// case-sensitive.
        /// </summary>
        private string GetCookieValue(List<Microsoft.Web.WebView2.Core.CoreWebView2Cookie> cookies, string cookieName)
        {
            var authCookie = cookies.Find(c => c.Name == cookieName);
            var value = authCookie?.Value;
            return value;
        }

        /// <summary>
        /// Undoes the constructor's subscription so the shared authentication service no longer
        /// references this view model, and disposes any WebView that SignOut created.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            _authService.User.DetailsChanged -= OnUserDetailsChanged;

            WebView?.Dispose();
        }
    }
}

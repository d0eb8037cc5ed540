/*
 * Holds the add-in's saved settings in one shared instance that is created lazily. Fields back
 * properties that raise change notifications: each setter returns early on an unchanged value,
 * stores the new one and raises OnPropertyChanged for itself and for any computed property that
 * reads it. Computed values such as ApiBasePath, PritenoServiceBasePath, ActualNoAutoUpdate and
 * AllowAutoUpdate are marked JsonIgnore. They are worked out on each read from stored overrides,
 * built-in defaults or a registry policy. Load runs the base loading, then clears a stored API
 * override that equals the default address without its trailing slash. Website links are built by
 * joining a relative path onto the configured or the default site address.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;
using MelmeFen;
using PRITENOServiceShared;
using UrlCombineLib;

namespace BrideDor
{
    /// <summary>
    /// Settings model that is loaded and saved through SettingsBase. JsonProperty names on several
    /// properties set the keys written to the file, and JsonIgnore keeps derived values out of it.
    /// </summary>
    public partial class PritenoSettings : SettingsBase
    {
        /// <summary>
        /// The shared instance is created on first access to Instance. It is the only one built
        /// with reloadIfChanged set to true; instances made with the public constructor default to
        /// false.
        /// </summary>
        private static readonly Lazy<PritenoSettings> _instance = new Lazy<PritenoSettings>(() => new PritenoSettings(true));

        private ProxyType _ProxyType = ProxyType.AutoDetect;

        private WritingStyleShared _WritingStyle = WritingStyleShared.Web;
        private string? _ManualProxyUrl;
        private string? _ProxyServer;
        private string? _Port;
        private bool _ProxyAuthenticate;
        private string? _ProxyUserName;
        private string? _ProxyPassword;
        private string? _ProxyDomain;

        private string? _licenceCode;
        private string? _RestrictedReports;
        private bool _IsEnterprise;
        private bool? _AutoStartRealtimeWord;
        private bool? _AutoStartRealtimeOutlook;
        private bool _ShowFinancialReport;
        private bool _ShowCorrectionPopup = true;
        private bool _TextExpansionOn = true;
        private bool _RephraseOn = true;
        private bool _SparksOn = true;
        private bool _ShowReportsPanelMessage = true;
        private bool _ShowStoryEditPanelMessage = true;
        private bool? _NoAutoUpdate;
        /// <summary>
        /// Reads the NoAutoUpdate registry value at most once per instance, on first use of
        /// RegistryNoAutoUpdate, so a policy changed later is not seen until a new instance is
        /// made.
        /// </summary>
        private readonly Lazy<int?> _registryNoAutoUpdate = new Lazy<int?>(() => GetRegistryValue<int?>("NoAutoUpdate", default));
        private DateTimeOffset? _SuppressPromotionsUntil;
        private bool? _IsFirstLoad;
        private bool _HasAccount;
        private string? _ApiBasePath;
        private string? _PritenoWebsitePath;
        private string? _PritenoServiceBasePath;
        private string[]? _ExcludedRealtimeCategories;
        private string? _LastUsedRephraseModel;
        private Dictionary<string, bool?>? _experimentOverrides;
        private Dictionary<string, bool?>? _featureOverrides;
        private bool _IsJumpToNextInCategory;
        private long? _sessionId;
        private string? _sessionName;

        public static PritenoSettings Instance => _instance.Value;

        public const string AppMetricsKey = "<app-metrics-key>";
        public const string AppMetricsDevelopKey = "<app-metrics-develop-key>";
        public static int SdkTimeout { get; } = 1200000;

        public static int AnalysisTextLengthThreshold { get; } = 25000;

        [JsonIgnore]
        public string FeedbackUrl { get; } = "https://community.telroria.example/c/feature-requests/";

        public PritenoSettings(bool reloadIfChanged = false) : base(reloadIfChanged)
        {
        }

        /// <summary>
        /// Each DefaultValue attribute matches the initializer of the field it covers; keeping the
        /// two equal keeps attribute-driven defaults consistent with a fresh instance.
        /// </summary>
        [DefaultValue(ProxyType.AutoDetect)]
        public ProxyType ProxyType
        {
            get => _ProxyType;
            set
            {
                // Returning before the assignment keeps listeners from getting change events for
                // writes that change nothing; every setter below follows this pattern.
                if (_ProxyType == value) return;
                _ProxyType = value;
                OnPropertyChanged(nameof(ProxyType));
            }
        }

        [DefaultValue(WritingStyleShared.Web)]
        public WritingStyleShared WritingStyle
        {
            get => _WritingStyle;
            set
            {
                if (_WritingStyle == value) return;
                _WritingStyle = value;
                OnPropertyChanged(nameof(WritingStyle));
            }
        }

        public string? ManualProxyUrl
        {
            get => _ManualProxyUrl;
            set
            {
                // Ordinal comparison means a change only in letter case still counts as a new
                // value and raises a notification.
                if (string.Equals(_ManualProxyUrl, value, StringComparison.Ordinal)) return;
                _ManualProxyUrl = value;
                OnPropertyChanged(nameof(ManualProxyUrl));
            }
        }

        public string? ProxyServer
        {
            get => _ProxyServer;
            set
            {
                if (string.Equals(_ProxyServer, value, StringComparison.Ordinal)) return;
                _ProxyServer = value;
                OnPropertyChanged(nameof(ProxyServer));
            }
        }

        public string? Port
        {
            get => _Port;
            set
            {
                if (string.Equals(_Port, value, StringComparison.Ordinal)) return;
                _Port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        public bool ProxyAuthenticate
        {
            get => _ProxyAuthenticate;
            set
            {
                if (_ProxyAuthenticate == value) return;
                _ProxyAuthenticate = value;
                OnPropertyChanged(nameof(ProxyAuthenticate));
            }
        }

        public string? ProxyUserName
        {
            get => _ProxyUserName;
            set
            {
                if (string.Equals(_ProxyUserName, value, StringComparison.Ordinal)) return;
                _ProxyUserName = value;
                OnPropertyChanged(nameof(ProxyUserName));
            }
        }

        public string? ProxyPassword
        {
            get => _ProxyPassword;
            set
            {
                if (string.Equals(_ProxyPassword, value, StringComparison.Ordinal)) return;
                _ProxyPassword = value;
                OnPropertyChanged(nameof(ProxyPassword));
            }
        }

        public string? ProxyDomain
        {
            get => _ProxyDomain;
            set
            {
                if (string.Equals(_ProxyDomain, value, StringComparison.Ordinal)) return;
                _ProxyDomain = value;
                OnPropertyChanged(nameof(ProxyDomain));
            }
        }

        public string? LicenceCode
        {
            get => _licenceCode;
            set
            {
                if (string.Equals(_licenceCode, value, StringComparison.Ordinal)) return;
                // Spaces are removed before storing, so "AB 12 CD" is kept as "AB12CD". The
                // equality check above compares the incoming text, spaces included, with the
                // stored one.
                _licenceCode = value?.Replace(" ", "");
                OnPropertyChanged(nameof(LicenceCode));
            }
        }

        public string? RestrictedReports
        {
            get => _RestrictedReports;
            set
            {
                if (string.Equals(_RestrictedReports, value, StringComparison.Ordinal)) return;
                _RestrictedReports = value;
                OnPropertyChanged(nameof(RestrictedReports));
            }
        }

        public bool IsEnterprise
        {
            get => _IsEnterprise;
            set
            {
                if (_IsEnterprise == value) return;
                _IsEnterprise = value;
                // AllowAutoUpdate reads IsEnterprise, so its change is announced too.
                OnPropertyChanged(nameof(AllowAutoUpdate));
                OnPropertyChanged(nameof(IsEnterprise));
            }
        }

        public bool? AutoStartRealtimeWord
        {
            get => _AutoStartRealtimeWord;
            set
            {
                if (AutoStartRealtimeWord == value) return;
                _AutoStartRealtimeWord = value;
                OnPropertyChanged(nameof(AutoStartRealtimeWord));
            }
        }

        public bool? AutoStartRealtimeOutlook
        {
            get => _AutoStartRealtimeOutlook;
            set
            {
                if (AutoStartRealtimeOutlook == value) return;
                _AutoStartRealtimeOutlook = value;
                OnPropertyChanged(nameof(AutoStartRealtimeOutlook));
            }
        }

        public bool ShowFinancialReport
        {
            get => _ShowFinancialReport;
            set
            {
                if (_ShowFinancialReport == value) return;
                _ShowFinancialReport = value;
                OnPropertyChanged(nameof(ShowFinancialReport));
            }
        }

        [DefaultValue(true)]
        public bool ShowCorrectionPopup
        {
            get => _ShowCorrectionPopup;
            set
            {
                if (_ShowCorrectionPopup == value) return;
                _ShowCorrectionPopup = value;
                OnPropertyChanged(nameof(ShowCorrectionPopup));
            }
        }

        [DefaultValue(true)]
        public bool TextExpansionOn
        {
            get => _TextExpansionOn;
            set
            {
                if (_TextExpansionOn == value) return;
                _TextExpansionOn = value;
                OnPropertyChanged(nameof(TextExpansionOn));
            }
        }

        [DefaultValue(true)]
        public bool RephraseOn
        {
            get => _RephraseOn;
            set
            {
                if (_RephraseOn == value) return;
                _RephraseOn = value;
                OnPropertyChanged(nameof(RephraseOn));
            }
        }

        /// <summary>
        /// The file key is SparkContinueOn, not the property name, so values stored under that key
        /// are only read while the attribute string stays the same.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty("SparkContinueOn")]
        public bool SparksOn
        {
            get => _SparksOn;
            set
            {
                if (_SparksOn == value) return;
                _SparksOn = value;
                OnPropertyChanged(nameof(SparksOn));
            }
        }

        [DefaultValue(true)]
        public bool ShowReportsPanelMessage
        {
            get => _ShowReportsPanelMessage;
            set
            {
                if (_ShowReportsPanelMessage == value) return;
                _ShowReportsPanelMessage = value;
                OnPropertyChanged(nameof(ShowReportsPanelMessage));
            }
        }

        [DefaultValue(true)]
        public bool ShowStoryEditPanelMessage
        {
            get => _ShowStoryEditPanelMessage;
            set
            {
                if (_ShowStoryEditPanelMessage == value) return;
                _ShowStoryEditPanelMessage = value;
                OnPropertyChanged(nameof(ShowStoryEditPanelMessage));
            }
        }

        [Obsolete]
        public bool? NoAutoUpdate
        {
            get => _NoAutoUpdate;
            set
            {
                if (NoAutoUpdate == value) return;
                _NoAutoUpdate = value;
                // Both computed properties read NoAutoUpdate, so their change events are raised
                // along with its own.
                OnPropertyChanged(nameof(ActualNoAutoUpdate));
                OnPropertyChanged(nameof(AllowAutoUpdate));
                OnPropertyChanged(nameof(NoAutoUpdate));
            }
        }

        /// <summary>
        /// Maps the registry value: 1 gives true, any other integer gives false, and a missing or
        /// non-integer value gives null.
        /// </summary>
        private bool? RegistryNoAutoUpdate =>
            _registryNoAutoUpdate.Value.HasValue ? _registryNoAutoUpdate.Value.GetValueOrDefault() == 1 : (bool?)null;

        /// <summary>
        /// A value set in the settings file wins; the registry policy applies only when that value
        /// is null.
        /// </summary>
        [JsonIgnore]
        public bool? ActualNoAutoUpdate => NoAutoUpdate ?? RegistryNoAutoUpdate;

        /// <summary>
        /// Enterprise installs allow updates only on an explicit false: false allows, while true or
        /// null blocks. Other installs block only on true, so null or false allows. For example,
        /// with no setting and no registry value, an enterprise install gets false and a regular
        /// one gets true.
        /// </summary>
        [JsonIgnore]
        public bool AllowAutoUpdate => IsEnterprise
            ? ActualNoAutoUpdate == false
            : !ActualNoAutoUpdate.GetValueOrDefault();

        public DateTimeOffset? SuppressPromotionsUntil
        {
            get => _SuppressPromotionsUntil;
            set
            {
                if (SuppressPromotionsUntil == value) return;
                _SuppressPromotionsUntil = value;
                OnPropertyChanged(nameof(SuppressPromotionsUntil));
            }
        }

        public bool? IsFirstLoad
        {
            get => _IsFirstLoad;
            set
            {
                if (IsFirstLoad == value) return;
                _IsFirstLoad = value;
                OnPropertyChanged(nameof(IsFirstLoad));
            }
        }

        public bool HasAccount
        {
            get => _HasAccount;
            set
            {
                if (_HasAccount == value) return;
                _HasAccount = value;
                OnPropertyChanged(nameof(HasAccount));
            }
        }

        /// <summary>
        /// Stored under the key ApiBasePath, while this property holds the raw override. The
        /// address actually used is ApiBasePath below, which falls back to the default when this is
        /// null or blank.
        /// </summary>
        [JsonProperty("ApiBasePath")]
        public string? ApiBasePathOverride
        {
            get => _ApiBasePath;
            set
            {
                if (string.Equals(_ApiBasePath, value, StringComparison.Ordinal)) return;
                _ApiBasePath = value;
                OnPropertyChanged(nameof(ApiBasePath));
                OnPropertyChanged(nameof(ApiBasePathOverride));
            }
        }

        [JsonIgnore]
        public string ApiBasePath => DefaultIfNullOrWhiteSpace(ApiBasePathOverride, DefaultApiBasePath);

        [JsonProperty("PritenoWebsitePath")]
        public string? PritenoWebsitePathOverride
        {
            get => _PritenoWebsitePath;
            set
            {
                if (string.Equals(_PritenoWebsitePath, value, StringComparison.Ordinal)) return;
                _PritenoWebsitePath = value;
                OnPropertyChanged(nameof(PritenoWebsitePath));
                // PritenoServiceBasePath falls back to a URL built from PritenoWebsitePath, so
                // it can change with this override as well.
                OnPropertyChanged(nameof(PritenoServiceBasePath));
                OnPropertyChanged(nameof(PritenoWebsitePathOverride));
            }
        }

        [JsonIgnore]
        public string PritenoWebsitePath => DefaultIfNullOrWhiteSpace(PritenoWebsitePathOverride, DefaultPritenoWebsitePath);

        [JsonProperty("PritenoServiceBasePath")]
        public string? PritenoServiceBasePathOverride
        {
            get => _PritenoServiceBasePath;
            set
            {
                if (string.Equals(_PritenoServiceBasePath, value, StringComparison.Ordinal)) return;
                _PritenoServiceBasePath = value;
                OnPropertyChanged(nameof(PritenoServiceBasePath));
                OnPropertyChanged(nameof(PritenoServiceBasePathOverride));
            }
        }

        [JsonIgnore]
        public string PritenoServiceBasePath => DefaultIfNullOrWhiteSpace(
            overrideValue: PritenoServiceBasePathOverride,
            defaultValue: GetWebsiteUrl("en/Appclick/Office"));

        public string[]? ExcludedRealtimeCategories
        {
            get => _ExcludedRealtimeCategories;
            set
            {
                // Equals here compares array references. Assigning a new array with the same items
                // still raises a change, while editing the current array in place raises none.
                if (Equals(_ExcludedRealtimeCategories, value)) return;
                _ExcludedRealtimeCategories = value;
                OnPropertyChanged(nameof(ExcludedRealtimeCategories));
            }
        }

        public string? LastUsedRephraseModel
        {
            get => _LastUsedRephraseModel;
            set
            {
                if (string.Equals(_LastUsedRephraseModel, value, StringComparison.Ordinal)) return;
                _LastUsedRephraseModel = value;
                OnPropertyChanged(nameof(LastUsedRephraseModel));
            }
        }

        public Dictionary<string, bool?>? ExperimentOverrides
        {
            get => _experimentOverrides;
            set
            {
                // Same reference comparison as the category array: edits made directly to the
                // stored dictionary do not notify listeners.
                if (Equals(_experimentOverrides, value)) return;
                _experimentOverrides = value;
                OnPropertyChanged(nameof(ExperimentOverrides));
            }
        }

        public Dictionary<string, bool?>? FeatureOverrides
        {
            get => _featureOverrides;
            set
            {
                if (Equals(_featureOverrides, value)) return;
                _featureOverrides = value;
                OnPropertyChanged(nameof(FeatureOverrides));
            }
        }

        /// <summary>
        /// Runs the base load. If the stored API override equals the default address without its
        /// trailing slash, it clears the override so ApiBasePath falls back to DefaultApiBasePath,
        /// then saves the file.
        /// </summary>
        protected override void Load()
        {
            try
            {
                base.Load();
                if (ApiBasePathOverride == "https://api.telroria.example")
                {
                    ApiBasePathOverride = null;
                    // Save runs inside the same try, so an exception here is swallowed just like
                    // one from loading.
                    Save();
                }
            }
            catch
            {
                // ignored
            }
        }

        public bool IsJumpToNextInCategory
        {
            get => _IsJumpToNextInCategory;
            set
            {
                if (_IsJumpToNextInCategory == value) return;
                _IsJumpToNextInCategory = value;
                OnPropertyChanged(nameof(IsJumpToNextInCategory));
            }
        }

        public long? SessionId
        {
            get => _sessionId;
            set
            {
                if (SessionId == value) return;
                _sessionId = value;
                OnPropertyChanged(nameof(SessionId));
            }
        }

        public string? SessionName
        {
            get => _sessionName;
            set
            {
                if (string.Equals(_sessionName, value, StringComparison.Ordinal)) return;
                _sessionName = value;
                OnPropertyChanged(nameof(SessionName));
            }
        }

        /// <summary>
        /// Returns true whenever a non-blank licence code is stored. Otherwise it needs both a
        /// non-blank session name and a session id; for example, name "abc" with a null id gives
        /// false.
        /// </summary>
        public bool IsSessionOrLicenseSet()
        {
            if (string.IsNullOrWhiteSpace(LicenceCode)) return !string.IsNullOrWhiteSpace(SessionName) && SessionId.HasValue;
            return true;
        }

        /// <summary>
        /// Same session test as the fallback branch above, without looking at the licence.
        /// </summary>
        public bool IsSessionSet()
        {
            return !string.IsNullOrWhiteSpace(SessionName) && SessionId.HasValue;
        }

        /// <summary>
        /// The file is wordaddin.settings in PritenoConfig.AppDataFolderPath, with the same name
        /// whatever PritenoConfig.Product is.
        /// </summary>
        protected override string GetSettingsPath()
        {
            return Path.Combine(PritenoConfig.AppDataFolderPath, "wordaddin.settings");
        }

        [JsonIgnore]
        public string MetricsAIKey => AppMetricsKey;

        /// <summary>
        /// Word and WordFree share one key, Outlook has its own, and any other product gets null.
        /// </summary>
        [JsonIgnore]
        public string? TelemetryAIKey => PritenoConfig.Product switch
        {
            PRITENOProduct.Word or PRITENOProduct.WordFree => "<word-telemetry-key>",
            PRITENOProduct.Outlook => "<outlook-telemetry-key>",
            _ => null,
        };

        [JsonIgnore]
        private string DefaultApiBasePath => "https://api.telroria.example/";

        [JsonIgnore]
        private string DefaultPritenoWebsitePath => "https://telroria.example/";

        /// <summary>
        /// Joins relativePath onto PritenoWebsitePath, so a website override always applies here,
        /// unlike GetPublicWebsiteUrl for enterprise installs or CMS paths.
        /// </summary>
        public string GetWebsiteUrl(string relativePath)
        {
            return UrlCombine.Combine(PritenoWebsitePath, relativePath);
        }

        /// <summary>
        /// Enterprise installs and CMS pages always use the built-in site address and ignore any
        /// website override; other pages use PritenoWebsitePath. For example, "/en/pricing" on a
        /// regular install uses the configured site, while "blog/post" always uses the default.
        /// </summary>
        public string GetPublicWebsiteUrl(string relativePath)
        {
            string basePath = IsEnterprise || IsCmsPage(relativePath)
                ? DefaultPritenoWebsitePath
                : PritenoWebsitePath;
            return UrlCombine.Combine(basePath, relativePath);
        }

        private static string DefaultIfNullOrWhiteSpace(string? overrideValue, string defaultValue)
        {
            // Overrides made only of whitespace count as unset, so " " yields the default.
            return string.IsNullOrWhiteSpace(overrideValue) ? defaultValue : overrideValue!;
        }

        /// <summary>
        /// A path counts as a CMS page when, after leading slashes are trimmed, it does not begin
        /// with "en/" in any letter case. So "/EN/help" is not a CMS page, while "de/help" is.
        /// </summary>
        private static bool IsCmsPage(string relativePath)
        {
            return !relativePath.TrimStart('/').StartsWith(
                "en/",
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Looks for the value under SOFTWARE\TelroRia in the 64-bit local machine hive first, then
        /// in the current user hive. A value is returned only when its stored type matches T, so a
        /// DWORD read as int satisfies int?; otherwise default is returned.
        /// </summary>
        private static T? GetRegistryValue<T>(string name, T? defaultValue = default)
        {
            try
            {
                using (var hKeyLocalMachine =
                       RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    if (hKeyLocalMachine != null)
                    {
                        using (var keySoftware = hKeyLocalMachine.OpenSubKey(@"SOFTWARE\TelroRia"))
                        {
                            if (keySoftware != null)
                            {
                                var result = keySoftware.GetValue(name);
                                // A value of another type, such as a string, falls through to the
                                // next hive rather than being converted.
                                if (result is T value)
                                {
                                    return value;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Any exception while opening or reading the machine hive is swallowed, so the user
            // hive is still tried.
            try
            {
                using (var keySoftware = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\TelroRia"))
                {
                    if (keySoftware != null)
                    {
                        var result = keySoftware.GetValue(name);
                        if (result is T value)
                        {
                            return value;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return default;
        }
    }
}

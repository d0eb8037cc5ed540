/*
 * Builds a fresh, fully configured client for each service API on every call, with nothing shared
 * between calls. Each client starts from Config, which sets the base path, timeout and cache
 * policy, and also the configured proxy unless the system proxy is in use. Most factories then
 * attach the stored credentials through SetCredentials. The authentication client is the
 * exception: it carries no session or licence and instead signs its request bodies with
 * HmacAuthenticator.
 */
using TelroRia.SDK.Api;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using System.Net.Cache;

namespace BrideDor.PwaService
{
    public static class PwaApiFactory
    {
        private static Configuration Config()
        {
            // Revalidate lets a cached response be reused only after the server confirms that it
            // is unchanged.
            var apiClient = new ApiClient(PwaSettings.Instance.ApiBasePath)
            {
                RestClient =
                {
                    CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate)
                }
            };
            var config = new Configuration(apiClient) { Timeout = PwaSettings.SdkTimeout};
            // Completes the two-way link: the configuration was built from this client, and the
            // client now refers to that configuration.
            apiClient.Configuration = config;
            // With AutoDetect the RestSharp client keeps its own default proxy handling. With None
            // the proxy is set to null, and with Manual or ManualUrl it is set to the configured
            // WebProxy.
            if (!PwaProxy.Instance.DefaultProxy)
            {
                config.ApiClient.RestClient.Proxy = PwaProxy.Instance.Proxy;
            }
            return config;
        }

        private static T SetCredentials<T>(this T api, PwaSettings settings)
            where T : IApiAccessor
        {
            // A stored session takes precedence. The licence code is sent only when no session is
            // set, so when both exist only the session id and name go out.
            if (!settings.IsSessionSet())
            {
                api.SetLicenseCode(settings.LicenceCode);
            }
            else
            {
                api.SetSessionId(settings.SessionId.ToString());
                api.SetSessionName(settings.SessionName);
            }

            return api;
        }

        public static AuthApi AuthApi()
        {
            // The nested initializer sets the authenticator on the client that Config created, so
            // every request made through this AuthApi gets an X-SIG signature header.
            var apiInstance = new AuthApi(Config())
            {
                Configuration =
                {
                    ApiClient =
                    {
                        RestClient =
                        {
                            Authenticator = new HmacAuthenticator()
                        }
                    }
                }
            };
            return apiInstance;
        }

        public static SettingsApi SettingsApi()
        {
            return new SettingsApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static TextAsyncApi TextApi()
        {
            return new TextAsyncApi(Config(), 1000).SetCredentials(PwaSettings.Instance);
        }

        public static SummaryAsyncApi SummaryApi()
        {
            return new SummaryAsyncApi(Config(), 1000).SetCredentials(PwaSettings.Instance);
        }

        public static CritiqueApi CritiqueApi()
        {
            return new CritiqueApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static InspirationApi InspirationApi()
        {
            return new InspirationApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static EditActionApi EditActionApi()
        {
            return new EditActionApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static WordCloudApi WordCloudApi()
        {
            return new WordCloudApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static MetricsApi MetricsApi()
        {
            return new MetricsApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static HelpApi HelpApi()
        {
            return new HelpApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static SnippetFolderApi SnippetApi()
        {
            return new SnippetFolderApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static TermBaseApi TermBaseApi()
        {
            return new TermBaseApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static UserFeedbackApi UserFeedbackApi()
        {
            return new UserFeedbackApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static DocumentTypeApi DocumentTypeApi()
        {
            return new DocumentTypeApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static TokenizeApi TokenizeApi()
        {
            return new TokenizeApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static InAppApi InAppApi()
        {
            return new InAppApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static RephraseApi RephraseApi()
        {
            return new RephraseApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static GetMainTonesApi GetMainTonesApi()
        {
            return new GetMainTonesApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static SmartTemplateApi SmartTemplateApi()
        {
            return new SmartTemplateApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static SimpleStyleGuideApi SimpleStyleGuideApi()
        {
            return new SimpleStyleGuideApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static ReportHistoryApi ReportHistoryApi()
        {
            return new ReportHistoryApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static ManuscriptAnalysisApi ManuscriptAnalysisApi()
        {
            return new ManuscriptAnalysisApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        public static CreditsApi CreditsApi()
        {
            return new CreditsApi(Config()).SetCredentials(PwaSettings.Instance);
        }

        /// <summary>
        /// Labels the session info as coming from Office; the fourth argument is left null.
        /// </summary>
        public static SessionInfo CreateSessionInfo(long? sessionId, string sessionName) => new ("Office", sessionId, sessionName, null);
    }
}

// Stand-in for the vendor SDK client: shared plumbing of every Api class (credentials, calls,
// errors).
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;

namespace TelroRia.SDK.Client
{
    public abstract class ApiBase : IApiAccessor
    {
        protected ApiBase(Configuration configuration)
        {
            Configuration = configuration ?? new Configuration();
        }

        protected ApiBase(string basePath) : this(new Configuration(new ApiClient(basePath)))
        {
        }

        public Configuration Configuration { get; set; }

        public string GetBasePath() => Configuration.BasePath;

        public void SetLicenseCode(string licenseCode) => Configuration.AddDefaultHeader(CredentialHeaders.LicenseCode, licenseCode);

        public void SetSessionId(string sessionId) => Configuration.AddDefaultHeader(CredentialHeaders.SessionId, sessionId);

        public void SetSessionName(string sessionName) => Configuration.AddDefaultHeader(CredentialHeaders.SessionName, sessionName);

        protected ApiResponse<T> CallWithHttpInfo<T>(Method method, string path, object body = null,
            IDictionary<string, string> query = null, IDictionary<string, string> pathParams = null)
        {
            var response = Configuration.ApiClient.CallApi(path, method, query, body, Configuration.DefaultHeader, pathParams);
            return ToApiResponse<T>(path, response);
        }

        protected async Task<ApiResponse<T>> CallWithHttpInfoAsync<T>(Method method, string path, object body = null,
            IDictionary<string, string> query = null, IDictionary<string, string> pathParams = null)
        {
            var response = await Configuration.ApiClient.CallApiAsync(path, method, query, body, Configuration.DefaultHeader, pathParams).ConfigureAwait(false);
            return ToApiResponse<T>(path, response);
        }

        protected T Call<T>(Method method, string path, object body = null,
            IDictionary<string, string> query = null, IDictionary<string, string> pathParams = null) =>
            CallWithHttpInfo<T>(method, path, body, query, pathParams).Data;

        protected async Task<T> CallAsync<T>(Method method, string path, object body = null,
            IDictionary<string, string> query = null, IDictionary<string, string> pathParams = null) =>
            (await CallWithHttpInfoAsync<T>(method, path, body, query, pathParams).ConfigureAwait(false)).Data;

        private ApiResponse<T> ToApiResponse<T>(string path, IRestResponse response)
        {
            var error = ApiClient.ExceptionFor(path, response);
            if (error != null)
                throw error;
            var data = (int)response.StatusCode == 200 ? (T)Configuration.ApiClient.Deserialize(response, typeof(T)) : default;
            return new ApiResponse<T>((int)response.StatusCode, ApiClient.HeadersOf(response), data);
        }
    }
}

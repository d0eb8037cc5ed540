// Stand-in for the vendor SDK client: per-API settings (base path, timeout, default headers).
using System.Collections.Generic;

namespace TelroRia.SDK.Client
{
    public class Configuration
    {
        public Configuration() : this(new ApiClient())
        {
        }

        public Configuration(ApiClient apiClient)
        {
            ApiClient = apiClient;
            if (apiClient != null && apiClient.Configuration == null)
                apiClient.Configuration = this;
        }

        public ApiClient ApiClient { get; set; }

        public string BasePath => ApiClient?.RestClient?.BaseUrl?.ToString();

        /// <summary>Request timeout in milliseconds.</summary>
        public int Timeout { get; set; } = 100000;

        public Dictionary<string, string> DefaultHeader { get; } = new Dictionary<string, string>();

        public void AddDefaultHeader(string key, string value)
        {
            DefaultHeader[key] = value;
        }
    }
}

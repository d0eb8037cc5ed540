// Stand-in for the vendor SDK client: sends JSON requests over a RestSharp RestClient and reads
// the JSON answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace TelroRia.SDK.Client
{
    public class ApiClient
    {
        public ApiClient()
        {
            RestClient = new RestClient();
        }

        public ApiClient(string basePath)
        {
            RestClient = new RestClient(basePath);
        }

        public RestClient RestClient { get; set; }

        public Configuration Configuration { get; set; }

        public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public IRestResponse CallApi(string path, Method method, IDictionary<string, string> queryParams, object postBody,
            IDictionary<string, string> headerParams, IDictionary<string, string> pathParams)
        {
            return RestClient.Execute(PrepareRequest(path, method, queryParams, postBody, headerParams, pathParams));
        }

        public Task<IRestResponse> CallApiAsync(string path, Method method, IDictionary<string, string> queryParams, object postBody,
            IDictionary<string, string> headerParams, IDictionary<string, string> pathParams)
        {
            return RestClient.ExecuteAsync(PrepareRequest(path, method, queryParams, postBody, headerParams, pathParams));
        }

        private RestRequest PrepareRequest(string path, Method method, IDictionary<string, string> queryParams, object postBody,
            IDictionary<string, string> headerParams, IDictionary<string, string> pathParams)
        {
            var request = new RestRequest(path, method);
            if (Configuration != null)
                request.Timeout = Configuration.Timeout;
            foreach (var p in pathParams ?? new Dictionary<string, string>())
                request.AddUrlSegment(p.Key, p.Value);
            foreach (var p in (queryParams ?? new Dictionary<string, string>()).Where(p => p.Value != null))
                request.AddQueryParameter(p.Key, p.Value);
            foreach (var p in (headerParams ?? new Dictionary<string, string>()).Where(p => p.Value != null))
                request.AddHeader(p.Key, p.Value);
            request.AddHeader("Accept", "application/json");
            if (postBody != null)
                request.AddParameter("application/json", Serialize(postBody), ParameterType.RequestBody);
            return request;
        }

        public string Serialize(object obj) => JsonConvert.SerializeObject(obj, SerializerSettings);

        public object Deserialize(IRestResponse response, Type type)
        {
            if (type == typeof(string))
                return response.Content;
            if (string.IsNullOrEmpty(response.Content))
                return null;
            return JsonConvert.DeserializeObject(response.Content, type, SerializerSettings);
        }

        /// <summary>The error for a failed call, or null when the call succeeded.</summary>
        public static ApiException ExceptionFor(string methodName, IRestResponse response)
        {
            var status = (int)response.StatusCode;
            if (status >= 400)
                return new ApiException(status, $"Error calling {methodName}: {response.Content}", response.Content);
            if (status == 0)
                return new ApiException(status, $"Error calling {methodName}: {response.ErrorMessage}", response.ErrorMessage);
            return null;
        }

        public static IDictionary<string, string> HeadersOf(IRestResponse response) =>
            response.Headers
                .Where(h => h.Name != null)
                .GroupBy(h => h.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => string.Join(",", g.Select(h => h.Value)), StringComparer.OrdinalIgnoreCase);
    }
}

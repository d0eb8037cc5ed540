// Stand-in for the vendor SDK: in-app messages and their open, click, close and consume events.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class InAppApi : ApiBase
    {
        public InAppApi(Configuration configuration = null) : base(configuration)
        {
        }

        public InAppApi(string basePath) : base(basePath)
        {
        }

        /// <summary>The next message as parsed JSON, or null when there is none.</summary>
        public Task<object> GetNextMessageForAUserAsync(string packageName) =>
            CallAsync<object>(Method.GET, "/v1/inapp/next", query: new Dictionary<string, string> { { "packageName", packageName } });

        public Task RaiseAnOpenEventForAnInAppMessageAsync(InAppMessageActionRequest request) => CallAsync<object>(Method.POST, "/v1/inapp/open", request);

        public Task RaiseAClickEventForAnInAppMessageAsync(InAppMessageActionRequest request) => CallAsync<object>(Method.POST, "/v1/inapp/click", request);

        public Task RaiseACloseEventForAnInAppMessageAsync(InAppMessageActionRequest request) => CallAsync<object>(Method.POST, "/v1/inapp/close", request);

        public Task ConsumesOrDeletesAnInAppMessageFromTheServer_Async(InAppMessageActionRequest request) =>
            CallAsync<object>(Method.POST, "/v1/inapp/consume", request);
    }
}

// Stand-in for the vendor SDK: the balance of paid AI credits.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class CreditsApi : ApiBase
    {
        public CreditsApi(Configuration configuration = null) : base(configuration)
        {
        }

        public CreditsApi(string basePath) : base(basePath)
        {
        }

        public Task<UserCreditsResponse> GetUserCreditsAsync(BundleType bundle) =>
            CallAsync<UserCreditsResponse>(Method.GET, "/v1/credits/{bundle}", pathParams: new Dictionary<string, string> { { "bundle", bundle.ToString() } });
    }
}

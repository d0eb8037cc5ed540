// Stand-in for the vendor SDK: rewrites of a sentence.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class RephraseApi : ApiBase
    {
        public RephraseApi(Configuration configuration = null) : base(configuration)
        {
        }

        public RephraseApi(string basePath) : base(basePath)
        {
        }

        public Task<RephraseResponse> PostAsync(RephraseRequest request) => CallAsync<RephraseResponse>(Method.POST, "/v1/rephrase", request);
    }
}

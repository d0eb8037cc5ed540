// Stand-in for the vendor SDK: the main tones of a document from its per-paragraph tone scores.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class GetMainTonesApi : ApiBase
    {
        public GetMainTonesApi(Configuration configuration = null) : base(configuration)
        {
        }

        public GetMainTonesApi(string basePath) : base(basePath)
        {
        }

        public Task<GetMainTonesResponse> PostAsync(GetMainTonesRequest request) => CallAsync<GetMainTonesResponse>(Method.POST, "/v1/tones/main", request);
    }
}

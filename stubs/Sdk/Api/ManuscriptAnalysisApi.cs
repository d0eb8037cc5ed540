// Stand-in for the vendor SDK: starts a long-running manuscript report; it appears later in the report history.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class ManuscriptAnalysisApi : ApiBase
    {
        public ManuscriptAnalysisApi(Configuration configuration = null) : base(configuration)
        {
        }

        public ManuscriptAnalysisApi(string basePath) : base(basePath)
        {
        }

        public Task PostAsync(ManuscriptAnalysisRequest request) => CallAsync<object>(Method.POST, "/v1/manuscriptanalysis", request);
    }
}

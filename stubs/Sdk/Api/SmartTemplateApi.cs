// Stand-in for the vendor SDK: generated text from a named template.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class SmartTemplateApi : ApiBase, ISmartTemplateApi
    {
        public SmartTemplateApi(Configuration configuration = null) : base(configuration)
        {
        }

        public SmartTemplateApi(string basePath) : base(basePath)
        {
        }

        public Task<SmartTemplateResponse> PostAsync(SmartTemplateRequest request) => CallAsync<SmartTemplateResponse>(Method.POST, "/v1/smarttemplate", request);
    }
}

// Stand-in for the vendor SDK: usage events (session start, actions on suggestions).
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class EditActionApi : ApiBase
    {
        public EditActionApi(Configuration configuration = null) : base(configuration)
        {
        }

        public EditActionApi(string basePath) : base(basePath)
        {
        }

        public Task PostAsync(AppEditActionApiModel action) => CallAsync<object>(Method.POST, "/v1/editactions/app", action);

        public Task SubmitEditActionAsync(EditActionRequest request) => CallAsync<object>(Method.POST, "/v1/editactions", request);
    }
}

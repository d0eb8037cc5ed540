// Stand-in for the vendor SDK: reports of incorrect suggestions.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class UserFeedbackApi : ApiBase
    {
        public UserFeedbackApi(Configuration configuration = null) : base(configuration)
        {
        }

        public UserFeedbackApi(string basePath) : base(basePath)
        {
        }

        public Task PostAsync(UserFeedbackModel feedback) => CallAsync<object>(Method.POST, "/v1/feedback", feedback);
    }
}

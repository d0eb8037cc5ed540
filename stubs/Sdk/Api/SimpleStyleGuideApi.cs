// Stand-in for the vendor SDK: the user's simple style-guide settings.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class SimpleStyleGuideApi : ApiBase
    {
        public SimpleStyleGuideApi(Configuration configuration = null) : base(configuration)
        {
        }

        public SimpleStyleGuideApi(string basePath) : base(basePath)
        {
        }

        public Task<SimpleStyleGuideUserSettings> GetSimpleStyleGuideSettingsAsync() =>
            CallAsync<SimpleStyleGuideUserSettings>(Method.GET, "/v1/simplestyleguide/settings");
    }
}

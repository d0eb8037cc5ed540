// Stand-in for the vendor SDK: help articles of suggestions.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class HelpApi : ApiBase
    {
        public HelpApi(Configuration configuration = null) : base(configuration)
        {
        }

        public HelpApi(string basePath) : base(basePath)
        {
        }

        public ExtendedHelpModel GetExtendedHelp(long helpId, bool extended) =>
            Call<ExtendedHelpModel>(Method.GET, "/v1/help/{helpId}", query: new Dictionary<string, string> { { "extended", extended ? "true" : "false" } },
                pathParams: new Dictionary<string, string> { { "helpId", helpId.ToString() } });
    }
}

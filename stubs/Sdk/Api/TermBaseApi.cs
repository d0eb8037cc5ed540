// Stand-in for the vendor SDK: the user's term base; answers 304 when If-None-Match holds the current ETag.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class TermBaseApi : ApiBase
    {
        public TermBaseApi(Configuration configuration = null) : base(configuration)
        {
        }

        public TermBaseApi(string basePath) : base(basePath)
        {
        }

        public Task<ApiResponse<List<TermBaseItemModel>>> GetItemsAsyncWithHttpInfo() =>
            CallWithHttpInfoAsync<List<TermBaseItemModel>>(Method.GET, "/v1/termbase");
    }
}

// Stand-in for the vendor SDK: the user's snippets; a list call answers 304 when If-None-Match holds the current ETag.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class SnippetFolderApi : ApiBase
    {
        public SnippetFolderApi(Configuration configuration = null) : base(configuration)
        {
        }

        public SnippetFolderApi(string basePath) : base(basePath)
        {
        }

        public Task<ApiResponse<List<SnippetFolderItemModel>>> GetItemsAsyncWithHttpInfo() =>
            CallWithHttpInfoAsync<List<SnippetFolderItemModel>>(Method.GET, "/v1/snippets");

        /// <summary>Adds to the folder named by the DefaultFolder header; answers the added items.</summary>
        public Task<List<SnippetFolderItemModel>> AddItemsAsync(List<SnippetFolderItemModel> items) =>
            CallAsync<List<SnippetFolderItemModel>>(Method.POST, "/v1/snippets", items);
    }
}

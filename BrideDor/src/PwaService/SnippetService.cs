/*
 * Fetches the user's snippet list together with an entity tag, and creates one placeholder snippet
 * from given content. GetSnippetsResult carries the fetched items and the tag the server returned.
 * A caller passes that tag back on the next GetSnippets call, so the request becomes conditional
 * on the list having changed.
 */
using TelroRia.SDK.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrideDor.PwaService
{

    public class GetSnippetsResult
    {
        public List<SnippetFolderItemModel> Snippets { get; set; }
        public string ETag { get; set; }

        public GetSnippetsResult()
        {
            Snippets = new List<SnippetFolderItemModel>();
        }
    }

    public class SnippetService : ISnippetService
    {
        public async Task<GetSnippetsResult> GetSnippets(string eTag = null)
        {
            try
            {
                var api = PwaApiFactory.SnippetApi();

                // The caller's last tag is sent as If-None-Match.
                api.Configuration.AddDefaultHeader(IfNoneMatchHeader, eTag);
                var result = await api.GetItemsAsyncWithHttpInfo();

                if (result.StatusCode == 200)
                {
                    // TryGetValue leaves newETag null when the response has no ETag header.
                    result.Headers.TryGetValue(ETagHeader, out var newETag);
                    return new GetSnippetsResult
                    {
                        Snippets = result.Data,
                        ETag = newETag
                    };
                }

                // Any non-200 status returns null, while an exception returns an empty list with
                // no tag, so callers see two different failure shapes.
                return null;
            }
            catch
            {
                return new GetSnippetsResult();
            }
        }

        public async Task<bool> CreateNewSnippet(string content)
        {
            try
            {
                var apiInstance = PwaApiFactory.SnippetApi();
                // Every created snippet goes to the folder named by the DefaultFolder header, with
                // a fixed label and shortcut. Success means the API returned at least one added
                // item.
                apiInstance.Configuration.AddDefaultHeader("DefaultFolder", "MS Word Snippets");

                var newSnippet = new List<SnippetFolderItemModel>
                {
                    new SnippetFolderItemModel
                    {
                        Label = "New Snippet",
                        Shortcut = "newsnippet",
                        ContentHtml = content
                    }
                };

                var result = await apiInstance.AddItemsAsync(newSnippet);
                return result != null && result.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        private const string ETagHeader = "ETag";
        private const string IfNoneMatchHeader = "If-None-Match";
    }

}

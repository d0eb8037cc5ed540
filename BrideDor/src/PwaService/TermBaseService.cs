/*
 * Fetches the term base through the SDK, sending the previous ETag in If-None-Match. It maps the
 * items to TermBaseItem and returns them with the response's ETag.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PwaApi = TelroRia.SDK.Api;
using PwaModel = TelroRia.SDK.Model;

namespace BrideDor.PwaService
{
    public class TermBaseService : ITermBaseService
    {
        private const string ETagHeader = "ETag";
        private const string IfNoneMatchHeader = "If-None-Match";

        public async Task<GetTermBaseResult> GetTermBaseItems(string eTag = null)
        {
            try
            {
                PwaApi.TermBaseApi api = PwaApiFactory.TermBaseApi();
                // The ETag is added as a default header on the configuration of the API object
                // that was just obtained, so it is sent with the request made below.
                api.Configuration.AddDefaultHeader(IfNoneMatchHeader, eTag);
                var response = await api.GetItemsAsyncWithHttpInfo();
                // Any status other than 200 gives null, while an exception gives an empty result
                // with a null ETag, so callers can tell the two cases apart.
                if (response.StatusCode == 200)
                {
                    // When the header is missing, TryGetValue leaves resultEtag null.
                    response.Headers.TryGetValue(ETagHeader, out string resultEtag);
                    return new GetTermBaseResult
                    {
                        TermBaseItems = response.Data.Select(x => new InlineAssistant.TermAutoComplete.TermBaseItem { Text = x.Text, Description = x.Description }).ToList(),
                        ETag = resultEtag
                    };
                }

                return null;
            }
            catch
            {
                return new GetTermBaseResult();
            }
        }
    }
}

/*
 * Fetches the term base list from the remote API using an HTTP conditional request with
 * If-None-Match. Each returned entry is mapped to a TermBaseItem. The response's ETag header is
 * handed back so the caller can send it on its next call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroRia.SDK.Model;
using BrideDor.InlineAssistant.TermAutoComplete;

namespace BrideDor.PritenoService
{
    public class GetTermBaseResult
    {
        public List<TermBaseItem> TermBaseItems { get; set; }
        public string ETag { get; set; }

        public GetTermBaseResult()
        {
            this.TermBaseItems = new List<TermBaseItem>();
        }
    }

    public class TermBaseService : ITermBaseService
    {
        private const string ETagHeader = "ETag";
        private const string IfNoneMatchHeader = "If-None-Match";

        /// <summary>
        /// Has three outcomes. A 200 reply returns the mapped items plus the ETag. Any other status
        /// returns null. Any exception returns an empty result with a null ETag, so callers can
        /// tell "no new data" apart from "request failed".
        /// </summary>
        public async Task<GetTermBaseResult> GetTermBaseItems(string eTag = null)
        {
            try
            {
                var api = PritenoApiFactory.TermBaseApi();
                // The caller's previous ETag goes into the If-None-Match header, letting the
                // server skip resending a list that has not changed.
                api.Configuration.AddDefaultHeader(IfNoneMatchHeader, eTag);
                var model = await api.GetItemsAsyncWithHttpInfo();

                if (model.StatusCode == 200)
                {
                    // If the reply has no ETag header, TryGetValue leaves eTagValue at its
                    // default, so the result's ETag is null.
                    model.Headers.TryGetValue(ETagHeader, out var eTagValue);
                    return new GetTermBaseResult
                    {
                        TermBaseItems = model.Data.Select(x => new TermBaseItem
                        {
                            Text = x.Text,
                            Description = x.Description
                        }).ToList(),
                        ETag = eTagValue
                    };
                }

                // This covers any status other than 200, which callers can distinguish from the
                // empty object produced by the catch below.
                return null;
            }
            catch
            {
                return new GetTermBaseResult();
            }
        }
    }
}

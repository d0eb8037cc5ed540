/*
 * Sends text for analysis and strips repeated tags from the response before returning it. Tags
 * count as duplicates only when they share a non-empty Id, and Distinct keeps the first of each in
 * its original order.
 */
using TelroRia.SDK.Api;
using TelroRia.SDK.Api.Async;
using TelroRia.SDK.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrideDor.PwaService
{
    public class TextService : ITextService
    {
        public async Task<TextAnalysisResponse> AnalyzeAsync(TextAnalysisRequest request)
        {
            TextAnalysisResponse response = await _textApi.PostAsync(request);
            // Fewer than two tags cannot hold duplicates, so the list is left as it is.
            if (response?.Tags != null && response.Tags.Count > 1)
            {
                response.Tags = response.Tags.Distinct(DocTagEqualityComparer.Instance).ToList();
            }
            return response;
        }

        private readonly TextAsyncApi _textApi = PwaApiFactory.TextApi();

        private class DocTagEqualityComparer : EqualityComparer<ExternalTag>
        {
            public override bool Equals(ExternalTag x, ExternalTag y)
            {
                // Tags with a null or empty Id never match another tag, so Ids a, a, empty, empty
                // reduce to a, empty, empty.
                return ReferenceEquals(x, y) || (x != null && x.Id == y.Id && !string.IsNullOrEmpty(x.Id));
            }

            public override int GetHashCode(ExternalTag obj) => obj?.Id?.GetHashCode() ?? 0;

            public static DocTagEqualityComparer Instance { get; } = new DocTagEqualityComparer();
        }
    }
}

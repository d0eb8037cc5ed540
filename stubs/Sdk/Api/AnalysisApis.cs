// Stand-in for the vendor SDK: the analysis calls (text, summary, critique, inspiration, word
// cloud, tokenize).
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Api.Async;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class TextAsyncApi : PollingApi<TextAnalysisRequest, TextAnalysisResponse, AsyncResponseTextAnalysisResponse>
    {
        public TextAsyncApi(Configuration configuration, int pollIntervalMs) : base(configuration, pollIntervalMs, "/v1/text/async")
        {
        }
    }

    public class SummaryAsyncApi : PollingApi<SummaryAnalysisRequest, SummaryAnalysisResponse, AsyncResponseSummaryAnalysisResponse>
    {
        public SummaryAsyncApi(Configuration configuration, int pollIntervalMs) : base(configuration, pollIntervalMs, "/v1/summary/async")
        {
        }
    }

    public class CritiqueApi : ApiBase
    {
        public CritiqueApi(Configuration configuration = null) : base(configuration)
        {
        }

        public Task<CritiqueAnalysisResponse> PostAsync(CritiqueAnalysisRequest request) =>
            CallAsync<CritiqueAnalysisResponse>(Method.POST, "/v1/critique", request);
    }

    public class InspirationApi : ApiBase
    {
        public InspirationApi(Configuration configuration = null) : base(configuration)
        {
        }

        public Task<InspirationAnalysisResponse> PostAsync(InspirationAnalysisRequest request) =>
            CallAsync<InspirationAnalysisResponse>(Method.POST, "/v1/inspiration", request);
    }

    public class WordCloudApi : ApiBase
    {
        public WordCloudApi(Configuration configuration = null) : base(configuration)
        {
        }

        public Task<AsyncResponseWordCloudResponse> PostAsync(WordCloudRequest request) =>
            CallAsync<AsyncResponseWordCloudResponse>(Method.POST, "/v1/wordcloud", request);
    }

    /// <summary>Built by the factory; the add-in makes no call on it.</summary>
    public class TokenizeApi : ApiBase
    {
        public TokenizeApi(Configuration configuration = null) : base(configuration)
        {
        }
    }
}

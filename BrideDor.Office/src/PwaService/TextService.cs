/*
 * Sends text analysis requests through the text API client from PwaApiFactory and returns its task
 * unchanged.
 */
using TelroRia.SDK.Api;
using TelroRia.SDK.Api.Async;
using TelroRia.SDK.Model;
using System.Threading.Tasks;

namespace BrideDor.PwaService
{
	public class TextService : ITextService
	{
		private readonly TextAsyncApi _api = PwaApiFactory.TextApi();

		public Task<TextAnalysisResponse> AnalyzeAsync(TextAnalysisRequest request)
		{
			var task = _api.PostAsync(request);
			return task;
		}
	}
}

using ProWritingAid.SDK.Api;
using ProWritingAid.SDK.Api.Async;
using ProWritingAid.SDK.Model;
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

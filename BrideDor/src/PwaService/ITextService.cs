using TelroRia.SDK.Model;
using System.Threading.Tasks;

namespace BrideDor.PwaService;

public interface ITextService
{
    /// <summary>
    /// Start an async analysis request
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    Task<TextAnalysisResponse> AnalyzeAsync(TextAnalysisRequest request);
}

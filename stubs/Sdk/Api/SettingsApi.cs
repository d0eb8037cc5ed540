// Stand-in for the vendor SDK: the user's analysis settings, house-style patterns, overused words and ignores.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class SettingsApi : ApiBase
    {
        public SettingsApi(Configuration configuration = null) : base(configuration)
        {
        }

        public SettingsApi(string basePath) : base(basePath)
        {
        }

        public AnalysisSettingsResponse GetSettings() => Call<AnalysisSettingsResponse>(Method.GET, "/v1/settings");

        public Task<AnalysisSettingsResponse> GetSettingsAsync() => CallAsync<AnalysisSettingsResponse>(Method.GET, "/v1/settings");

        public void SaveSettings(SaveAnalysisSettingsRequest request) => Call<object>(Method.PUT, "/v1/settings", request);

        public Task SaveSettingsAsync(SaveAnalysisSettingsRequest request) => CallAsync<object>(Method.PUT, "/v1/settings", request);

        public List<UserPatternModel> GetPatterns() => Call<List<UserPatternModel>>(Method.GET, "/v1/settings/patterns");

        public void AddPatterns(List<UserPatternModel> patterns) => Call<object>(Method.POST, "/v1/settings/patterns", patterns);

        public void DeletePatterns(List<UserPatternModel> patterns) => Call<object>(Method.POST, "/v1/settings/patterns/delete", patterns);

        public List<PatternCategoryModel> GetPatternCategories() => Call<List<PatternCategoryModel>>(Method.GET, "/v1/settings/patterncategories");

        public List<UserOverusedWordModel> GetOverusedWords() => Call<List<UserOverusedWordModel>>(Method.GET, "/v1/settings/overusedwords");

        public void AddOverusedWords(List<UserOverusedWordModel> words) => Call<object>(Method.POST, "/v1/settings/overusedwords", words);

        public void DeleteOverusedWords(List<UserOverusedWordModel> words) => Call<object>(Method.POST, "/v1/settings/overusedwords/delete", words);

        public Task AddIgnorePatternsAsync(IgnorePattern pattern) => CallAsync<object>(Method.POST, "/v1/settings/ignorepatterns", pattern);

        public Task AddContextIgnoreHashAsync(ContextIgnore ignore) => CallAsync<object>(Method.POST, "/v1/settings/contextignores", ignore);
    }
}

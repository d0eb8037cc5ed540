using System.Linq;
using System.Threading.Tasks;
using SdkServer;
using TelroRia.SDK.Api;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using Xunit;

namespace BrideDor.Tests
{
    using Configuration = TelroRia.SDK.Client.Configuration;

    public class SdkTests
    {
        private static TextAsyncApi TextApi(ApiServer server) =>
            new TextAsyncApi(new Configuration(new ApiClient(server.BaseUrl)), 50);

        [Fact]
        public async Task TextAnalysisReturnsTagsAtTheirPositions()
        {
            using (var server = new ApiServer().Start())
            {
                var session = server.AddSession("writer");
                var api = TextApi(server);
                api.SetSessionId(session.Id.ToString());
                api.SetSessionName(session.Name);
                const string text = "The cat sat on on the mat.  It was warm.";

                var response = await api.PostAsync(new TextAnalysisRequest(text, null, false, null, null, null, TextAnalysisRequest.LanguageEnum.ENUS, null));

                var found = response.Tags.Select(t => (t.Category, text.Substring(t.StartPos.Value, t.EndPos.Value - t.StartPos.Value + 1))).ToList();
                Assert.Equal(new[] { ("Doubled word", "on on"), ("Double space", "  ") }, found);
                Assert.Equal(new double?[] { 10 }, response.Stats.ForDocument.Single(s => s.StatTypeString == "WordCount").Values);
            }
        }

        [Fact]
        public async Task CallsWithoutASessionAreRefused()
        {
            using (var server = new ApiServer().Start())
            {
                var api = TextApi(server);
                var none = await Assert.ThrowsAsync<ApiException>(() => api.PostAsync(new TextAnalysisRequest("Some text.")));
                api.SetLicenseCode("ANY-LICENCE-CODE");
                var licence = await Assert.ThrowsAsync<ApiException>(() => api.PostAsync(new TextAnalysisRequest("Some text.")));

                Assert.Equal(401, none.ErrorCode);
                Assert.Equal(401, licence.ErrorCode);
            }
        }
    }
}

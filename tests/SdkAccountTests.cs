using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Authenticators;
using SdkServer;
using TelroRia.SDK.Api;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using Xunit;

namespace BrideDor.Tests
{
    public class SdkAccountTests
    {
        // Signs like the add-in's HMAC authenticator (which 001 holds internally).
        private class Signer : IAuthenticator
        {
            private readonly ApiServer _server;
            public Signer(ApiServer server) => _server = server;

            public void Authenticate(IRestClient client, IRestRequest request) =>
                request.AddHeader("X-SIG", _server.Sign(request.Parameters.First(p => p.Type == ParameterType.RequestBody).Value as string));
        }

        private static AuthApi Auth(ApiServer server)
        {
            var api = new AuthApi(server.BaseUrl);
            api.Configuration.ApiClient.RestClient.Authenticator = new Signer(server);
            return api;
        }

        [Fact]
        public void SignInNeedsAKnownUserAndTheLicenceIsRefusedEvenThen()
        {
            using (var server = new ApiServer().Start())
            {
                server.Users["author@example.com"] = "secret";
                var wrong = Assert.Throws<ApiException>(() => Auth(server).Authenticate(new AuthRequest("author@example.com", "guess", "Office")));
                Assert.Equal(401, wrong.ErrorCode);

                var signedIn = Auth(server).Authenticate(new AuthRequest("author@example.com", "secret", "Office"));
                Auth(server).CheckAuthentication(new SessionInfo(signedIn.SessionId, signedIn.SessionName));
                Assert.False(signedIn.UserDetails.IsPremium);

                var licence = Auth(server).ValidateLicense(new ValidateLicenceRequest
                {
                    LicenseCode = "ANY-CODE", SessionId = signedIn.SessionId, SessionName = signedIn.SessionName
                });
                Assert.False(licence.IsValid);

                var licenceOnly = new SettingsApi(server.BaseUrl);
                licenceOnly.SetLicenseCode("ANY-CODE");
                Assert.Equal(401, Assert.Throws<ApiException>(() => licenceOnly.GetSettings()).ErrorCode);
            }
        }

        [Fact]
        public async Task SnippetListAnswers304ForItsETagUntilASnippetIsAdded()
        {
            using (var server = new ApiServer().Start())
            {
                var session = server.AddSession("s");
                SnippetFolderApi Api(string eTag)
                {
                    var api = new SnippetFolderApi(server.BaseUrl);
                    api.SetSessionId(session.Id.ToString());
                    api.SetSessionName(session.Name);
                    api.Configuration.AddDefaultHeader("If-None-Match", eTag);
                    return api;
                }

                var first = await Api(null).GetItemsAsyncWithHttpInfo();
                Assert.Equal(200, first.StatusCode);
                var eTag = first.Headers["ETag"];
                Assert.Equal(304, (await Api(eTag).GetItemsAsyncWithHttpInfo()).StatusCode);

                await Api(null).AddItemsAsync(new List<SnippetFolderItemModel> { new SnippetFolderItemModel { Label = "Sig", Shortcut = "sig", ContentHtml = "<p>Regards</p>" } });
                var changed = await Api(eTag).GetItemsAsyncWithHttpInfo();
                Assert.Equal(200, changed.StatusCode);
                Assert.Equal("sig", changed.Data.Single().Shortcut);
                Assert.NotEqual(eTag, changed.Headers["ETag"]);
            }
        }
    }
}

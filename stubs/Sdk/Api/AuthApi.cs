// Stand-in for the vendor SDK: sign-in, session check, licence validation and user details (signed calls).
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class AuthApi : ApiBase
    {
        public AuthApi(Configuration configuration = null) : base(configuration)
        {
        }

        public AuthApi(string basePath) : base(basePath)
        {
        }

        public AuthResponse Authenticate(AuthRequest request) => Call<AuthResponse>(Method.POST, "/v1/auth/authenticate", request);

        public void CheckAuthentication(SessionInfo info) => Call<object>(Method.POST, "/v1/auth/check", info);

        public LicenceValidateResponse ValidateLicense(ValidateLicenceRequest request) =>
            Call<LicenceValidateResponse>(Method.POST, "/v1/auth/licence/validate", request);

        /// <summary>The raw answer: a JSON string, quotes included.</summary>
        public string CreateOneTimeAccessCode(SessionInfo info) => Call<string>(Method.POST, "/v1/auth/onetimeaccesscode", info);

        public Task<AppUserDetails> GetUserDetailsAsync(SessionInfo info) => CallAsync<AppUserDetails>(Method.POST, "/v1/auth/userdetails", info);
    }
}

/*
 * Signs each outgoing request with an HMAC-SHA256 over its body, read as a UTF-8 string from the
 * first request-body parameter. The result is Base64-encoded and added as the X-SIG header.
 */
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using RestSharp.Authenticators;
using RestSharp;

namespace BrideDor.PwaService
{
    class HmacAuthenticator : IAuthenticator
    {
        public void Authenticate(IRestClient client, IRestRequest request)
        {
            var legacyRequest = request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody);
            string authString;
            var key = Encoding.UTF8.GetBytes("YOUR_HMAC_KEY");
            using (var hmac = new HMACSHA256(key))
            {
                authString = System.Convert.ToBase64String(
                    hmac.ComputeHash(
                        Encoding.UTF8.GetBytes(legacyRequest.Value as string)));
            }
            request.AddHeader("X-SIG", authString);
        }
    }
}

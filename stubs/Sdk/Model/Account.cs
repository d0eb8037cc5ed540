// Stand-in for the vendor SDK: models of sign-in, session and licence calls.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TelroRia.SDK.Model
{
    public class AuthRequest
    {
        public AuthRequest(string userName = default, string password = default, string product = default)
        {
            UserName = userName;
            Password = password;
            Product = product;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string Product { get; set; }
    }

    public class AuthResponse
    {
        public long? SessionId { get; set; }
        public string SessionName { get; set; }
        public AppUserDetails UserDetails { get; set; }
    }

    public class AppUserDetails
    {
        public long? Id { get; set; }
        public string Email { get; set; }
        public bool? IsPremium { get; set; }
        public int? PremiumType { get; set; }
        public int? PremiumPlanType { get; set; }
        public List<string> Features { get; set; } = new List<string>();
        public string SnippetStartCharacter { get; set; }
    }

    public class SessionInfo
    {
        public SessionInfo(long? sessionId, string sessionName) : this(null, sessionId, sessionName, null)
        {
        }

        [JsonConstructor]
        public SessionInfo(string app = default, long? sessionId = default, string sessionName = default, string licenceCode = default)
        {
            App = app;
            SessionId = sessionId;
            SessionName = sessionName;
            LicenceCode = licenceCode;
        }

        public string App { get; set; }
        public long? SessionId { get; set; }
        public string SessionName { get; set; }
        public string LicenceCode { get; set; }
    }

    public class ValidateLicenceRequest
    {
        public string Fingerprint { get; set; }
        public string LicenseCode { get; set; }
        public long? SessionId { get; set; }
        public string SessionName { get; set; }
    }

    public class LicenceValidateResponse
    {
        public LicenceValidateResponse(bool? isValid = default, bool? isExpired = default, int? daysRemaining = default,
            string licenceCode = default, string error = default, string email = default, string product = default,
            bool? isTrial = default)
        {
            IsValid = isValid;
            IsExpired = isExpired;
            DaysRemaining = daysRemaining;
            LicenceCode = licenceCode;
            Error = error;
            Email = email;
            Product = product;
            IsTrial = isTrial;
        }

        public bool? IsValid { get; set; }
        public bool? IsExpired { get; set; }
        public int? DaysRemaining { get; set; }
        public string LicenceCode { get; set; }
        public string Error { get; set; }
        public string Email { get; set; }
        public string Product { get; set; }
        public bool? IsTrial { get; set; }
    }
}

// Stand-in for the vendor SDK client: what every Api class offers; the credential setters send
// the session or licence as headers on each later call.
namespace TelroRia.SDK.Client
{
    public interface IApiAccessor
    {
        Configuration Configuration { get; set; }
        string GetBasePath();
        void SetLicenseCode(string licenseCode);
        void SetSessionId(string sessionId);
        void SetSessionName(string sessionName);
    }

    public static class CredentialHeaders
    {
        public const string LicenseCode = "X-License-Code";
        public const string SessionId = "X-Session-Id";
        public const string SessionName = "X-Session-Name";
        public const string Signature = "X-SIG";
    }
}

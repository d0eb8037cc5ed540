// Stand-in for the vendor's web API server: sign-in, session check, licence, user details, credits
// and plan. Sign-in knows only the configured users; the licence check refuses every request and
// the plan side answers unpaid (not premium, no paid credits).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TelroRia.SDK.Model;

namespace SdkServer
{
    public partial class ApiServer
    {
        /// <summary>
        /// User name → password of the accounts sign-in accepts; a null password marks an enterprise
        /// (Windows) account that signs in without one. Filled from SDKSERVER_USER / SDKSERVER_PASSWORD
        /// and the comma list SDKSERVER_ENTERPRISE_USERS.
        /// </summary>
        public ConcurrentDictionary<string, string> Users { get; } = UsersFromEnvironment();

        private readonly ConcurrentDictionary<string, long> _userIds = new ConcurrentDictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        private static ConcurrentDictionary<string, string> UsersFromEnvironment()
        {
            var users = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            users[Environment.GetEnvironmentVariable("SDKSERVER_USER") ?? "writer@example.com"] =
                Environment.GetEnvironmentVariable("SDKSERVER_PASSWORD") ?? "stand-in-password";
            foreach (var name in (Environment.GetEnvironmentVariable("SDKSERVER_ENTERPRISE_USERS") ?? "")
                         .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                users[name.Trim()] = null;
            return users;
        }

        [Routes]
        private void MapAccountRoutes()
        {
            Map("POST", "/v1/auth/authenticate", r => Authenticate(r.BodyAs<AuthRequest>()), Access.Signed);
            Map("POST", "/v1/auth/check", r => { SessionOf(r.BodyAs<SessionInfo>()); return null; }, Access.Signed);
            Map("POST", "/v1/auth/licence/validate", r =>
            {
                var request = r.BodyAs<ValidateLicenceRequest>();
                return new LicenceValidateResponse(false, false, 0, request.LicenseCode, "This licence is not valid.");
            }, Access.Signed);
            Map("POST", "/v1/auth/onetimeaccesscode", r =>
            {
                var code = Guid.NewGuid().ToString("N");
                SessionOf(r.BodyAs<SessionInfo>()).Get<List<string>>("oneTimeCodes").Add(code);
                return code;
            }, Access.Signed);
            Map("POST", "/v1/auth/userdetails", r => DetailsOf(SessionOf(r.BodyAs<SessionInfo>())), Access.Signed);

            Map("GET", "/v1/credits/{bundle}", r => new UserCreditsResponse { CurrentCredits = 0, PreviousCredits = 0 });
            Map("GET", "/v1/simplestyleguide/settings", r => new SimpleStyleGuideUserSettings { CanEdit = false });
        }

        private AuthResponse Authenticate(AuthRequest request)
        {
            var enterprise = request.Product == "OfficeEnterprise" && request.Password == null;
            if (request.UserName == null || !Users.TryGetValue(request.UserName, out var password)
                || (enterprise ? password != null : password == null || password != request.Password))
                throw new HttpError(401, "Wrong email or password.");
            var session = AddSession(Guid.NewGuid().ToString("N"));
            session.Items["user"] = request.UserName;
            return new AuthResponse { SessionId = session.Id, SessionName = session.Name, UserDetails = DetailsOf(session) };
        }

        private ServerSession SessionOf(SessionInfo info)
        {
            if (info.SessionId is long id && Sessions.TryGetValue(id, out var session) && session.Name == info.SessionName)
                return session;
            throw new HttpError(401, "Session expired.");
        }

        private AppUserDetails DetailsOf(ServerSession session)
        {
            var user = (string)session.Items["user"];
            return new AppUserDetails
            {
                Id = _userIds.GetOrAdd(user, _ => _userIds.Count + 1),
                Email = user,
                IsPremium = false,
                Features = new List<string>()
            };
        }
    }
}

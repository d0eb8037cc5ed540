// Stand-in for the vendor's web API server: sign-in (the API call and the website's sign-in and
// sign-up pages), session check, licence, trial, user details, credits and plan. Sign-in knows only
// the configured users; the licence check and the trial request refuse every request and the plan
// side answers unpaid (not premium, no paid credits).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using TelroRia.SDK.Client;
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

            // The website's pages that the login and sign-up dialogs show; the dialogs read the cookies once the
            // browser has left the page. Sign-up makes no account: it signs a configured user in as login does.
            foreach (var page in new[] { "login", "register" })
            {
                Map("GET", "/en/applogin/" + page, r => SignInPage(page, r.Query["email"], null), Access.Anonymous);
                Map("POST", "/en/applogin/" + page, r => SignInPost(page, r.Body), Access.Anonymous);
            }
            Map("GET", "/en/applogin/done", r => Page("Signed in", "<p>You are signed in.</p>"), Access.Anonymous);
            // The welcome-back dialog's trial request goes to the licence server, which refuses: no licence in the answer.
            Map("POST", "/en/Appclick/Office/App/RequestTrial", r => new HttpResult(403, new byte[0], "text/plain"), Access.Anonymous);
        }

        /// <summary>The configured user's correct email and password set the session cookies and leave the page; anything else is refused on it.</summary>
        private HttpResult SignInPost(string page, string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
                form[WebUtility.UrlDecode(pair[0])] = WebUtility.UrlDecode(pair[1]);
            form.TryGetValue("email", out var email);
            if (email == null || !Users.TryGetValue(email, out var password) || password == null
                || !form.TryGetValue("password", out var given) || given != password)
                return SignInPage(page, email, "Wrong email or password.");
            var session = AddSession(Guid.NewGuid().ToString("N"));
            session.Items["user"] = email;
            var result = new HttpResult(303, new byte[0], "text/plain");
            result.Headers["Location"] = "/en/applogin/done";
            result.Cookies.Add("sessionId=" + session.Id + "; path=/");
            result.Cookies.Add("sessionName=" + session.Name + "; path=/");
            result.Cookies.Add("userdetails=" + JsonConvert.SerializeObject(DetailsOf(session), ApiClient.SerializerSettings) + "; path=/");
            return result;
        }

        private static HttpResult SignInPage(string page, string email, string error)
        {
            var title = page == "login" ? "Sign in" : "Sign up";
            var other = page == "login" ? "register" : "login";
            return Page(title, (error == null ? "" : $"<p>{WebUtility.HtmlEncode(error)}</p>")
                + $"<form method=\"post\" action=\"/en/applogin/{page}\"><p><label>Email <input name=\"email\" value=\"{WebUtility.HtmlEncode(email ?? "")}\"></label></p>"
                + $"<p><label>Password <input name=\"password\" type=\"password\"></label></p><p><button type=\"submit\">{title}</button></p></form>"
                + $"<p><a href=\"/en/applogin/{other}\">{(page == "login" ? "Sign up" : "Sign in")}</a></p>");
        }

        private static HttpResult Page(string title, string body) => new HttpResult(200, Encoding.UTF8.GetBytes(
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>"), "text/html; charset=utf-8");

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

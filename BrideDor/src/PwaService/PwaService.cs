/*
 * Provides the add-in's direct HTTP helpers and the login and licence checks. Raw requests go
 * through SendWebRequest, which applies the shared proxy setup and returns the response body as text,
 * or an empty string on any failure. ValidLicence first confirms a stored session, or signs in an
 * enterprise user, and then asks the service to validate the licence. It turns every outcome into
 * a LicenceValidateResponse whose Error field carries the message to show, including on success.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Principal;
using TelroRia.SDK.Api;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using PRITENOUtils;
using PRITENOOfficeMonitor;

namespace BrideDor.PwaService
{
    public class PwaService : IPwaService
    {

        #region Utilities

        string GetCombinedPath(string url1, string url2, string url3)
        {
            if (url2.StartsWith("/")) { url2 = url2.Substring(1); }
            if (url3.StartsWith("/")) { url3 = url3.Substring(1); }
            return url1 + (url1.EndsWith("/") ? "" : "/") + url2 + (url2.EndsWith("/") ? "" : "/") + url3 + (url3.EndsWith("/") ? "" : "/");
        }

        string SendLogAddress => PwaSettings.Instance.PwaServiceBasePath + "/App/SendLog";

        /// <summary>
        /// The licence code goes in the query string and the log text goes as the plain-text body;
        /// the response and any failure are discarded.
        /// </summary>
        public void SendLogs(string text)
        {
            PostPage(
               SendLogAddress
                + "?licence="
                + PwaSettings.Instance.LicenceCode , text, "text/plain");
        }


        /// <summary>
        /// Callers append the help page name after "page="; CommonUtils chooses the separator from
        /// the base path.
        /// </summary>
        public string HelpUrl => PwaSettings.Instance.PwaServiceBasePath
            + CommonUtils.GetUrlSeparator(PwaSettings.Instance.PwaServiceBasePath)
            + "help.aspx?page=";

        public string DictionaryUrl => PwaSettings.Instance.GetWebsiteUrl("en/app/dictionary");

        public string StyleGuidesUrl => PwaSettings.Instance.GetWebsiteUrl("en/app/styleguides");

        public string AnalysisSettingsUrl => PwaSettings.Instance.GetWebsiteUrl("en/appsettings/edit");

        public string SubscriptionInfoUrl => PwaSettings.Instance.GetWebsiteUrl("en/account/manage");

        public string TermPageUrl => PwaSettings.Instance.GetWebsiteUrl("en/app/termbase");



        public Action<string> OnError { get; set; }

        string PostPage(string url, string post, string contentType = "application/json")
        {
            return SendWebRequest(url, post, "POST", contentType);
        }

        public string GetHelpPage(string url)
        {
              return SendWebRequest(url, "","GET", "application/json");
        }

        private string SendWebRequest(string url, string post, string method, string contentType="application/json")
        {
            var result = "";

            try
            {
                var req = WebRequest.Create(url);

                // With AutoDetect the request keeps the framework's default proxy. Otherwise it
                // uses the configured proxy, or null for a direct connection.
                if (!PwaProxy.Instance.DefaultProxy)
                {
                    req.Proxy = PwaProxy.Instance.Proxy;
                }
                if (req.Proxy != null && req.Proxy.Credentials == null)
                {
                    // A proxy without credentials of its own is given the current Windows user's
                    // credentials; credentials already set on that proxy object are kept.
                    req.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                // This is a process-wide setting, so it affects every later
                // ServicePointManager-based request, not just this one.
                ServicePointManager.Expect100Continue = false;
                req.Method = method;

                if (method != "GET")
                {
                    req.ContentType = contentType;
                    // The 15-minute timeout (900000 ms) is set only for requests with a body; GET
                    // keeps the framework default.
                    req.Timeout = 900000;

                    using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                    {
                        streamWriter.Write(post);
                    }
                }

                using (var sr = new StreamReader(req.GetResponse().GetResponseStream()))
                {
                    result = sr.ReadToEnd();
                    sr.Close();
                }
                
                return result;
            }
            catch (Exception)
            {
                // Any failure, including connection errors, HTTP error status codes and proxy
                // errors, yields an empty string, so callers cannot tell an error from an empty
                // body.
                return result;
            }

        }
        #endregion

        #region User Authentication and Verification
        public string GetUserName()
        {
            var userName = Environment.UserName;
            if (string.IsNullOrEmpty(userName))
            {
                // Falls back to the Windows identity when the environment gives no user name.
                userName = WindowsIdentity.GetCurrent().Name;
            }

            // A fixed domain suffix turns the Windows user name into the account identifier used
            // for enterprise sign-in.
            return userName + "@enterprise-user.example";

        }

        public AuthResponse AuthenticateEnterprise()
        {
            // Signing in saves the new session to the settings, so API clients that PwaApiFactory
            // builds later send it.
            var authResult = PwaApiFactory.AuthApi().Authenticate(new AuthRequest(GetUserName(), null,"OfficeEnterprise"));
            AuthenticationService.Current.SignIn(authResult.SessionId.Value, authResult.SessionName, authResult.UserDetails);
            return authResult;
        }

        public LicenceValidateResponse ValidLicence(PwaSettings settings, out bool loggedIn)
        {

            AuthApi client = PwaApiFactory.AuthApi();
            loggedIn = false;

            try
            {
                if (settings.IsSessionSet())
                {

                    try
                    {
                        client.CheckAuthentication(PwaApiFactory.CreateSessionInfo(settings.SessionId, settings.SessionName));
                        // Reached only if the session check did not throw; a licence-only user
                        // reaches ValidateLicense with loggedIn still false.
                        loggedIn = true;

                    }
                    catch(ApiException e)
                    {
                        GlobalExceptionHandler.LogError(e);
                        // A 401 means the stored session was rejected, and any other API error is
                        // reported as a connection problem. In both cases licence validation is
                        // skipped.
                        if (e.ErrorCode == 401 && AuthenticationService.Current.Session is { } session)
                            session.IsInvalid = true;
                        return new LicenceValidateResponse(null, null, null, null, null, null, null, null)
                        {
                            Error = e.ErrorCode == 401
                                ? @"Login expired, please login again."
                                : @"Error logging in, check you internet connection.",
                        };
                    }

                }
                else if (settings.IsEnterprise)
                {
                    try
                    {
                        AuthenticateEnterprise();
                        loggedIn = true;
                    }
                    catch (ApiException e)
                    {
                        GlobalExceptionHandler.LogError(e);
                        return new LicenceValidateResponse(null, null, null, null, null, null, null, null)
                        {
                            Error = e.ErrorCode == 401
                                ? @"Login expired, please login again."
                                : @"Error logging in, check you internet connection.",
                        };
                    }

                }
                var result = client.ValidateLicense(new ValidateLicenceRequest
                {
                    Fingerprint = FingerPrint.Value(),
                    LicenseCode = settings.LicenceCode,
                    SessionId = settings.SessionId,
                    SessionName = settings.SessionName
                });

                // A positive day count on a valid licence becomes a display message, and more than
                // 3000 days counts as unlimited. For example, 5 gives the valid-for text with 5
                // and the plural day word, while 1 uses the singular.
                if (result.DaysRemaining.HasValue && result.IsValid == true && result.IsValid.Value
                    && result.DaysRemaining.Value > 0)
                {
                    if (result.DaysRemaining.Value > 3000)
                    {
                        result.Error = Resources.AppStrings.Valid_forever;
                    }
                    else

                    {
                        result.Error = Resources.AppStrings.Valid_for_next_ + result.DaysRemaining + @" " + (result.DaysRemaining.Value == 1 ? Resources.AppStrings.day : Resources.AppStrings.days);

                    }
                }


                return result;
            }
            catch (Exception e)
            {
                // Any other exception, from building the client to reading the result, returns a
                // response carrying only the could-not-connect message.
                GlobalExceptionHandler.LogError(e);
                return new LicenceValidateResponse(null, null, null, null, null, null, null, null)
                {
                    Error = Resources.AppStrings.Could_not_connect,
                };
            }
        }



        #endregion      

    }
}

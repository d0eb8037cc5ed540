/*
 * Opens URLs in the default handler and appends tracking query parameters. When settings hold a
 * session name, OpenUrl first requests a one-time access code and appends it as an "oac"
 * parameter. A failure there opens the URL unchanged, and a failure starting the process is logged
 * rather than thrown.
 */
using BrideDor.PwaService;
using BrideDor.Settings;
using PRITENOOfficeMonitor;
using PRITENOServiceShared;
using System;
using System.Diagnostics;

namespace BrideDor.Utils
{
    public class UrlHelper
    {
        public static void OpenUrl(string url)
        {
            try
            {
                var authApi = PwaApiFactory.AuthApi();

                var settings = PwaSettings.Instance;

                if (!String.IsNullOrEmpty(settings.SessionName))
                {
                    // Need to add OAC to url
                    try
                    {
                        var oac = authApi.CreateOneTimeAccessCode(PwaApiFactory.CreateSessionInfo(settings.SessionId, settings.SessionName));
                        // The returned code is stripped of surrounding double quotes, then
                        // appended after the separator chosen for this URL.
                        oac = oac.Trim('\"');
                        url += PRITENOUtils.CommonUtils.GetUrlSeparator(url) + "oac=" + oac;
                    }
                    catch
                    {
                        // ignore - just open the url as is
                    }
                }

                Process.Start(url);
            }
            catch (Exception e)
            {
                GlobalExceptionHandler.LogError(e);
            }
        }

        public static string AddTracking(string url, ProductMetricsLocation location, PWAProduct product, string compaign)
        {
            var ub = new UriBuilder(url);

            // Existing query parameters are kept, and utm_source and utm_medium are overwritten.
            // For product X, utm_medium becomes "@pwa/X". utm_campaign is set only when a campaign
            // is given.
            var query = System.Web.HttpUtility.ParseQueryString(ub.Query);
            query["utm_source"] = location.ToString();
            query["utm_medium"] = $"@pwa/{product.ToString()}";

            if (!String.IsNullOrEmpty(compaign))
            {
                query["utm_campaign"] = compaign;
            }

            ub.Query = query.ToString();
            return ub.Uri.AbsoluteUri;
        }
    }
}

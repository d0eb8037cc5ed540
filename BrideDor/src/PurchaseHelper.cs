/*
 * Sends the user to the purchase page in the browser (with the source of the request in the
 * tracking query) and, once the user comes back, reloads the user so that a completed purchase shows.
 */
using System.Collections.Generic;
using System.Web;
using PRITENOOfficeMonitor;
using BrideDor.Utils;

namespace BrideDor
{
    public static class PurchaseHelper
    {
        private static bool _purchaseRequested;

        public static void RequestPurchase(ProductMetricsLocation location, string campaign = null, string url = null, Dictionary<string, string> context = null)
        {
            AppInsights.TrackEvent(ProductMetricsType.Action, "Purchase requested", location);

            url = UrlHelper.AddTracking(url ?? PwaSettings.Instance.GetWebsiteUrl("pricing"), location, PwaConfig.Product, campaign);
            if (context != null)
            {
                var builder = new System.UriBuilder(url);
                var query = HttpUtility.ParseQueryString(builder.Query);
                foreach (var pair in context)
                    query[pair.Key] = pair.Value;
                builder.Query = query.ToString();
                url = builder.Uri.AbsoluteUri;
            }

            _purchaseRequested = true;
            UrlHelper.OpenUrl(url);
        }

        public static void TryCompletePurchase()
        {
            if (!_purchaseRequested) return;
            _purchaseRequested = false;
            AuthenticationService.Current.User.BeginAutoLoad();
        }
    }
}

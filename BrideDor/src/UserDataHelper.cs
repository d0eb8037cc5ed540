/*
 * Starts a purchase completion, an in-app message check and a reload of user details older than
 * five minutes.
 */
using BrideDor.InApp;
using BrideDor.PwaService;

namespace BrideDor
{
    public static class UserDataHelper
    {
        public static void BeginRefresh()
        {
            PurchaseHelper.TryCompletePurchase();
            InAppManager.Current.CheckForMessageAsync();
            AuthenticationService.Current.User.BeginRefreshIfStale();
        }
    }
}

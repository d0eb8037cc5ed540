/*
 * Carries the user details delivered with a sign-in; they are null when the sign-in comes from a
 * settings reload.
 */
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace BrideDor.PwaService
{
    public class SignedInEventArgs
    {
        public SignedInEventArgs(AppUserDetails userDetails)
        {
            UserDetails = userDetails;
        }

        public AppUserDetails UserDetails { get; }
    }
}

/*
 * Message payload carrying the AppUserDetails of a completed user-details fetch.
 */
using TelroRia.SDK.Model;

namespace BrideDor.Messages
{
    public class GetUserDetailsCompletedMessage
    {
        public GetUserDetailsCompletedMessage(AppUserDetails userDetails)
        {
            this.UserDetails = userDetails;
        }

        public AppUserDetails UserDetails { get; set; }
    }
}

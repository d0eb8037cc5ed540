/*
 * Message type with no data; its arrival alone signals a sign-out.
 */
namespace BrideDor.Messages
{
    public class SignedOutMessage
    {
        public SignedOutMessage()
        {
        }
    }
}

/*
 * Empty message type whose arrival alone signals that a login is requested.
 */
namespace BrideDor.Messages
{
    public class LoginRequestedMessage
    {
    }
}

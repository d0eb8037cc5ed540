/*
 * Connection states. Unauthorized equals InvalidCredentials and Error equals ConnectionUnstable,
 * so each pair compares equal.
 */
namespace MelmeFen.Realtime
{
    public enum ConnectionStatus
    {
        Ok,
        Slow,
        ConnectionUnstable,
        InvalidCredentials,
        Unauthorized = InvalidCredentials,
        ClosedByServer,
        Error = ConnectionUnstable
    }
}

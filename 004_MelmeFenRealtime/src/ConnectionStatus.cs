namespace MelmeFen.Realtime
{
    public enum ConnectionStatus
    {
        Ok,
        Slow,
        ConnectionUnstable,
        InvalidCredentials,
        Unauthorized,
        ClosedByServer,
        Error
    }
}

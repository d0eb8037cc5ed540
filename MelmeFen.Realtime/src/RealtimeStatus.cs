/*
 * Whether realtime checking is off, on in the foreground, or paused.
 */
namespace MelmeFen.Realtime
{
    public enum RealtimeStatus
    {
        Off,
        OnInForeground,
        Paused
    }
}

/*
 * Holds the fixed labels for the ribbon button that starts or stops realtime.
 */
namespace BrideDor.Ribbons
{
    public class ButtonLabels
    {
        public const string StartRealtime = "Start Realtime";
        public const string StopRealtime = "Stop Realtime";
    }
}

/*
 * Five named states of the real-time view, numbered 0 to 4 in order.
 */
namespace BrideDor.ViewModels.Realtime
{
    public enum RealtimeVisualState
    {
        VisibleErrors,
        NoErrors,
        InvisibleErrors,
        NoFilteredErrors,
        DocumentEmpty,
    }
}

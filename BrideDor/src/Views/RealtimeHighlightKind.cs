/*
 * Three highlight kinds for real-time marks; Default is zero, the enum's default.
 */
namespace BrideDor.Views
{
    public enum RealtimeHighlightKind
    {
        Default,
        Consistency,
        TermInformation,
    }
}

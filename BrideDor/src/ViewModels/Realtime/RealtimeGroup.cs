/*
 * Defines four realtime categories: grammar, style, spelling and passive.
 */
namespace BrideDor.ViewModels.Realtime
{
    internal enum RealtimeGroup
    {
        Grammar,
        Style,
        Spelling,
        Passive
    }
}

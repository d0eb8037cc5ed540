/*
 * Two priority levels for a document block: normal and high.
 */
namespace MelmeFen.Realtime
{
    public enum BlockPriority
    {
        NormalPriority,
        HighPriority
    }
}

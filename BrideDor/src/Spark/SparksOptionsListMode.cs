namespace BrideDor.Spark;

/// <summary>
/// How to show a table of content (Full) vs. legacy pick-list
/// </summary>
public enum SparksOptionsListMode
{
    /// <summary>
    /// Show options list in the new "table of content" format
    /// </summary>
    Full,

    /// <summary>
    /// Show options list in the original "pick-list" format
    /// </summary>
    ContinueLegacy
}

using BrideDor.Goals;

namespace BrideDor.InlineAssistant.Snippet;

/// <summary>
/// This specifies how a highlight should be searched
/// </summary>
public enum HighlightSearchMode
{
    /// <summary>
    /// Highlights that begin with the search characters take priority over ones that don't
    /// </summary>
    StartsWith,

    /// <summary>
    /// Contains is good for larger sets of highlights e.g., Citations {1}
    /// </summary>
    Contains
}

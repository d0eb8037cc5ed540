namespace BrideDor.StoryEdit;

/// <summary>
/// Gives the launcher a hint what the user would want to do next, so it doesn't have to figure it out itself
/// </summary>
public enum CritiqueLauncherMode
{
    /// <summary>
    /// Dedicated to helping people with creating the first story, called by the footer
    /// </summary>
    EmptyDocument,

    /// <summary>
    /// Great for when the user wants assistance re-organizing their masterpiece, called by the menu
    /// </summary>
    LongDocument
}

namespace BrideDor;

public static class FeatureNames
{
    public const string Snippet = "SnippetInlineAssistant";

    public const string TermBase = "TermBaseInlineAssistant";

    public const string Tone = "tone";

    public const string ExtendedRephrasingOnDemand = "ExtendedRephrasingOnDemand";

    public const string Plagiarism = "PlagiarismReportEnabled";

    /// <summary>
    /// AI Critique
    /// </summary>
    public const string CritiqueAI = "CritiqueAI";

    /// <summary>
    /// Reports Panel everywhere
    /// </summary>
    public const string ReportsEverywhere = "ReportsEverywhere";

    /// <summary>
    /// Experimental windows widget feature
    /// </summary>
    public const string Widget = "EWWinWidget";

    /// <summary>
    /// Guided mode
    /// </summary>
    public const string StoryEditing = "StoryEditingProduction";

    /// <summary>
    /// Fake screens for story editing features
    /// </summary>
    public const string StoryEditingHiddenFakeDoors = "StoryEditingHiddenFakeDoors";

    /// <summary>
    /// Allow development/debug logging for incomplete features
    /// </summary>
    public const string DevFeaturesWip = "DevFeaturesWip";

    /// <summary>
    /// Give unlimited AI credits
    /// </summary>
    public const string UnlimitedAICredits = "UnlimitedAICredits";
}

namespace BrideDor.StoryEdit;

/// <summary>What the user picked in the critique launcher.</summary>
public enum CritiqueLauncherResult
{
    Critique,
    ManuscriptAnalysis
}

/// <summary>What the reports archive shows: the list, its loading or error state, or that it is empty.</summary>
public enum ReportsArchiveViewState
{
    Rest,
    Loading,
    Error,
    Empty
}

/// <summary>Look of a toast in the reports archive.</summary>
public enum ToastType
{
    Default,
    Error
}

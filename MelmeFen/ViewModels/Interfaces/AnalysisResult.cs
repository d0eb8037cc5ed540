namespace MelmeFen.ViewModels.Interfaces
{
    /// <summary>
    /// How a full analysis of a document ended.
    /// </summary>
    public enum AnalysisResult
    {
        Success,
        Ok,
        AllDone,
        DocumentEmpty,
        Fault,
        AuthorizationFailure,
        Unauthorized = AuthorizationFailure,
        LoginRequired
    }
}

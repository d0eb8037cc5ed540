namespace BrideDor.ViewModels.SummaryReport
{
    /// <summary>The kind of report a summary report window shows.</summary>
    public enum SummaryReportKind
    {
        Summary,
        Summary_2nd_Opinion,
        Critique,
        Inspiration,
        ManuscriptAnalysis,
        Sentences_To_Replace
    }
}

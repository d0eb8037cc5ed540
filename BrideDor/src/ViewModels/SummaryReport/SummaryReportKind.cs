namespace BrideDor.ViewModels.SummaryReport
{
    /// <summary>The kind of report a summary report window shows.</summary>
    public enum SummaryReportKind
    {
        Summary,
        Summary_2nd_Opinion = Summary,
        Critique,
        Inspiration = Summary,
        ManuscriptAnalysis = Critique + 1,
        Sentences_To_Replace = Critique
    }
}

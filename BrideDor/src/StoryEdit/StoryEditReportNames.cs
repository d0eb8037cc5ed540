/*
 * Maps the four story-edit report names to a display name, a tag color and a summary report kind,
 * with fallbacks for any other name.
 */
using PRITENO.UI;
using BrideDor.ViewModels.SummaryReport;

namespace BrideDor.StoryEdit
{
    public static class StoryEditReportNames
    {
        /// <summary>
        /// nameof makes each value equal its own identifier; for example, Critique is the string
        /// "Critique".
        /// </summary>
        public const string Critique = nameof(Critique);
        public const string Inspiration = nameof(Inspiration);
        public const string ManuscriptAnalysis = nameof(ManuscriptAnalysis);
        public const string ReaderImpression = nameof(ReaderImpression);

        /// <summary>
        /// Unknown names are returned unchanged, and Inspiration also maps to itself.
        /// </summary>
        public static string GetDisplayName(string reportName) => reportName switch
        {
            Critique => "Chapter Critique",
            Inspiration => Inspiration,
            ManuscriptAnalysis => "Manuscript Analysis",
            ReaderImpression => "Reader Impression",
            _ => reportName
        };

        /// <summary>
        /// Inspiration has no case, so it shares Rowdy with unknown names.
        /// </summary>
        public static TagTone GetColor(string reportName) => reportName switch
        {
            Critique => TagTone.Tangy,
            ManuscriptAnalysis => TagTone.Brave,
            ReaderImpression => TagTone.Bright,
            _ => TagTone.Rowdy
        };

        /// <summary>
        /// Only Critique and ManuscriptAnalysis have their own kinds; Inspiration, ReaderImpression
        /// and any other name become Summary.
        /// </summary>
        public static SummaryReportKind GetReportKind(string reportName) => reportName switch
        {
            Critique => SummaryReportKind.Critique,
            ManuscriptAnalysis => SummaryReportKind.ManuscriptAnalysis,
            _ => SummaryReportKind.Summary
        };
    }
}

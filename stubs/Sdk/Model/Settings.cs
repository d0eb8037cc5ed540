// Stand-in for the vendor SDK: models of the user's analysis settings, patterns and ignores.
namespace TelroRia.SDK.Model
{
    public class AnalysisSettingsResponse
    {
        public string ComboReports { get; set; }
        public string DefaultReports { get; set; }
        public int? MaximumRepeatCharacterDistance { get; set; }
        public int? MinimumPhraseOccurrences { get; set; }
        public int? MinimumPhraseWordLength { get; set; }
        public bool? ShowCliches { get; set; }
        public bool? ShowDiction { get; set; }
        public bool? ShowRedundant { get; set; }
        public bool? ShowVague { get; set; }
        public bool? BlockSendingAngryEmails { get; set; }
    }

    public class SaveAnalysisSettingsRequest : AnalysisSettingsResponse
    {
    }

    public class UserPatternModel
    {
        public string Pattern { get; set; }
        public string AdviceMessage { get; set; }
        public long? PatternCategoryId { get; set; }
    }

    public class PatternCategoryModel
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public string InternalReportName { get; set; }
    }

    public class UserOverusedWordModel
    {
        public string Words { get; set; }
        public double? OccurrencesPer1000Override { get; set; }
    }

    public class IgnorePattern
    {
        public IgnorePattern(long? id = default, string report = default, string category = default, string subcategory = default,
            string term = default, string helpId = default, string documentId = default)
        {
            Id = id;
            Report = report;
            Category = category;
            Subcategory = subcategory;
            Term = term;
            HelpId = helpId;
            DocumentId = documentId;
        }

        public long? Id { get; set; }
        public string Report { get; set; }
        public string Category { get; set; }
        public string Subcategory { get; set; }
        public string Term { get; set; }
        public string HelpId { get; set; }
        public string DocumentId { get; set; }
    }

    public class ContextIgnore
    {
        public ContextIgnore(long? hashId = default)
        {
            HashId = hashId;
        }

        public long? HashId { get; set; }
    }

    public class SimpleStyleGuideUserSettings
    {
        public bool? CanEdit { get; set; }
    }
}

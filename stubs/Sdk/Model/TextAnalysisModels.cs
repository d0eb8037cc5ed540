// Stand-in for the vendor SDK: models of the text analysis call (request, tags, summaries, stats).
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelroRia.SDK.Model
{
    [DataContract]
    public class TextAnalysisRequest
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StyleEnum
        {
            General = 1, Academic, Business, Technical, Creative, Casual, Web, ScreenWriting, ShortStories, Default, Standard
        }

        /// <summary>Numbered so that the add-in's own language enum casts onto it.</summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum LanguageEnum
        {
            UNDEFINED = 0, UK = 1, US = 2, en = 3, AUTO = 4, ENGB = 5, ENUK = 6, ENUS = 7
        }

        public TextAnalysisRequest()
        {
        }

        public TextAnalysisRequest(string text = null, List<TextFormatting> formatting = null, bool? heavyGrammar = null,
            List<string> reports = null, StyleEnum? style = null, long? documentType = null, LanguageEnum? language = null,
            List<string> ignores = null)
        {
            Text = text;
            Formatting = formatting;
            HeavyGrammar = heavyGrammar;
            Reports = reports;
            Style = style;
            DocumentType = documentType;
            Language = language;
            Ignores = ignores;
        }

        [DataMember(Name = "text")] public string Text { get; set; }
        [DataMember(Name = "formatting")] public List<TextFormatting> Formatting { get; set; }
        [DataMember(Name = "heavyGrammar")] public bool? HeavyGrammar { get; set; }
        [DataMember(Name = "reports")] public List<string> Reports { get; set; }
        [DataMember(Name = "style")] public StyleEnum? Style { get; set; }
        [DataMember(Name = "documentType")] public long? DocumentType { get; set; }
        [DataMember(Name = "language")] public LanguageEnum? Language { get; set; }
        /// <summary>Words the analysis leaves alone.</summary>
        [DataMember(Name = "ignores")] public List<string> Ignores { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
    }

    [DataContract]
    public class TextFormatting
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum FormattingTypeEnum
        {
            Paragraph = 1, Heading, ListItem, TableCell, Footnote, PageNumber
        }

        [DataMember(Name = "start")] public int? Start { get; set; }
        [DataMember(Name = "end")] public int? End { get; set; }
        [DataMember(Name = "formattingType")] public FormattingTypeEnum? FormattingType { get; set; }
        [DataMember(Name = "listIndex")] public int? ListIndex { get; set; }
        [DataMember(Name = "itemIndex")] public int? ItemIndex { get; set; }
        [DataMember(Name = "headingStyle")] public int? HeadingStyle { get; set; }
        [DataMember(Name = "itemLabel")] public string ItemLabel { get; set; }
        [DataMember(Name = "rowIndex")] public int? RowIndex { get; set; }
        [DataMember(Name = "colIndex")] public int? ColIndex { get; set; }
        [DataMember(Name = "pageNumberEnd")] public int? PageNumberEnd { get; set; }
    }

    [DataContract]
    public class TextAnalysisResponse
    {
        [DataMember(Name = "tags")] public List<ExternalTag> Tags { get; set; }
        [DataMember(Name = "summaries")] public List<ExternalAnalysisSummary> Summaries { get; set; }
        [DataMember(Name = "stats")] public ExternalTextStats Stats { get; set; }
    }

    /// <summary>One issue found in the text; EndPos is the index of its last character.</summary>
    [DataContract]
    public class ExternalTag
    {
        [DataMember(Name = "id")] public string Id { get; set; }
        [DataMember(Name = "startPos")] public int? StartPos { get; set; }
        [DataMember(Name = "endPos")] public int? EndPos { get; set; }
        [DataMember(Name = "report")] public string Report { get; set; }
        [DataMember(Name = "category")] public string Category { get; set; }
        [DataMember(Name = "subcategory")] public string Subcategory { get; set; }
        [DataMember(Name = "hint")] public string Hint { get; set; }
        [DataMember(Name = "suggestions")] public List<string> Suggestions { get; set; }
        [DataMember(Name = "suggestionsDiffs")] public List<List<ExternalTagDiff>> SuggestionsDiffs { get; set; }
        [DataMember(Name = "urls")] public List<string> Urls { get; set; }
        [DataMember(Name = "helpId")] public string HelpId { get; set; }
        [DataMember(Name = "helpArticleId")] public long? HelpArticleId { get; set; }
        [DataMember(Name = "hashId")] public string HashId { get; set; }
        [DataMember(Name = "color")] public int? Color { get; set; }
        [DataMember(Name = "realtimeColor")] public string RealtimeColor { get; set; }
        [DataMember(Name = "realtimeCategory")] public string RealtimeCategory { get; set; }
        [DataMember(Name = "premiumState")] public string PremiumState { get; set; }
        [DataMember(Name = "rephraseModel")] public string RephraseModel { get; set; }
        [DataMember(Name = "rephraseContext")] public string RephraseContext { get; set; }
        [DataMember(Name = "allowsOverlaps")] public bool? AllowsOverlaps { get; set; }
        [DataMember(Name = "invisible")] public bool? Invisible { get; set; }
        [DataMember(Name = "example")] public string Example { get; set; }
    }

    [DataContract]
    public class ExternalTagDiff
    {
        [DataMember(Name = "text")] public string Text { get; set; }
        [DataMember(Name = "operation")] public int? Operation { get; set; }
    }

    [DataContract]
    public class ExternalAnalysisSummary
    {
        [DataMember(Name = "reportName")] public string ReportName { get; set; }
        [DataMember(Name = "reportDisplayName")] public string ReportDisplayName { get; set; }
        [DataMember(Name = "reportDescription")] public string ReportDescription { get; set; }
        [DataMember(Name = "summaryItems")] public List<ExternalAnalysisSummaryItem> SummaryItems { get; set; }
    }

    [DataContract]
    public class ExternalAnalysisSummaryItem
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum IsPositiveEnum
        {
            Positive = 1, Negative, Neutral
        }

        [DataMember(Name = "text")] public string Text { get; set; }
        [DataMember(Name = "categoryName")] public string CategoryName { get; set; }
        [DataMember(Name = "isPositive")] public IsPositiveEnum? IsPositive { get; set; }
        [DataMember(Name = "graph")] public ExternalAnalysisSummaryGraph Graph { get; set; }
        [DataMember(Name = "subItems")] public List<ExternalAnalysisSummarySubItem> SubItems { get; set; }
    }

    [DataContract]
    public class ExternalAnalysisSummaryGraph
    {
        [DataMember(Name = "name")] public string Name { get; set; }
        [DataMember(Name = "items")] public List<ExternalAnalysisSummaryGraphItem> Items { get; set; }
    }

    [DataContract]
    public class ExternalAnalysisSummaryGraphItem
    {
        [DataMember(Name = "id")] public string Id { get; set; }
        [DataMember(Name = "label")] public string Label { get; set; }
        [DataMember(Name = "length")] public double? Length { get; set; }
        [DataMember(Name = "color")] public string Color { get; set; }
        [DataMember(Name = "subCategory")] public string SubCategory { get; set; }
    }

    [DataContract]
    public class ExternalAnalysisSummarySubItem
    {
        [DataMember(Name = "text")] public string Text { get; set; }
        [DataMember(Name = "tagIds")] public List<string> TagIds { get; set; }
        [DataMember(Name = "suggestionCategory")] public string SuggestionCategory { get; set; }
        [DataMember(Name = "subCategory")] public string SubCategory { get; set; }
        [DataMember(Name = "searchTerm")] public string SearchTerm { get; set; }
    }

    [DataContract]
    public class ExternalTextStats
    {
        [DataMember(Name = "forDocument")] public List<ExternalTextStat> ForDocument { get; set; }
        [DataMember(Name = "byParagraph")] public List<List<ExternalTextStat>> ByParagraph { get; set; }
    }

    [DataContract]
    public class ExternalTextStat
    {
        [DataMember(Name = "statTypeString")] public string StatTypeString { get; set; }
        [DataMember(Name = "values")] public List<double?> Values { get; set; }
        [DataMember(Name = "realtimeTagsCategories")] public List<string> RealtimeTagsCategories { get; set; }
    }

    [DataContract]
    public class TextStats
    {
        [DataMember(Name = "forDocument")] public List<TextStat> ForDocument { get; set; }
        [DataMember(Name = "byParagraph")] public List<List<TextStat>> ByParagraph { get; set; }
    }

    [DataContract]
    public class TextStat
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StatTypeEnum
        {
            WordCountTotal = 1, SentenceLengthSummary, SyllableCountTotal, SentenceLength
        }

        [DataMember(Name = "statType")] public StatTypeEnum? StatType { get; set; }
        [DataMember(Name = "textStatName")] public string TextStatName { get; set; }
        [DataMember(Name = "value")] public double? Value { get; set; }
        [DataMember(Name = "values")] public List<double?> Values { get; set; }
    }

    /// <summary>Answer of a polling call: the job id, its state and, once done, its result.</summary>
    [DataContract]
    public class AsyncResponse<T>
    {
        [DataMember(Name = "id")] public string Id { get; set; }
        [DataMember(Name = "status")] public string Status { get; set; }
        [DataMember(Name = "result")] public T Result { get; set; }
        [DataMember(Name = "error")] public string Error { get; set; }
    }

    public class AsyncResponseTextAnalysisResponse : AsyncResponse<TextAnalysisResponse>
    {
    }

    public class AsyncResponseSummaryAnalysisResponse : AsyncResponse<SummaryAnalysisResponse>
    {
    }
}

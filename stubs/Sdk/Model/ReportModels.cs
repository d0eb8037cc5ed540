// Stand-in for the vendor SDK: models of the summary, critique and inspiration reports.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelroRia.SDK.Model
{
    /// <summary>Which paragraphs a report reads.</summary>
    public enum LanguageFilter
    {
        All = 1, CheckOnlyEnglish
    }

    /// <summary>Limits of the summary report: sentence and paragraph lengths in words, then target scores.</summary>
    [DataContract]
    public class AnalysisSettings
    {
        public AnalysisSettings()
        {
        }

        public AnalysisSettings(int? shortSentenceLength, int? longSentenceLength, int? veryLongSentenceLength,
            int? longParagraphLength, int? veryLongParagraphLength, int? minimumRepeatCount,
            double? glueIndexTarget, double? passiveIndexTarget, double? adverbPercentTarget, double? readabilityTarget,
            double? dialogueTarget, double? stickyThreshold, double? averageWordLengthTarget)
        {
            ShortSentenceLength = shortSentenceLength;
            LongSentenceLength = longSentenceLength;
            VeryLongSentenceLength = veryLongSentenceLength;
            LongParagraphLength = longParagraphLength;
            VeryLongParagraphLength = veryLongParagraphLength;
            MinimumRepeatCount = minimumRepeatCount;
            GlueIndexTarget = glueIndexTarget;
            PassiveIndexTarget = passiveIndexTarget;
            AdverbPercentTarget = adverbPercentTarget;
            ReadabilityTarget = readabilityTarget;
            DialogueTarget = dialogueTarget;
            StickyThreshold = stickyThreshold;
            AverageWordLengthTarget = averageWordLengthTarget;
        }

        [DataMember(Name = "shortSentenceLength")] public int? ShortSentenceLength { get; set; }
        [DataMember(Name = "longSentenceLength")] public int? LongSentenceLength { get; set; }
        [DataMember(Name = "veryLongSentenceLength")] public int? VeryLongSentenceLength { get; set; }
        [DataMember(Name = "longParagraphLength")] public int? LongParagraphLength { get; set; }
        [DataMember(Name = "veryLongParagraphLength")] public int? VeryLongParagraphLength { get; set; }
        [DataMember(Name = "minimumRepeatCount")] public int? MinimumRepeatCount { get; set; }
        [DataMember(Name = "glueIndexTarget")] public double? GlueIndexTarget { get; set; }
        [DataMember(Name = "passiveIndexTarget")] public double? PassiveIndexTarget { get; set; }
        [DataMember(Name = "adverbPercentTarget")] public double? AdverbPercentTarget { get; set; }
        [DataMember(Name = "readabilityTarget")] public double? ReadabilityTarget { get; set; }
        [DataMember(Name = "dialogueTarget")] public double? DialogueTarget { get; set; }
        [DataMember(Name = "stickyThreshold")] public double? StickyThreshold { get; set; }
        [DataMember(Name = "averageWordLengthTarget")] public double? AverageWordLengthTarget { get; set; }
    }

    [DataContract]
    public class SummaryAnalysisRequest
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StyleEnum
        {
            General = 1, Academic, Business, Technical, Creative, Casual, Web, ScreenWriting, ShortStories, Default, Standard
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum LanguageEnum
        {
            UNDEFINED = 0, UK = 1, US = 2, en = 3, AUTO = 4, ENGB = 5, ENUK = 6, ENUS = 7
        }

        public SummaryAnalysisRequest()
        {
        }

        public SummaryAnalysisRequest(string text, List<TextFormatting> formatting, List<string> ignores,
            AnalysisSettings settings, bool? includeHtml, bool? includeDocumentWide, bool? includeToc, string correctedText,
            StyleEnum? style, long? documentType, LanguageEnum? language, string reportName)
        {
            Text = text;
            Formatting = formatting;
            Ignores = ignores;
            Settings = settings;
            IncludeHtml = includeHtml;
            IncludeDocumentWide = includeDocumentWide;
            IncludeToc = includeToc;
            CorrectedText = correctedText;
            Style = style;
            DocumentType = documentType;
            Language = language;
            ReportName = reportName;
        }

        /// <summary>Style and language come as the add-in's own enums and are cast by number.</summary>
        public SummaryAnalysisRequest(string text, List<TextFormatting> formatting, AnalysisSettings settings,
            bool? includeHtml, bool? includeDocumentWide, bool? includeToc, string correctedText, List<string> ignores,
            Enum style, long? documentType, Enum language)
            : this(text, formatting, ignores, settings, includeHtml, includeDocumentWide, includeToc, correctedText,
                EnumCast.To<StyleEnum>(style), documentType, EnumCast.To<LanguageEnum>(language), null)
        {
        }

        [DataMember(Name = "text")] public string Text { get; set; }
        [DataMember(Name = "formatting")] public List<TextFormatting> Formatting { get; set; }
        [DataMember(Name = "ignores")] public List<string> Ignores { get; set; }
        [DataMember(Name = "settings")] public AnalysisSettings Settings { get; set; }
        [DataMember(Name = "includeHtml")] public bool? IncludeHtml { get; set; }
        [DataMember(Name = "includeDocumentWide")] public bool? IncludeDocumentWide { get; set; }
        [DataMember(Name = "includeToc")] public bool? IncludeToc { get; set; }
        [DataMember(Name = "correctedText")] public string CorrectedText { get; set; }
        [DataMember(Name = "style")] public StyleEnum? Style { get; set; }
        [DataMember(Name = "documentType")] public long? DocumentType { get; set; }
        [DataMember(Name = "language")] public LanguageEnum? Language { get; set; }
        [DataMember(Name = "reportName")] public string ReportName { get; set; }
    }

    [DataContract]
    public class SummaryAnalysisResponse
    {
        /// <summary>The report as HTML.</summary>
        [DataMember(Name = "text")] public string Text { get; set; }
        [DataMember(Name = "toc")] public string TOC { get; set; }
    }

    [DataContract]
    public class CritiqueAnalysisRequest
    {
        public CritiqueAnalysisRequest()
        {
        }

        public CritiqueAnalysisRequest(string text, bool? includeToc = null, Enum style = null, long? doctype = null, Enum language = null)
        {
            Text = text;
            IncludeToc = includeToc;
            Style = EnumCast.To<SummaryAnalysisRequest.StyleEnum>(style);
            DocumentType = doctype;
            Language = EnumCast.To<SummaryAnalysisRequest.LanguageEnum>(language);
        }

        [DataMember(Name = "text")] public string Text { get; set; }
        [DataMember(Name = "includeToc")] public bool? IncludeToc { get; set; }
        [DataMember(Name = "style")] public SummaryAnalysisRequest.StyleEnum? Style { get; set; }
        [DataMember(Name = "documentType")] public long? DocumentType { get; set; }
        [DataMember(Name = "language")] public SummaryAnalysisRequest.LanguageEnum? Language { get; set; }
    }

    [DataContract]
    public class CritiqueAnalysisResponse
    {
        [DataMember(Name = "html")] public string Html { get; set; }
        [DataMember(Name = "toc")] public string TOC { get; set; }
    }

    [DataContract]
    public class InspirationAnalysisRequest
    {
        public InspirationAnalysisRequest()
        {
        }

        public InspirationAnalysisRequest(string text, string mode, bool? includeToc = null, Enum style = null, long? doctype = null, Enum language = null)
        {
            Text = text;
            Mode = mode;
            IncludeToc = includeToc;
            Style = EnumCast.To<SummaryAnalysisRequest.StyleEnum>(style);
            DocumentType = doctype;
            Language = EnumCast.To<SummaryAnalysisRequest.LanguageEnum>(language);
        }

        [DataMember(Name = "text")] public string Text { get; set; }
        [DataMember(Name = "mode")] public string Mode { get; set; }
        [DataMember(Name = "includeToc")] public bool? IncludeToc { get; set; }
        [DataMember(Name = "style")] public SummaryAnalysisRequest.StyleEnum? Style { get; set; }
        [DataMember(Name = "documentType")] public long? DocumentType { get; set; }
        [DataMember(Name = "language")] public SummaryAnalysisRequest.LanguageEnum? Language { get; set; }
    }

    [DataContract]
    public class InspirationAnalysisResponse
    {
        [DataMember(Name = "html")] public string Html { get; set; }
        [DataMember(Name = "toc")] public string TOC { get; set; }
    }

    internal static class EnumCast
    {
        public static T? To<T>(Enum value) where T : struct, Enum =>
            value == null ? (T?)null : (T)Enum.ToObject(typeof(T), Convert.ToInt32(value));
    }
}

// Stand-in for the vendor SDK: usage, feedback, metrics and in-app message event models. The
// product fields take the caller's own product enum (sent by name), since that enum lives above
// this library.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelroRia.SDK.Model
{
    public class UserFeedbackModel
    {
        public string Sentence { get; set; }
        public string HelpId { get; set; }
        public int? Start { get; set; }
        public int? End { get; set; }
        public string Suggestions { get; set; }
        public string Comments { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public Enum Product { get; set; }
        public string ProductVersion { get; set; }
        public string Report { get; set; }
    }

    public class EditActionRequest
    {
        // Same members in the same order as the add-in's action type, action source and product
        // enums, which are cast to these.
        public enum ActionTypeEnum { Learn, Accept, Replace, RephraseShow, RephraseAccept }

        public enum ActionSourceEnum { ErrorList, CardStats, Inline, MicrosoftOffice, RephraseTool, Click }

        public enum ProductEnum { Word, WordFree, WordPlugin, Outlook, OutlookPlugin, GoogleDocsAddon }

        public EditActionRequest(ActionTypeEnum? actionType = default, string category = default, string highlightedText = default,
            string suggestedText = default, string helpId = default, string report = default, ProductEnum? product = default,
            bool? replaceAll = default, ActionSourceEnum? actionSource = default, int? documentId = default,
            long? documentTypeId = default, int? suggestionIndex = default)
        {
            ActionType = actionType;
            Category = category;
            HighlightedText = highlightedText;
            SuggestedText = suggestedText;
            HelpId = helpId;
            Report = report;
            Product = product;
            ReplaceAll = replaceAll;
            ActionSource = actionSource;
            DocumentId = documentId;
            DocumentTypeId = documentTypeId;
            SuggestionIndex = suggestionIndex;
        }

        public ActionTypeEnum? ActionType { get; set; }
        public string Category { get; set; }
        public string HighlightedText { get; set; }
        public string SuggestedText { get; set; }
        public string HelpId { get; set; }
        public string Report { get; set; }
        public ProductEnum? Product { get; set; }
        public bool? ReplaceAll { get; set; }
        public ActionSourceEnum? ActionSource { get; set; }
        public int? DocumentId { get; set; }
        public long? DocumentTypeId { get; set; }
        public int? SuggestionIndex { get; set; }
        public bool? AlsoMoveNext { get; set; }
    }

    public class AppEditActionApiModel
    {
        public enum ActionTypeEnum { StartSession }

        public AppEditActionApiModel(Enum product = default, ActionTypeEnum? actionType = default)
        {
            Product = product;
            ActionType = actionType;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public Enum Product { get; set; }
        public ActionTypeEnum? ActionType { get; set; }
    }

    public class DailyMetricRequest
    {
        public enum MetricTypeEnum { App }

        [JsonConverter(typeof(StringEnumConverter))]
        public Enum Product { get; set; }
        public MetricTypeEnum? MetricType { get; set; }
        public string ProductVersion { get; set; }
        public string Data { get; set; }
    }

    public class InAppMessageActionRequest
    {
        public InAppMessageActionRequest(string messageId = default, string url = default)
        {
            MessageId = messageId;
            Url = url;
        }

        public string MessageId { get; set; }
        public string Url { get; set; }
    }
}

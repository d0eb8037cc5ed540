// Stand-in for the vendor SDK: models of the rephrase call.
using System;

namespace TelroRia.SDK.Model
{
    public class RephraseRequest
    {
        public RephraseRequest(string text = default, string model = default, int? suggestionCount = default,
            string documentId = default, string language = default, string context = default)
        {
            Text = text;
            Model = model;
            SuggestionCount = suggestionCount;
            DocumentId = documentId;
            Language = language;
            Context = context;
        }

        public string Text { get; set; }
        public string Model { get; set; }
        public int? SuggestionCount { get; set; }
        public string DocumentId { get; set; }
        public string Language { get; set; }
        public string Context { get; set; }
    }

    public class RephraseResponse
    {
        public int? ResponseCode { get; set; }
        public string Error { get; set; }
        public ExternalTag Tag { get; set; }
        public int? RemainingCredits { get; set; }
        public int? CreditsUsedToday { get; set; }
    }

    public class NotifyEventArgs : EventArgs
    {
    }
}

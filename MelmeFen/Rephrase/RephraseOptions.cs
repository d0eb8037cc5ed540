using MelmeFen.ViewModels.Tags;

namespace MelmeFen.Rephrase
{
    /// <summary>
    /// A plain rephrase of one sentence of the selection, or of a tag's text.
    /// </summary>
    public class RephraseOptions : RephraseOptionsBase
    {
        public string Model { get; set; }

        public string Context { get; set; }

        public int? SentenceCount { get; set; }

        public int? CurrentSentenceIndex { get; set; }

        public DocTagViewModel InitiatingTag { get; set; }
    }
}

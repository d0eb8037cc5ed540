namespace BrideDor.Models
{
    /// <summary>
    /// A tag is a block at the start and end of which an addon should apply
    /// some seecial formatting. Different add-ons implement this tagging in different
    /// ways, so here I try to standardise it so that all add-ons work in the same
    /// way.
    /// </summary>
        public class Tag
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string Hint { get; set; }
        public string Suggestions { get; set; }
        public string Style { get; set; }

        public string[] Links { get; set; }

        public bool IsSubTag { get; set; }

        public string Category { get; set; }

        public string Report { get; set; }

        public string CategoryDisplayName { get; set; }
    }
}

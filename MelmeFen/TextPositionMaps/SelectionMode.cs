namespace MelmeFen.TextPositionMaps
{
    /// <summary>
    /// What part of a document is analysed.
    /// </summary>
    public enum SelectionMode
    {
        /// <summary>The text the user selected.</summary>
        Selection,

        /// <summary>The whole main text of the document (its body text).</summary>
        WholeDoc,

        BodyText = WholeDoc,

        ParseAll = WholeDoc
    }
}

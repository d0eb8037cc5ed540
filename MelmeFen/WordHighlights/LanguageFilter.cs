namespace MelmeFen.WordHighlights
{
    public enum LanguageFilter
    {
        None,

        /// <summary>Only text in English is analysed.</summary>
        CheckOnlyEnglish
    }
}

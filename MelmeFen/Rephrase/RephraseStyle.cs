namespace MelmeFen.Rephrase
{
    /// <summary>
    /// Rephrase modes; the lower-cased name is the model the rephrase API is asked for.
    /// </summary>
    public enum RephraseStyle
    {
        Standard,
        Fluency,
        Formal,
        Informal,
        Sensory,
        Shorten,
        Expand
    }
}

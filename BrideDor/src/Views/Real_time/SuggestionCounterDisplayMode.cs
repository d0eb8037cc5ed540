namespace BrideDor.Views.Real_time
{
    /// <summary>Whether the suggestion counter shows its count or the capped "99+" form.</summary>
    public enum SuggestionCounterDisplayMode
    {
        Normal,
        Max
    }
}

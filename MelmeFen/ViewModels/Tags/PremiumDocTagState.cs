namespace MelmeFen.ViewModels.Tags
{
    /// <summary>
    /// Whether a tag's suggestion needs a premium plan: none, shown to premium users, or locked.
    /// </summary>
    public enum PremiumDocTagState
    {
        None,
        Premium,
        Locked
    }
}

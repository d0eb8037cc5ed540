namespace MelmeFen.Realtime
{
    /// <summary>
    /// The kind of check whose tags are cached for a paragraph.
    /// </summary>
    public enum TagType
    {
        Light,
        Heavy
    }
}

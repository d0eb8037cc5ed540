namespace MelmeFen.Realtime.ApiClasses
{
    /// <summary>
    /// Numeric values are those of the API's writing style (and of the shared writing-style setting cast to it).
    /// </summary>
    public enum ApiStyleEnum
    {
        Academic = 2
    }
}

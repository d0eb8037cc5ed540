namespace MelmeFen.Realtime.ApiClasses
{
    /// <summary>
    /// Numeric values are those of the API's edit action type.
    /// </summary>
    public enum ApiActionTypeEnum
    {
        Learn = 0,
        Accept = 1,
        Replace = 2,
        RephraseShow = 3,
        RephraseAccept = 4
    }
}

namespace MelmeFen.Realtime.ApiClasses
{
    /// <summary>
    /// Where a user action came from. Numeric values are those of the API's action source.
    /// </summary>
    public enum ApiActionSourceEnum
    {
        ErrorList = 0,
        CardStats = 1,
        Inline = 2,
        MicrosoftOffice = 3,
        RephraseTool = 4,
        Click = 5
    }
}

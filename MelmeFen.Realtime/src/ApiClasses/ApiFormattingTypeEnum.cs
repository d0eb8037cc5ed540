namespace MelmeFen.Realtime.ApiClasses
{
    /// <summary>
    /// Numeric values are those of the API's formatting type.
    /// </summary>
    public enum ApiFormattingTypeEnum
    {
        Paragraph = 1,
        Heading = 2,
        ListItem = 3,
        TableCell = 4,
        Footnote = 5,
        PageNumber = 6
    }
}

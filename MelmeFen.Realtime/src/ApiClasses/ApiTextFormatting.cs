namespace MelmeFen.Realtime.ApiClasses
{
    /// <summary>
    /// A formatting run of a paragraph sent with it for checking; mirrors the API's text formatting.
    /// </summary>
    public class ApiTextFormatting
    {
        public int Start { get; set; }

        public int End { get; set; }

        public ApiFormattingTypeEnum FormattingType { get; set; }

        public int? ListIndex { get; set; }

        public int? ItemIndex { get; set; }

        public int? HeadingStyle { get; set; }

        public string ItemLabel { get; set; }

        public int? RowIndex { get; set; }

        public int? ColIndex { get; set; }

        public int? PageNumberEnd { get; set; }
    }
}

// Stand-in for the vendor SDK: models of the word-cloud call.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelroRia.SDK.Model
{
    [DataContract]
    public class WordCloudRequest
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum OrientationEnum
        {
            Horizontal = 1, Vertical, Mixed, AlmostHorizontal, AlmostVertical, Dynamic
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum CaseMethodEnum
        {
            LowerCase = 1, UpperCase, CaseSensitive, Lemmatize
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum StyleEnum
        {
            Ribbon = 1, RibbonAlt, Cutout, Mask, Pillow, SheetOfPaper, Squircle, Star
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum LanguageEnum
        {
            AUTO = 1, ENGB, ENUK, ENUS, BestFit, Uk, Us, EN, DE, ES, FR
        }

        public WordCloudRequest()
        {
        }

        public WordCloudRequest(string text, OrientationEnum? orientation, CaseMethodEnum? caseMethod, string paletteName,
            int? maximumWordCount, bool? removeCommonWords, string fontName, int? width, int? height, bool? onlySentimentWords,
            StyleEnum? style, string maskName, LanguageEnum? language, string backgroundColor)
        {
            Text = text;
            Orientation = orientation;
            CaseMethod = caseMethod;
            PaletteName = paletteName;
            MaximumWordCount = maximumWordCount;
            RemoveCommonWords = removeCommonWords;
            FontName = fontName;
            Width = width;
            Height = height;
            OnlySentimentWords = onlySentimentWords;
            Style = style;
            MaskName = maskName;
            Language = language;
            BackgroundColor = backgroundColor;
        }

        [DataMember(Name = "text")] public string Text { get; set; }
        [DataMember(Name = "orientation")] public OrientationEnum? Orientation { get; set; }
        [DataMember(Name = "caseMethod")] public CaseMethodEnum? CaseMethod { get; set; }
        [DataMember(Name = "paletteName")] public string PaletteName { get; set; }
        [DataMember(Name = "maximumWordCount")] public int? MaximumWordCount { get; set; }
        [DataMember(Name = "removeCommonWords")] public bool? RemoveCommonWords { get; set; }
        [DataMember(Name = "fontName")] public string FontName { get; set; }
        [DataMember(Name = "width")] public int? Width { get; set; }
        [DataMember(Name = "height")] public int? Height { get; set; }
        [DataMember(Name = "onlySentimentWords")] public bool? OnlySentimentWords { get; set; }
        [DataMember(Name = "style")] public StyleEnum? Style { get; set; }
        [DataMember(Name = "maskName")] public string MaskName { get; set; }
        [DataMember(Name = "language")] public LanguageEnum? Language { get; set; }
        [DataMember(Name = "backgroundColor")] public string BackgroundColor { get; set; }
    }

    [DataContract]
    public class WordCloudResponse
    {
        /// <summary>Address of the image, relative to the website address.</summary>
        [DataMember(Name = "url")] public string Url { get; set; }
    }

    [DataContract]
    public class AsyncResponseWordCloudResponse
    {
        [DataMember(Name = "result")] public WordCloudResponse Result { get; set; }
    }
}

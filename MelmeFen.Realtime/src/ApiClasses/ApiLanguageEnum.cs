namespace MelmeFen.Realtime.ApiClasses
{
    /// <summary>
    /// Numeric values are those of the API's analysis language.
    /// </summary>
    public enum ApiLanguageEnum
    {
        eLangUndefined = 0,
        eLangEnUk = 1,
        eLangEnUs = 2,
        En = 3
    }
}

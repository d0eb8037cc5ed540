using System.Globalization;

namespace PRITENOUtils.SDK
{
    public static class SdkUtils
    {
        /// <summary>An API colour code ("#RRGGBB" or "RRGGBB") as 0xRRGGBB; 0 when it is missing or malformed.</summary>
        public static int ParseColorCode(string colorCode)
        {
            var hex = (colorCode ?? "").Trim().TrimStart('#');
            return hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb) ? rgb : 0;
        }
    }
}

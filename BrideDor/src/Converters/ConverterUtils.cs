/*
 * Coerces any object to a bool for the converters.
 */
namespace BrideDor.Converters
{
    internal static class ConverterUtils
    {
        /// <summary>
        /// Returns bool
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ConvertToBoolean(object value)
        {
            if (value is bool)
                return (bool)value;

            if (value == null)
                return false;
                
            // Other values are parsed from their text, ignoring case; text that does not parse,
            // e.g. "yes" or 1, gives false.
            bool.TryParse(value.ToString(), out var result);

            return result;
        }
    }
}

/*
 * Turns a number into a grid row or column size, with the binding parameter naming the unit;
 * converting back passes the value through unchanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BrideDor.Converters
{
    public class DoubleToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not doubles, including null and boxed ints, become 0.
            var num = value as double? ?? 0;

            GridLength result;
            // The parameter's text is matched in lower case: "Pixel" or "double" gives pixels, and
            // "star", an unknown word or no parameter gives star sizing; e.g. 2 with no parameter
            // becomes 2*.
            if (new string[] { "double", "pixel", "pixels" }.Contains((parameter ?? "").ToString().ToLower()))
            {
                result = new GridLength(num, GridUnitType.Pixel);
            }
            else if (new string[] { "star" }.Contains((parameter ?? "").ToString().ToLower()))
            {
                result = new GridLength(num, GridUnitType.Star);
            }
            else if (new string[] { "auto" }.Contains((parameter ?? "").ToString().ToLower()))
            {
                result = new GridLength(num, GridUnitType.Auto);
            }
            else
            {
                result = new GridLength(num, GridUnitType.Star);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}

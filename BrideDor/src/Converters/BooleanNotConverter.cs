/*
 * Inverts a bool in both binding directions; null or any non-bool value is read as false, so it
 * converts to true. A shared instance avoids creating one per use.
 */
using System;
using System.Windows.Data;

namespace BrideDor.Converters
{
    /// <summary>
    /// Negates a boolean value.
    /// </summary>
    public class BooleanNotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(value as bool? ?? false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(value as bool? ?? false);
        }

        public static BooleanNotConverter Instance { get; } = new BooleanNotConverter();
    }
}

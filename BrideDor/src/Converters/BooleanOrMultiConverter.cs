/*
 * Combines several bound values with a logical OR for a WPF multi-binding, through one shared
 * instance; only one-way use works, since converting back throws.
 */
using System;
using System.Windows.Data;

namespace BrideDor.Converters
{
    public class BooleanOrMultiConverter : IMultiValueConverter
    {
        public static BooleanOrMultiConverter Instance { get; } = new BooleanOrMultiConverter();

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = false;

            if (values == null || values.Length == 0)
                return result;

            result = false;
            foreach (var value in values)
            {
                // Anything that is not a bool, null included, counts as false; e.g. {null, "x",
                // true} gives true, while {false, 1} gives false.
                result = result || (value as bool? ?? false);
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Combines several bound values into one bool that is true only when every value is a boxed true;
 * a null or empty array gives false, and any null or non-bool entry, such as an unset binding
 * value, counts as false.
 */
using System;
using System.Windows.Data;

namespace BrideDor.Converters
{
    public class BooleanAndMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = false;
            if((values?.Length ?? 0) == 0)
            {
                return result;
            }

            result = true;
            foreach (var value in values)
            {
                result = result && (value as bool? ?? false);
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported, so this converter is only usable for one-way
            // bindings.
            throw new NotImplementedException();
        }

        public static BooleanAndMultiConverter Instance { get; } = new BooleanAndMultiConverter();

    }
}

using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BrideDor.Converters {
    /// <summary>
    /// Convert an integer RGB color value to a brush.
    /// </summary>
    public class IntToSolidColorBrushConverter : IValueConverter {

        /// <summary>
        /// Takes an integer RGB color value and converts to brush used in XAML.
        /// </summary>
        /// <param name="value">integer color value (ex 0x000000)</param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture"></param>
        /// <returns>solid color brush</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var intValue = (value as int?) ?? 0;
            var r = (byte)((intValue >> 16) & 0xFF);
            var g = (byte)((intValue >> 8) & 0xFF);
            var b = (byte)((intValue) & 0xFF);
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }

        /// <summary>
        /// Converts a brush to an integer RGB color value.
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            byte r = 0;
            byte g = 0;
            byte b = 0;
            var brush = value as SolidColorBrush;
            if (brush != null) {
                r = brush.Color.R;
                g = brush.Color.G;
                b = brush.Color.B;
            }
            return (r <<16 | g << 8 | b);
        }
    }
}

/*
 * Turns a bool into a solid brush in one of two colours, which are dependency properties so they
 * can be set or bound in XAML on the converter itself; a non-bool value gives null, and converting
 * back gives null every time.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BrideDor.Converters
{
    public class BooleanToColorConverter : DependencyObject, IValueConverter
    {
        public Color TrueColor
        {
            get { return (Color)GetValue(TrueColorProperty); }
            set { SetValue(TrueColorProperty, value); }
        }

        public Color FalseColor
        {
            get { return (Color)GetValue(FalseColorProperty); }
            set { SetValue(FalseColorProperty, value); }
        }

        public static readonly DependencyProperty TrueColorProperty =
            DependencyProperty.Register("TrueColor", typeof(Color), typeof(BooleanToColorConverter));

        public static readonly DependencyProperty FalseColorProperty =
            DependencyProperty.Register("FalseColor", typeof(Color), typeof(BooleanToColorConverter));

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                // A new brush is built on each call, so a colour changed later affects only the
                // conversions made after it.
                return new SolidColorBrush((bool)value ? TrueColor : FalseColor);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Maps a mouse-over flag to a button background brush, lighter when true and darker when false.
 * The value must be a bool, because null or any other type makes the unboxing cast throw.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BrideDor.Views.Dialogs.SettingsControl
{
    internal class SubscriptionNameButtonBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isMouseOver = (bool)value;
            if (isMouseOver)
            {
                return new SolidColorBrush(Color.FromRgb(102, 182, 182));
            }

            return new SolidColorBrush(Color.FromRgb(48, 155, 155));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Maps a bool to strikethrough decorations or to none, with two shared instances: one plain and
 * one inverted.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BrideDor.Converters
{
    [ValueConversion(typeof(bool), typeof(TextDecorations))]
    public class BooleanToStrikethroughConverter : IValueConverter
    {
        private readonly bool _flipped;

        public BooleanToStrikethroughConverter(bool flipped = false)
        {
            _flipped = flipped;
        }


        public static BooleanToStrikethroughConverter Instance { get; } = new BooleanToStrikethroughConverter(false);

        public static BooleanToStrikethroughConverter InstanceFlipped { get; } = new BooleanToStrikethroughConverter(true);


        public object Convert(object value, Type targetType, object para, System.Globalization.CultureInfo culture)
        {
            // The value is compared with the flip flag, so unflipped true strikes through and
            // flipped false does; a null or non-bool value throws on the cast.
            var resul = (bool)value != _flipped ? TextDecorations.Strikethrough : null;

            return resul;
        }

        public object ConvertBack(object value, Type targetType, object para, System.Globalization.CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}

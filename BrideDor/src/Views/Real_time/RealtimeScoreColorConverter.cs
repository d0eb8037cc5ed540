/*
 * Maps an integer score to a brush from the application resources. A subclass supplies four
 * resource keys, one each for empty, success, warning and error, and the base class picks among
 * them by fixed score bands. The foreground and background subclasses each expose a shared static
 * Instance for bindings. Both subclasses map the empty case to their success key, so a missing or
 * zero score is coloured the same as a high one.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BrideDor.Views.Real_time
{
    public abstract class RealtimeScoreToColorConverter : IValueConverter
    {
        protected abstract object EmptyResourceKey { get; }
        protected abstract object SuccessResourceKey { get; }
        protected abstract object WarningResourceKey { get; }
        protected abstract object ErrorResourceKey { get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-integer values, and scores of zero or below, fall through to the empty key.
            object key = EmptyResourceKey;
            // Bands: 80 and up is success, 60 to 79 is warning, and 1 to 59 is error. For example,
            // 75 gives warning, 59 gives error and 0 gives empty.
            if (value is int score)
            {
                if (score >= 80)
                {
                    key = SuccessResourceKey;
                }
                else if (score >= 60)
                {
                    key = WarningResourceKey;
                }
                else if (score > 0)
                {
                    key = ErrorResourceKey;
                }
            }

            // FindResource throws if the key is not defined in the application resources, so every
            // key a subclass returns must exist there.
            return Application.Current.FindResource(key);
        }

        /// <summary>
        /// Score colours are one-way, so converting back yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        
        
    }

    public class RealtimeScoreForegroundConverter : RealtimeScoreToColorConverter
    {
        protected override object EmptyResourceKey => SuccessResourceKey; // Default to success
        protected override object SuccessResourceKey => "foreground-success-strong";
        protected override object WarningResourceKey => "foreground-warning-strong";
        protected override object ErrorResourceKey => "foreground-danger-strong";

        public static RealtimeScoreForegroundConverter Instance { get; } = new RealtimeScoreForegroundConverter();
    }

    public class RealtimeScoreBackgroundConverter : RealtimeScoreToColorConverter
    {
        protected override object EmptyResourceKey => SuccessResourceKey; // Default to success
        protected override object SuccessResourceKey => "background-fill-success";
        protected override object WarningResourceKey => "background-fill-warning";
        protected override object ErrorResourceKey => "background-fill-danger";

        public static RealtimeScoreBackgroundConverter Instance { get; } = new RealtimeScoreBackgroundConverter();
    }
}

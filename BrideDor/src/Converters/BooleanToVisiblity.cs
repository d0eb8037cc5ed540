using System;
using System.Windows;
using System.Windows.Data;

namespace BrideDor.Converters {

    /// <summary>
    /// Convert a boolean to visibility; false becomes one of 2 types of visibility (collapsed, hidden).
    /// </summary>
    public class BooleanToVisiblity : IValueConverter {
        public static BooleanToVisiblity Instance = new BooleanToVisiblity();

        /// <summary>
        /// Whether to return false as collapsed or hidden visibility.
        /// </summary>
        /// <returns>True = collapsed false = hidden. True by default.</returns>
        public bool IsCollapsedVisibility { get; set; }

        /// <summary>
        /// False is returned as collapsed by default.
        /// </summary>
        public BooleanToVisiblity() {
            IsCollapsedVisibility = true;
        }

        /// <summary>
        /// Convert a boolean to visibility.
        /// </summary>
        /// <param name="value">value to convert. Must be a boolean</param>
        /// <param name="targetType">the type of the binding target property</param>
        /// <param name="parameter">pass in true to invert the conversion</param>
        /// <param name="culture"></param>
        /// <returns>if value is a boolean, return visibility if true</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value == null) {
                return Visibility.Collapsed;
            }
            var boolValue = false;
            bool.TryParse((value ?? "").ToString(), out boolValue);
            bool reverse;
            if (bool.TryParse((parameter ?? "").ToString(), out reverse)) {
                boolValue ^= reverse;
            } 
            if (boolValue) {
                return Visibility.Visible;
            }
            if (IsCollapsedVisibility) {
                return Visibility.Collapsed;
            }
            return Visibility.Hidden;
        }
        /// <summary>
        /// Convert visibility to a boolean. If visibility is visible, it will return true. 
        /// If hidden or collapsed, it is false.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="targetType">Type from Binding.</param>
        /// <param name="parameter">Pass true to invert the conversion.</param>
        /// <param name="culture">Ignored.</param>
        /// <returns>Boolean representation.</returns>
        public object ConvertBack(object value, Type targetType, 
            object parameter, System.Globalization.CultureInfo culture) {
            var visibility = (Visibility) value;
            if (visibility == Visibility.Hidden) {
                visibility = Visibility.Collapsed;
            }

            var reverse = false;
            if (bool.TryParse((parameter ?? "").ToString(), out reverse)) {
                if (reverse) {
                    visibility = visibility == Visibility.Collapsed
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
            }
            return visibility == Visibility.Visible;
        }
    }
}

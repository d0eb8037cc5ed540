using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace BrideDor.Converters
{
    /// <summary>
    /// This converter allows to specify which objects to return for true and false values
    /// Based on https://stackoverflow.com/questions/1039555/wpf-boolean-to-frameworkelement-converter
    /// </summary>
    /// <typeparam name="T">Type of the values returned for true and false</typeparam>
    public class BooleanConverter<T> : IValueConverter
    {
        //<summary>
        //Constructor.
        //</summary>
        //<param name="trueValue">Return value when the value is true</param>
        //<param name="falseValue">Return value when the value is false</param>
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        //<summary>
        //Value returned when the source value is true
        //</summary>
        public T True { get; set; }

        //<summary>
        //Value returned when the source value is false
        //</summary>
        public T False { get; set; }


        //<summary>
        //    Convert a boolean value to T
        //</summary>
        //<param name="value">Boolean value to convert</param>
        //<param name="targetType">Type required to convert to but the function always returns Type T</param>
        //<param name="parameter">An additional parameter for the converter but not used</param>
        //<param name="culture">The culture of the conversion</param>
        //<returns>Returns either the True or False value (type T) specified in the constructor</returns>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? True : False;
        }

        //<summary>
        //    Convert a T value back to a boolean.
        //</summary>
        //<param name="value">Value to convert back</param>
        //<param name="targetType">Not used</param>
        //<param name="parameter">Not used</param>
        //<param name="culture">Not used</param>
        //<returns>True when the value equals the True value, otherwise false</returns>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T t && EqualityComparer<T>.Default.Equals(t, True);
        }
    }
}

/*
 * Returns a star-sized GridLength for a grid column: the largest Value among the slot view models
 * in the second binding value, minus the number in the first binding value. With fewer than two
 * values, the width is zero stars.
 */
using BrideDor.ViewModels.Sidebar;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BrideDor.ViewModels.Sidebar
{
    public class SidebarItemGraphSlotColumnWidthMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || 2 > values.Length)
            {
                return new GridLength(0, GridUnitType.Star);
            }

            double columnZero = (values[0] as double?) ?? 0;

            // A null collection, a collection of another type, or an empty collection all give a
            // maximum of 0. For example, slot values 3, 7 and 5 with a first value of 4 give 7 − 4
            // = 3 stars.
            double columnMax = (values[1] as IEnumerable<SidebarItemGraphSlotViewModel>)
                ?.Select(x => x.Value)
                .DefaultIfEmpty(0)
                .Max() ?? 0;
            double columnOne = columnMax - columnZero;

            return new GridLength(columnOne, GridUnitType.Star);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

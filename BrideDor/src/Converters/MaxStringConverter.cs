/*
 * Picks the longest label from a collection of sidebar graph slot items; any other input gives an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using BrideDor.ViewModels.Sidebar;

namespace BrideDor.Converters
{
    public class MaxStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is not IEnumerable<SidebarItemGraphSlotViewModel> slots)
            {
                return "";
            }

            // Null items and null labels count as length 0, the stable sort keeps the earlier item
            // on ties, and an empty collection gives "".
            return slots.OrderByDescending(x => x?.Label?.Length ?? 0).Select(x => x.Label).FirstOrDefault() ?? "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

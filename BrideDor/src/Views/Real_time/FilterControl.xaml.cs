/*
 * Builds the issue-count label from three bound values: a filtered flag, the filtered count and
 * the total count.
 */
using System;
using System.Windows.Data;

namespace BrideDor.Views.Real_time {
	public class FilterTextConverter : IMultiValueConverter {
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// All three values must be present with the right types, in the order bool, int, int;
			// otherwise the label is empty. Unfiltered (false, 3, 10) gives "10", and filtered
			// (true, 3, 10) gives "3/10".
			if (values.Length == 3) {
				object value = values[0];
				if(value is bool) {
					bool isFiltered = (bool)value;

					value = values[1];

					if (value is int) {
						int filteredCount = (int)value;

						value = values[2];

						if (value is int) {
							int totalCount = (int)value;

							if (!isFiltered) {
								return totalCount.ToString();
							}
							return String.Format("{0}/{1}", filteredCount, totalCount);
						}
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// The label is display-only, so it cannot be converted back into values.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Interaction logic for FilterControl.xaml
	/// </summary>
	public partial class RealtimeFilterControl {
		public RealtimeFilterControl() {
			InitializeComponent();
		}
	}

}

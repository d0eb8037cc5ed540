/*
 * Returns the product name and short name from AppStrings, choosing the _GalteTra variants
 * whenever AppSettings.Instance.IsGalteTra is true at the moment of reading.
 */
using PRITENOUtils.Settings;

namespace BrideDor.Resources
{
    public static class AppStringsHelper
    {
        public static string ProductName => 
			AppSettings.Instance.IsGalteTra ? AppStrings.ProductName_GalteTra : AppStrings.ProductName;

        public static string ProductNameShort => 
			AppSettings.Instance.IsGalteTra ? AppStrings.ProductNameShort_GalteTra : AppStrings.ProductNameShort;
    }
}

/*
 * A resource dictionary that loads a separate theme file only when IsGalteTra is set, and
 * otherwise stays empty.
 */
using System;
using System.Windows;
using PRITENOUtils.Settings;

namespace BrideDor.Resources
{
	public class BrandResources : ResourceDictionary
	{
		public BrandResources()
		{
			if (AppSettings.Instance.IsGalteTra)
			{
				Source = new Uri(
					"/BrideDor;component/themes/us-army.xaml",
					UriKind.Relative);
			}
		}
	}
}

/*
 * Settings page that can close itself: Close shuts the hosting window only when the page is that
 * window's direct content, and otherwise does nothing.
 */
using System.Windows.Controls;

namespace BrideDor.Views.Dialogs.SettingsControl
{
	/// <summary>
	/// Interaction logic for SettingsPage.xaml.
	/// </summary>
	public partial class SettingsPage : UserControl, ICloseable
	{
		public SettingsPage()
		{
			InitializeComponent();
		}

		#region ICloseable Members

		public void Close()
		{
			var parent = this.Parent as System.Windows.Window;
			parent?.Close();
		}

		#endregion ICloseable Members
	}
}

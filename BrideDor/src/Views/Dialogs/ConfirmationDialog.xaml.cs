/*
 * Confirmation dialog built on ContentDialog that clears ContentTemplate whenever non-null,
 * non-string content arrives, so a template left over from earlier content is not applied to new
 * rich content.
 */
using System.Windows;
using BrideDor.Views.Controls;

namespace BrideDor.Views.Dialogs
{
	/// <summary>
	/// Interaction logic for the ConfirmationDialog.xaml
	/// </summary>
	public partial class ConfirmationDialog : ContentDialog
	{
		/// <summary>
		/// Initializes a new instance of <see cref="ConfirmationDialog"/>.
		/// </summary>
		public ConfirmationDialog()
		{
			this.InitializeComponent();
		}

		#region OnContentChanged

		/// <summary>
		/// The reset runs after the base handler. Null and string content keep whatever template is
		/// currently set.
		/// </summary>
		protected override void OnContentChanged( object oldContent, object newContent )
		{
			base.OnContentChanged( oldContent, newContent );

			// make sure that the `ContentTemplate` gets reset if the content is changing
			// from a "rich/complex" content to a simple string content.
			if ( newContent != null && !( newContent is string ) )
			{
				// if the old content was a string, the `ContentTemplate` won't be set.
				// so, we can express the non-string content with the `Content` property.
				this.ContentTemplate = null;
			}
		}
		#endregion
	}
}

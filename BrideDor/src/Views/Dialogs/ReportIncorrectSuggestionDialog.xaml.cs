/*
 * Dialog for reporting a wrong suggestion. The constructor checks the tag, points the privacy and
 * terms links at public site pages, enters the normal visual state, binds a new view model and
 * starts filling the sentence without waiting. Filling the sentence waits for the view model's
 * Initialization task, then rebuilds the sentence as inlines around the highlighted tag text.
 * SendFeedbackCompleted moves the dialog to its sent state, or shows an error dialog on failure.
 */
using BrideDor.Views.Controls;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using BrideDor.ViewModels;
using PRITENOOfficeMonitor;
using log4net.Core;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Tags;

namespace BrideDor.Views.Dialogs
{
	/// <summary>
	/// Interaction logic for ReportIncorrectSuggestionDialog.xaml.  Pre-fills the
	/// sentence box once the view model has finished initializing.
	/// </summary>
	public partial class ReportIncorrectSuggestionDialog : PwaWindow
	{
		private readonly ReportIncorrectSuggestionViewModel _vm;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReportIncorrectSuggestionDialog"/> class.
		/// </summary>
		/// <param name="tag">A document tag from an external document.</param>
		/// <param name="moveNext">True to show move next button.</param>
		/// <exception cref="ArgumentNullException">tag is null.</exception>
		public ReportIncorrectSuggestionDialog( DocTagViewModel tag, bool moveNext )
		{
			if ( tag is null )
				throw new ArgumentNullException( nameof(tag) );

			this.InitializeComponent();

			this.PrivacyLink.NavigateUri = new Uri( PwaSettings.Instance.GetPublicWebsiteUrl( "en/Home/Privacy" ) );
			this.TermsOfServiceLink.NavigateUri = new Uri( PwaSettings.Instance.GetPublicWebsiteUrl( "en/Home/TermsOfService" ) );

			// start with the Normal state and data visible
			VisualStateManager.GoToElementState( this, FeedbackNormal.Name, false );

			_vm = new ReportIncorrectSuggestionViewModel( tag, moveNext, null );
			_vm.SendFeedbackCompleted += this.ViewModel_SendFeedbackCompleted;
			this.DataContext = _vm;

			// Not awaited, so the constructor returns while the loading text is shown; any
			// exception is logged inside the method rather than thrown to the caller.
			this.InitializeSentenceTextBlock();
		}

		#region event handlers

		/// <summary>
		/// Allow the window to be moved by the mouse in the header element.
		/// </summary>
		private void HeaderElement_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			this.DragMove();
		}

		/// <summary>
		/// Open the hyperlink location in the browser.
		/// </summary>
		private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e )
		{
			// Marking the event handled stops the Hyperlink's own navigation, and the URI is
			// opened through Process.Start instead.
			Process.Start( e.Uri.ToString() );
			e.Handled = true;
		}

		private void CloseButton_Click( object sender, RoutedEventArgs e )
		{
			this.Close();
		}

		/// <summary>
		/// Switch to showing the second button and message if the request to send
		/// feedback completed successfully.  Display an error if not.
		/// </summary>
		private void ViewModel_SendFeedbackCompleted( object sender, SendFeedbackCompletedEventArgs e )
		{
			// A null Error means success; this state change is animated, unlike the initial one
			// set in the constructor.
			if ( e.Error is null )
			{
				VisualStateManager.GoToElementState( this, FeedbackSent.Name, true );
			}
			else
			{
				// Don't show errors if the dialog isn't really visible.
				if ( IsVisible )
				{
					// Owned by this window and shown modally, so the report dialog is blocked
					// until the error is dismissed.
					var errorDialog = new ContentDialog
					{
						Title = "Error Sending Feedback",
						Content = "There was an issue while sending your feedback. Please make sure you have Internet access and try again later.",
						PrimaryButtonText = "Dismiss",
						Owner = this
					};
					errorDialog.ShowDialog();
				}
			}
		}
		#endregion event handlers

		#region private methods

		/// <summary>
		/// Fill the sentence box once the view model has been initialized.
		/// </summary>
		private async Task InitializeSentenceTextBlock()
		{
			try
			{
				SentenceTextBlock.Text = "Loading...";

				await SynchronizationContextHelper.WithUIContext( _vm.Initialization );

				var inlines = SentenceTextBlock.Inlines;
				inlines.Clear();

				// build up the suggestion sentence that has the error highlighted
				// and an arrow pointing to any suggestion, or "(omit)" for suggestions
				// that are for deleting.
				if ( !string.IsNullOrEmpty( _vm.TextBeforeTag ) )
					inlines.Add( _vm.TextBeforeTag );

				// The tag run is always added, even for empty tag text. Example: before "She ",
				// tag "go", suggestion "goes", after " home" gives "She " + semi-bold "go" +
				// semi-bold " → goes" + " home".
				inlines.Add( ErrorHighlighted( _vm.TagText ) );

				if ( !string.IsNullOrEmpty( _vm.SuggestionText ) )
				{
					if ( _vm.SuggestionText == "(omit)" )
					{
						// For a deletion, the tag run just added is the last inline, so it is
						// struck through instead of getting an arrow.
						inlines.LastInline.TextDecorations = TextDecorations.Strikethrough;
					}
					else
					{
						inlines.Add( ErrorHighlighted( " → " + _vm.SuggestionText ) );
					}
				}

				if ( !string.IsNullOrEmpty( _vm.TextAfterTag ) )
					inlines.Add( _vm.TextAfterTag );
			}
			catch ( System.Exception ex )
			{
				GlobalExceptionHandler.LogError( ex );
			}
		}

		/// <summary />
		internal static Run ErrorHighlighted( string text )
		{
			var run = new Run( text );
			run.FontWeight = FontWeights.SemiBold;
			// A resource reference to the "foreground" key, so the colour follows that resource if
			// it is replaced later.
			run.SetResourceReference( Run.ForegroundProperty, "foreground" );
			return run;
		}
		#endregion private methods
	}
}

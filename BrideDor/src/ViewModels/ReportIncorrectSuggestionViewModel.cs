/*
 * View model for reporting a wrong writing suggestion. It loads the tag's surrounding sentence
 * asynchronously, then lets the user add comments and post a feedback record. The constructor
 * starts InitializeAsync and exposes it as Initialization, and the send command stays disabled
 * until IsInitialized is set. SendFeedback builds the record from the extracted context and the
 * tag, posts it, and reports the outcome through SendFeedbackCompleted. After a successful post it
 * asks the tag to be ignored on the tag's own task runner.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using BrideDor.PwaService;
using MelmeFen;
using MelmeFen.Utils;
using MelmeFen.Utils.Extensions;
using MelmeFen.ViewModels.Tags;
using PRITENOUtils;
using TelroRia.SDK.Model;

namespace BrideDor.ViewModels
{
	public class ReportIncorrectSuggestionViewModel : ViewModelBase
	{
		private readonly DocTagViewModel _tag;
		private readonly bool _moveNext;
		private readonly ICorrectionContextExtractor _correctionContextExtractor;
		private CorrectionContext _correctionContext;
		private bool _isInitialized;
		private string _suggestionText;
		private string _textBeforeTag;
		private string _textAfterTag;
		private string _comments;
		private bool _sendFeedbackInProgress;
		private RelayCommand _sendFeedbackCommand;

		public ReportIncorrectSuggestionViewModel(
			DocTagViewModel tag,
			bool moveNext,
			ICorrectionContextExtractor correctionContextExtractor = null)
		{
			_tag = tag;
			_moveNext = moveNext;
			// When no extractor is passed, the one registered in the default SimpleIoc container
			// is used.
			_correctionContextExtractor = correctionContextExtractor ?? SimpleIoc.Default.GetInstance<ICorrectionContextExtractor>();
			SendFeedbackCommand = new RelayCommand(
				SendFeedback,
				() => IsInitialized);
			// Any failure of the extraction ends up in this task, so callers can await
			// Initialization to observe it.
			Initialization = InitializeAsync();
		}

		public Task Initialization { get; }

		public bool IsInitialized
		{
			get => _isInitialized;
			private set
			{
				if (_isInitialized == value)
				{
					return;
				}

				_isInitialized = value;
				RaisePropertyChanged(nameof(IsInitialized));
			}
		}

		public string TagText => _tag.Text;

		public string SuggestionText
		{
			get => _suggestionText;
			private set
			{
				if (string.Equals(_suggestionText, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_suggestionText = value;
				RaisePropertyChanged(nameof(SuggestionText));
			}
		}

		public string TextBeforeTag
		{
			get => _textBeforeTag;
			private set
			{
				if (string.Equals(_textBeforeTag, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_textBeforeTag = value;
				RaisePropertyChanged(nameof(TextBeforeTag));
			}
		}

		public string TextAfterTag
		{
			get => _textAfterTag;
			private set
			{
				if (string.Equals(_textAfterTag, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_textAfterTag = value;
				RaisePropertyChanged(nameof(TextAfterTag));
			}
		}

		public string Comments
		{
			get => _comments;
			set
			{
				if (string.Equals(_comments, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_comments = value;
				RaisePropertyChanged(nameof(Comments));
			}
		}

		public bool SendFeedbackInProgress
		{
			get => _sendFeedbackInProgress;
			private set
			{
				if (_sendFeedbackInProgress == value)
				{
					return;
				}

				_sendFeedbackInProgress = value;
				RaisePropertyChanged(nameof(SendFeedbackInProgress));
			}
		}

		public RelayCommand SendFeedbackCommand
		{
			get => _sendFeedbackCommand;
			private set
			{
				if (Equals(_sendFeedbackCommand, value))
				{
					return;
				}
				
				_sendFeedbackCommand = value;
				RaisePropertyChanged("SendFeedbackCommand");
			}
		}

		/// <summary>
		/// Raised when the send feedback command (asynchronous) is completed.
		/// </summary>
		public event System.EventHandler<SendFeedbackCompletedEventArgs> SendFeedbackCompleted;

		private async Task InitializeAsync()
		{
			_correctionContext = await _correctionContextExtractor
				.ExtractAsync(_tag)
				.WithUIContext();

			SuggestionText = _correctionContext.Correction;
			// StartPos is the index of the tag's first character and EndPos the index of its last.
			// For example, with Text "a bc d", StartPos 2 and EndPos 3, the text before is "a "
			// and the text after is " d".
			TextBeforeTag = _correctionContext.Text.Substring(0, _correctionContext.StartPos);
			TextAfterTag = _correctionContext.Text.Substring(_correctionContext.EndPos + 1);

			IsInitialized = true;
			// The command's CanExecute reads IsInitialized, so it must be re-queried after the
			// flag changes.
			SendFeedbackCommand.RaiseCanExecuteChanged();
		}
		
		private async void SendFeedback()
		{
			// This blocks re-entry while a post is running. The finally block clears the flag even
			// if building the record throws.
			if (SendFeedbackInProgress)
			{
				return;
			}

			SendFeedbackInProgress = true;
			try
			{
				// Suggestions are joined with "~" and sent only when the tag has at least one and
				// its HelpId is not "PASSIVE_VOICE"; otherwise the field is null.
				var userFeedback = new UserFeedbackModel
				{
					Sentence  = _correctionContext.Text,
					HelpId    = _tag.HelpId,
					Start     = _correctionContext.StartPos,
					End       = _correctionContext.EndPos,
					Suggestions = _tag.Tag.Suggestions?.Count > 0 && _tag.HelpId != "PASSIVE_VOICE" 
						? string.Join("~", _tag.Tag.Suggestions!) : null,
					Comments = Comments,
					Product = PwaConfig.Product,
					ProductVersion = CommonUtils.GetCurrentAssemblyVersion(),
					Report = _tag.Tag.Report
				};
				// A posting failure is caught and handed to SendFeedbackCompleted rather than
				// propagated.
				System.Exception error = null;
				try
				{
					await PwaApiFactory.UserFeedbackApi().PostAsync(userFeedback);
				}
				catch (System.Exception ex)
				{
					error = ex;
				}

				SendFeedbackCompleted?.Invoke(this, new SendFeedbackCompletedEventArgs(error));

				if (error == null)
				{
					// Only a successful post dismisses the tag. The call goes through the tag's
					// TextTaskRunner and passes _moveNext along.
					_tag.TextTaskRunner.BeginInvoke(() => Ignore());
				}
			}
			finally
			{
				SendFeedbackInProgress = false;
			}
		}

		private void Ignore()
		{
			_tag.Ignore(_moveNext);
		}
	}

	/// <summary>
	/// These completion args carry only the posting exception, or null on success, and are never
	/// marked cancelled.
	/// </summary>
	public class SendFeedbackCompletedEventArgs : AsyncCompletedEventArgs
	{
		public SendFeedbackCompletedEventArgs(System.Exception error) : base(error, false, null)
		{
		}
	}
}

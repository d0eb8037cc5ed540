/*
 * Drives the rephrase view. It loads suggestions for the target range's text in the selected mode
 * from the rephrase API, tracks credits and view state, and writes a chosen suggestion back into
 * the document. The constructor picks the initial mode without loading; a later change of
 * SelectedMode saves that mode and reloads. Reads and writes on the document go through the
 * range's task runner and then resume on the UI context. When the options carry a sentence index
 * and count, applying a suggestion moves to the next sentence by asking the interactions to show a
 * new rephrase popup, and the previous and next commands do the same.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using BrideDor.PwaService;
using BrideDor.Resources;
using MelmeFen;
using MelmeFen.Office;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.Rephrase;
using MelmeFen.Utils;
using MelmeFen.ViewModels.Rephrase;
using MelmeFen.ViewModels.Tags;
using TelroRia.SDK.Api;
using TelroRia.SDK.Model;
using PRITENOOfficeMonitor;
using PRITENOUtils;
using PRITENOTextObjectModel;
using NotifyEventArgs = TelroRia.SDK.Model.NotifyEventArgs;

namespace BrideDor.Rephrase
{
	public class RephraseViewModel : ViewModelBase
	{
		/// <summary>
		/// Cleared and refilled on each successful load. Each suggestion's Index is its position in
		/// the API response.
		/// </summary>
		public ObservableCollection<RephraseSuggestion> Suggestions { get; } = new ObservableCollection<RephraseSuggestion>();

		private readonly PwaSettings _settings = PwaSettings.Instance;
		private readonly ITextUtils _textUtils;
		/// <summary>
		/// Belongs to the latest load only. A new load or Cleanup cancels the one before it.
		/// </summary>
		private CancellationTokenSource _loadCts;
		/// <summary>
		/// Guards against re-entry, so a second apply during an awaited one returns null instead of
		/// writing the text twice.
		/// </summary>
		private bool _applySuggestionInProgress;

		public RephraseViewModel(IOfficeRange target, RephraseOptions options, ITextUtils textUtils = null)
		{
			TargetRange = target ?? throw new ArgumentNullException(nameof(target));
			Options = options ?? throw new ArgumentNullException(nameof(options));
			_textUtils = textUtils ?? SimpleIoc.Default.GetInstance<ITextUtils>();

			// Captured once; every document access in this class runs through this runner.
			TextTaskRunner = TargetRange.GetRange().TaskRunner;

			PurchaseCommand = new RelayCommand(Purchase);
			GoToPreviousCommand = new RelayCommand(GoToPrevious, CanGoToPrevious);
			GoToNextCommand = new RelayCommand(GoToNext, CanGoToNext);

			Modes = new ObservableCollection<RephraseMode>
			{
				RephraseMode.Standard,
				RephraseMode.Fluency,
				RephraseMode.Formal,
				RephraseMode.Informal,
				RephraseMode.Sensory,
				RephraseMode.Shorten,
				RephraseMode.Expand
			};

			// With no model given, the last used model from settings is restored. It falls back to
			// Modes[0] (Standard) when that model is unset or matches no mode.
			if (string.IsNullOrEmpty(options.Model))
			{
				var lastUsedModel = _settings.LastUsedRephraseModel;
				if (!string.IsNullOrEmpty(lastUsedModel)) SelectedMode = Modes.FirstOrDefault(x => x.Model == lastUsedModel);
				if (SelectedMode == null) SelectedMode = Modes[0]; 
			}
			else
			{
				SelectedMode = Modes.FirstOrDefault(x => x.Model == options.Model);
				// An unknown model gets its own mode, named after the model and placed first, so
				// the selection can still show it.
				if (SelectedMode == null)
				{
					var customMode = new RephraseMode(options.Model, options.Model, null, PRITENO.UI.Symbol.Tag);
					Modes.Insert(0, customMode);
					SelectedMode = customMode;
				}
			}
		}

		public string RephraseContext => Options.Context;

		public ObservableCollection<RephraseMode> Modes { get; }
		
		private RephraseMode _selectedMode;
		public RephraseMode SelectedMode
		{
			get => _selectedMode;
			set
			{
				if (Equals(_selectedMode, value)) return;
				var oldValue = _selectedMode;
				// A null oldValue means this is the first assignment from the constructor, which
				// neither saves nor loads. Later changes save the model only when it differs, then
				// start a load without awaiting it.
				if (Set(ref _selectedMode, value) && oldValue != null)
				{
					if (value != null && _settings.LastUsedRephraseModel != value.Model)
					{
						_settings.LastUsedRephraseModel = value.Model;
						_settings.Save();
					}
					LoadRephrasingsAsync();
				}
				RaisePropertyChanged(nameof(SelectedMode));
			}
		}

		private int? _remainingCredits;
		public int? RemainingCredits
		{
			get => _remainingCredits;
			private set
			{
				if (Equals(RemainingCredits, value)) return;
				_remainingCredits = value;
				RaisePropertyChanged(nameof(RemainingCreditsMessage));
				RaisePropertyChanged();
			}
		}

		private int? _creditsUsedToday;
		public int? CreditsUsedToday
		{
			get => _creditsUsedToday;
			private set
			{
				if (Equals(CreditsUsedToday, value)) return;
				_creditsUsedToday = value;
				RaisePropertyChanged(nameof(CreditsUsedTodayMessage));
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// An empty string when credits are unknown, so nothing is shown.
		/// </summary>
		public string RemainingCreditsMessage => RemainingCredits.HasValue ? $"{RemainingCredits} daily rephrases left." : string.Empty;

		public string CreditsUsedTodayMessage => CreditsUsedToday.HasValue ? $"{CreditsUsedToday} rephrases today" : string.Empty;

		private RephraseViewState _state;
		public RephraseViewState State
		{
			get => _state;
			private set => Set(ref _state, value);
		}

		public bool CanSelectMode => InitiatingTag == null;

		public int? SentenceCount => Options.SentenceCount;

		public int? CurrentSentenceIndex => Options.CurrentSentenceIndex;

		/// <summary>
		/// This needs more than one sentence and a known index; a null count compares false.
		/// Example: index 2 with 5 sentences gives the text "3/5".
		/// </summary>
		public bool CanNavigate => SentenceCount > 1 && CurrentSentenceIndex != null;

		public string NavigationText => CanNavigate ? $"{CurrentSentenceIndex + 1}/{SentenceCount}" : string.Empty;

		private string _errorMessage;
		public string ErrorMessage
		{
			get => _errorMessage;
			private set
			{
				if (string.Equals(_errorMessage, value, StringComparison.Ordinal)) return;
				_errorMessage = value;
				RaisePropertyChanged();
			}
		}

		public ICommand PurchaseCommand { get; }
		public ICommand GoToPreviousCommand { get; }
		public ICommand GoToNextCommand { get; }

		protected IOfficeRange TargetRange { get; }
		protected RephraseOptions Options { get; }
		protected ITaskRunner TextTaskRunner { get; }

		protected DocTagViewModel InitiatingTag => Options.InitiatingTag;

		public Task LoadRephrasingsAsync() => LoadRephrasingsAsyncImpl();

		private async Task LoadRephrasingsAsyncImpl()
		{
			// The older request is cancelled so its late response cannot overwrite this one's
			// state.
			_loadCts?.Cancel();
			var cts = new CancellationTokenSource();
			try
			{
				_loadCts = cts;
				State = RephraseViewState.Loading;
				try
				{
					var highlightedText = await TextTaskRunner.InvokeAsync(() => TargetRange.GetText(false), cts.Token).WithUIContext();
					
					var request = new RephraseRequest(highlightedText, SelectedMode.Model, 0, null, null, RephraseContext);
					var response = await PwaService.PwaApiFactory.RephraseApi().PostAsync(request).WithCancellation(cts.Token).WithUIContext();
					// Responses are mapped in this order: a 402 with exactly this error means no
					// credits, a 405 shows the server's own error text, and any other non-200 code
					// or error text shows the generic error.
					if (response.ResponseCode == 402 && response.Error == "No credits left")
					{
						State = RephraseViewState.NoCredits;
						return;
					}

					if (response.ResponseCode == (int)HttpStatusCode.MethodNotAllowed)
					{
						GoToErrorState(response.Error);
						return;
					}

					if (response.ResponseCode != 200 || !string.IsNullOrEmpty(response.Error))
					{
						GoToErrorState();
						return;
					}

					var result = new RephraseResult(highlightedText, response.Tag);

					if (response.Tag != null) TrackOpenPopup(result);

					Suggestions.Clear();
					var suggestions = response.Tag?.Suggestions;
					if (suggestions != null)
					{
						// SuggestionsDiffs is read at the same index, so it must line up with
						// Suggestions entry for entry.
						for (var i = 0; i < suggestions.Count; i++)
						{
							var test = suggestions[i];
							var diffs = response.Tag.SuggestionsDiffs[i];
							Suggestions.Add(new RephraseSuggestion(i, test, diffs, result));
						}
					}

					// Missing counts are shown as 0 rather than hiding the messages.
					RemainingCredits = response.RemainingCredits ?? 0;
					CreditsUsedToday = response.CreditsUsedToday ?? 0;

					State = RephraseViewState.Normal;
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					GlobalExceptionHandler.LogError(ex);
					GoToErrorState();
				}
				finally
				{
					// The field is cleared only if no newer load has already replaced it.
					if (_loadCts == cts) _loadCts = null;
				}
			}
			finally
			{
				cts?.Dispose();
			}
		}

		public async Task<ApplySuggestionResult> ApplySuggestion(RephraseSuggestion suggestion)
		{
			// Callers must handle a null result, which means another apply is still running.
			if (_applySuggestionInProgress) return null;
			_applySuggestionInProgress = true;
			try
			{
				TrackAccept(suggestion);
				await TextTaskRunner.InvokeAsync(() =>
				{
					TargetRange.SetText(suggestion.Text);
					if (InitiatingTag != null && !InitiatingTag.IsDisposed) InitiatingTag.MarkAsApplied();
					// The selection is adjusted inside the same runner call that replaced the
					// text, before navigation reads it.
					if (CanGoToNext()) AdjustSelectionRange(suggestion);
				}).WithUIContext();
				// A false applyCompleted tells the caller that the next sentence's popup is taking
				// over.
				if (CanGoToNext())
				{
					GoToNext();
					return new ApplySuggestionResult(applyCompleted: false);
				}

				return new ApplySuggestionResult(applyCompleted: true);
			}
			finally
			{
				_applySuggestionInProgress = false;
			}
		}

		public override void Cleanup()
		{
			_loadCts?.Cancel();
			// The range is disposed on its own runner, queued without waiting.
			TextTaskRunner.BeginInvoke(TargetRange.Dispose);
			base.Cleanup();
		}

		private void Purchase()
		{
			PurchaseHelper.RequestPurchase(ProductMetricsLocation.RephraseSmartTemplate);
		}

		/// <summary>
		/// If one of the words of the highlighted text has been replaced with a different amount of words, adjust the highlighted text,
		/// so it can still be used for rephrasing (if the rephrase popup was opened by the user)
		/// </summary>
		private void AdjustSelectionRange(RephraseSuggestion appliedSuggestion)
		{
			if (Options.Selection.IsLive) return;

			// Example: replacing 20 characters with 26 gives MoveEnd(6); replacing them with 15
			// gives MoveEnd(-5).
			var oldText = appliedSuggestion.Result.HighlightedText;
			var newText = appliedSuggestion.Text;
			var endChange = newText.Length - oldText.Length;

			Options.Selection.MoveEnd(endChange);
		}

		private void TrackOpenPopup(RephraseResult result)
		{
			var tag = result.Tag;
			Options.AnalysisContext.RealtimeApi.SendUserAction(ApiActionTypeEnum.RephraseShow, tag.Category, result.HighlightedText, null, tag.HelpId, tag.Report, null, null, ApiActionSourceEnum.RephraseTool, Options.AnalysisContext.DocumentSettings.DocumentType);
		}

		private void TrackAccept(RephraseSuggestion suggestion)
		{
			var tag = suggestion.Result.Tag;
			Options.AnalysisContext.RealtimeApi.SendUserAction(ApiActionTypeEnum.RephraseAccept, tag.Category, suggestion.Result.HighlightedText, suggestion.Text, tag.HelpId, tag.Report, suggestion.Index, null, ApiActionSourceEnum.RephraseTool, Options.AnalysisContext.DocumentSettings.DocumentType);
		}

		/// <summary>
		/// Because this is async void, nothing awaits it, so every failure is caught here. A null
		/// sentence result also leads to the error state.
		/// </summary>
		protected async void GoToPrevious()
		{
			try
			{
				var result = await _textUtils.GetPreviousSentenceAsync(Options.Selection, TargetRange.GetRange()).WithUIContext();
				if (result != null) await ShowRephrasePopupAsync(result).WithUIContext();
				else GoToErrorState();
			}
			catch (Exception ex)
			{
				GlobalExceptionHandler.LogError(ex);
				GoToErrorState();
			}
		}

		/// <summary>
		/// Example: at index 0 there is no previous sentence.
		/// </summary>
		private bool CanGoToPrevious() => CanNavigate && CurrentSentenceIndex > 0;

		protected async void GoToNext()
		{
			try
			{
				var result = await _textUtils.GetNextSentenceAsync(Options.Selection, TargetRange.GetRange()).WithUIContext();
				if (result != null) await ShowRephrasePopupAsync(result).WithUIContext();
				else GoToErrorState();
			}
			catch (Exception ex)
			{
				GlobalExceptionHandler.LogError(ex);
				GoToErrorState();
			}
		}

		/// <summary>
		/// Example: with 5 sentences, index 4 is the last, so there is no next sentence.
		/// </summary>
		private bool CanGoToNext() => CanNavigate && CurrentSentenceIndex < SentenceCount - 1;

		private async Task ShowRephrasePopupAsync(GetSentenceResult result)
		{
			// The new options keep the mode, selection and analysis context. They carry no Context
			// and no InitiatingTag, so mode selection stays enabled in the next popup.
			var options = new RephraseOptions
			{
				Model = SelectedMode.Model,
				SentenceCount = result.SentenceCount,
				CurrentSentenceIndex = result.SentenceIndex,
				Selection = Options.Selection,
				AnalysisContext = Options.AnalysisContext
			};

			await Options.AnalysisContext.Interactions.ShowRephrasePopupAsync(result.Sentence, options, CancellationToken.None);
		}

		private void GoToErrorState(string message = null)
		{
			// A null or empty message falls back to the generic rephrasing error text.
			ErrorMessage = message.DefaultIfNullOrEmpty(AppStrings.RephrasingErrorContent);
			State = RephraseViewState.Error;
		}
	}
}

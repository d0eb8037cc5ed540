/*
 * Shows one archived report from the report history. LoadReportAsync fetches the report's HTML by
 * blob name and passes it to the base LoadReportData. That call triggers OnReportLoaded, which
 * marks the item as notified and viewed on the server and announces the change through the
 * messenger. Cleanup sets IsDisposed, and the load checks that flag around its await so a disposed
 * view model drops late results. Docking is toggled by a collapse message from the page and by
 * UndockCommand; each change raises Docked or Undocked and switches the metrics location.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using BrideDor.Messages;
using BrideDor.PritenoService;
using BrideDor.StoryEdit;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using PRITENOOfficeMonitor;
using MelmeFen.Utils;

namespace BrideDor.ViewModels.SummaryReport
{
	public class StoredReportViewModel : SummaryReportViewModel
	{
		/// <summary>
		/// The history item supplies the report name for the title and report kind, the blob name
		/// used by every server call, and the notified and viewed flags that MarkAsViewedAsync
		/// checks.
		/// </summary>
		private readonly ReportHistoryItemInfo _historyItem;

		private string _creditsText;
		private bool _isDocked;
		private bool _isDisposed;
		/// <summary>
		/// Stops overlapping credit requests. It is cleared in the finally block, so a failed
		/// request does not block later ones.
		/// </summary>
		private bool _fetchingCredits;

		public StoredReportViewModel(ReportHistoryItemInfo historyItem)
			: base(StoryEditReportNames.GetReportKind(historyItem.ReportName))
		{
			if (historyItem == null)
			{
				throw new ArgumentNullException("historyItem");
			}
			_historyItem = historyItem;

			GoBackCommand = new RelayCommand(GoBack);
			UndockCommand = new RelayCommand(Undock);
		}

		public event EventHandler Docked;
		public event EventHandler Undocked;
		public event EventHandler BackRequested;

		public override string ReportName => Title;

		public override string LoadingMessage => "Your feedback is on its way! This usually takes a few seconds.";

		public override ProductMetricsLocation MetricsLocation => IsDocked ? ProductMetricsLocation.StoredReportWindow : ProductMetricsLocation.LiveReportSidebar;

		public string Title => StoryEditReportNames.GetDisplayName(_historyItem.ReportName);

		public string CreditsText
		{
			get { return _creditsText; }
			private set
			{
				if (string.Equals(_creditsText, value, StringComparison.Ordinal))
				{
					return;
				}
				_creditsText = value;
				RaisePropertyChanged("CreditsText");
			}
		}

		public async Task LoadReportAsync()
		{
			// A load already in progress, or one that already finished, makes repeated calls do
			// nothing.
			if (IsBusy || IsReportLoaded)
			{
				return;
			}

			IsBusy = true;
			try
			{
				// The disposed check runs both before and after the await. A Cleanup that happens
				// during the request therefore discards the response, and IsBusy is still reset by
				// the finally block.
				if (IsDisposed)
				{
					return;
				}

				var response = await SynchronizationContextHelper.WithUIContext(
					PritenoApiFactory.ReportHistoryApi().GetReportHistoryItemContentsAsyncWithHttpInfo(
						new ReportHistoryItemRequest
						{
							BlobName = _historyItem.BlobName
						}));

				if (IsDisposed)
				{
					return;
				}

				// A response without data is turned into an ApiException carrying the response
				// status code. It then goes through the same error path as other API failures.
				if (response.Data == null)
				{
					throw new ApiException(response.StatusCode, "No Content");
				}
				LoadReportData(response.Data.Html);
			}
			catch (ApiException exception)
			{
				HasError = true;
				// Every API failure sets HasError. A 401 also asks for a new login, but only while
				// the view model is still live.
				if (!IsDisposed && (exception.ErrorCode == 401))
				{
					MessengerInstance.Send(new LoginRequestedMessage());
				}
			}
			catch (Exception exception)
			{
				GlobalExceptionHandler.LogError(exception);
				HasError = true;
			}
			finally
			{
				IsBusy = false;
			}
		}

		public async Task FetchCreditsAsync()
		{
			if (_fetchingCredits)
			{
				return;
			}

			_fetchingCredits = true;
			try
			{
				var info = await SynchronizationContextHelper.WithUIContext(
					PritenoApiFactory.CreditsApi().GetUserCreditsAsync(BundleType.Credits));
				// Produces, for example, "3/10" for 3 current and 10 previous credits. API
				// failures are not caught here and reach the awaiting caller.
				CreditsText = $"{info.CurrentCredits}/{info.PreviousCredits}";
			}
			finally
			{
				_fetchingCredits = false;
			}
		}

		public bool IsDocked
		{
			get { return _isDocked; }
			private set
			{
				if (_isDocked == value)
				{
					return;
				}
				_isDocked = value;
				// MetricsLocation is computed from IsDocked, so listeners are told it changed as
				// well.
				RaisePropertyChanged("MetricsLocation");
				RaisePropertyChanged("IsDocked");
			}
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
			private set
			{
				if (_isDisposed == value)
				{
					return;
				}
				_isDisposed = value;
				RaisePropertyChanged("IsDisposed");
			}
		}

		public RelayCommand GoBackCommand { get; }

		public RelayCommand UndockCommand { get; }

		/// <summary>
		/// Makes TrackUIAction record isArchivedReport as "True" for every event from this view
		/// model.
		/// </summary>
		protected override bool IsArchivedReport => true;

		public override void Cleanup()
		{
			base.Cleanup();
			IsDisposed = true;
		}

		/// <summary>
		/// This is async void because it overrides a void hook that nothing awaits. Any failure
		/// while marking must therefore be caught and logged here.
		/// </summary>
		protected override async void OnReportLoaded()
		{
			base.OnReportLoaded();
			try
			{
				await MarkAsViewedAsync();
			}
			catch (Exception exception)
			{
				GlobalExceptionHandler.LogError(exception);
			}
		}

		protected override void ProcessMessageCore(HtmlReportMessage m)
		{
			base.ProcessMessageCore(m);

			// The collapse message only has an effect while undocked. Repeated collapse messages
			// track and raise Docked once, until Undock clears the flag.
			if (m.Type == "html-report-collapse-to-sidebar" && !IsDocked)
			{
				TrackUIAction("Collapse Html Report");
				IsDocked = true;
				Docked?.Invoke(this, EventArgs.Empty);
			}
		}

		private void GoBack()
		{
			BackRequested?.Invoke(this, EventArgs.Empty);
		}

		private void Undock()
		{
			if (IsDocked)
			{
				TrackUIAction("Expand Html Report");
				IsDocked = false;
				Undocked?.Invoke(this, EventArgs.Empty);
			}
		}

		private async Task MarkAsViewedAsync()
		{
			// Critique reports are never marked as notified or viewed.
			if (_historyItem.ReportName == "Critique")
			{
				return;
			}

			if (_historyItem.IsUserNotified && _historyItem.IsViewed)
			{
				return;
			}

			var api = PritenoApiFactory.ReportHistoryApi();
			if (!_historyItem.IsUserNotified)
			{
				// The notify request is started but not awaited. Only the viewed request is
				// awaited before the message is sent.
				SynchronizationContextHelper.WithUIContext(
					api.MarkAsNotifiedAsync(new MarkAsNotifiedRequest { BlobNames = new[] { _historyItem.BlobName } }));
			}

			if (!_historyItem.IsViewed)
			{
				await SynchronizationContextHelper.WithUIContext(api.MarkAsViewedAsync(
					new MarkAsViewedRequest { BlobName = _historyItem.BlobName }));
				// Other listeners learn that this item was viewed only after the server call
				// completes.
				MessengerInstance.Send(new MarkedAsViewedMessage(_historyItem));
			}
		}
	}
}

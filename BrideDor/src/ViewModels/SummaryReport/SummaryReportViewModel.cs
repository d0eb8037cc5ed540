/*
 * Base view model for a report page rendered from HTML. It keeps the report content and its status
 * flags as change-notifying properties, and maps the report kind to a display name, a tracking id,
 * a loading message and a metrics feature. LoadReportData stores the first text it receives, then
 * raises ReportDataLoaded, then calls the OnReportLoaded hook. JSON messages sent by the page are
 * deserialized and dispatched by type to metrics tracking, an HTTP post, or the stored content
 * state. SetBusy and the cancel command share a RegenState; cancelling it ends the busy state and
 * replaces the content.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrideDor.ViewModels.WordCloud.SettingsWordCloud;
using PRITENOOfficeMonitor;
using MelmeFen.Utils;
using MelmeFen.ViewModels;

namespace BrideDor.ViewModels.SummaryReport
{
	public class SummaryReportViewModel : ViewModelBase
	{
		private string _content;
		/// <summary>
		/// Holds the latest JSON object sent by the page in an "html-report-content-state" message.
		/// </summary>
		private JObject _contentState;
		private bool _isBusy;
		private bool _isReportLoaded;
		private bool _isDocumentEmpty;
		private bool _hasError;
		/// <summary>
		/// Replaced on each SetBusy call. The cancel command always acts on whichever instance is
		/// current.
		/// </summary>
		private RegenState _currentRegenState;

		private ICommand _cmdCancelCurrentOperation;

		private bool _suppressBringIntoView;

		public SummaryReportViewModel(SummaryReportKind reportKind)
		{
			CurrentRegenState = new RegenState();
			ReportKind = reportKind;
		}

		public SummaryReportKind ReportKind { get; }

		/// <summary>
		/// Summary, and any kind not listed, falls through to "Summary Report". Subclasses may
		/// override the name.
		/// </summary>
		public virtual string ReportName
		{
			get
			{
				switch (ReportKind)
				{
					case SummaryReportKind.Critique:
						return "Chapter Critique";
					case SummaryReportKind.ManuscriptAnalysis:
						return "Manuscript Analysis";
					default:
						return "Summary Report";
				}
			}
		}

		/// <summary>
		/// This id is added to every tracked event. Any kind other than these three throws, so
		/// TrackUIAction would throw for it too.
		/// </summary>
		public string ReportId
		{
			get
			{
				switch (ReportKind)
				{
					case SummaryReportKind.Summary:
						return "summary2n";
					case SummaryReportKind.Critique:
						return "critique";
					case SummaryReportKind.ManuscriptAnalysis:
						return "manuscript";
					default:
						throw new InvalidOperationException("Unknown report kind");
				}
			}
		}

		public virtual ProductMetricsLocation MetricsLocation => ProductMetricsLocation.LiveReportSidebar;

		/// <summary>
		/// Only Critique reports carry a feature name; all other kinds send null.
		/// </summary>
		public FeatureName? MetricsFeatureName => ReportKind == SummaryReportKind.Critique ? FeatureName.ChapterCritique : (FeatureName?) null;

		public virtual string LoadingMessage => ReportKind == SummaryReportKind.Critique ? "Your feedback is on its way! This may take 10-15 seconds." : string.Empty;

		public string Content
		{
			get { return _content; }
			private set
			{
				if (string.Equals(_content, value, StringComparison.Ordinal))
				{
					return;
				}
				_content = value;
				// HasContent is derived from Content, so both changes are announced together.
				RaisePropertyChanged("HasContent");
				RaisePropertyChanged("Content");
			}
		}

		public JObject ContentState
		{
			get { return _contentState; }
			private set
			{
				if (Equals(_contentState, value))
				{
					return;
				}
				_contentState = value;
				RaisePropertyChanged("ContentState");
			}
		}

		public bool IsBusy
		{
			get { return _isBusy; }
			// The setter is public because the cancel command and subclasses clear or set it
			// directly.
			set
			{
				if (_isBusy == value)
				{
					return;
				}
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}

		public bool IsReportLoaded
		{
			get { return _isReportLoaded; }
			private set
			{
				if (_isReportLoaded == value)
				{
					return;
				}
				_isReportLoaded = value;
				RaisePropertyChanged("IsReportLoaded");
			}
		}

		public bool IsDocumentEmpty
		{
			get { return _isDocumentEmpty; }
			protected set
			{
				if (_isDocumentEmpty == value)
				{
					return;
				}
				_isDocumentEmpty = value;
				RaisePropertyChanged("IsDocumentEmpty");
			}
		}

		public bool HasContent => !string.IsNullOrEmpty(Content);

		public bool HasError
		{
			get { return _hasError; }
			protected set
			{
				if (_hasError == value)
				{
					return;
				}
				_hasError = value;
				RaisePropertyChanged("HasError");
			}
		}

        public RegenState CurrentRegenState
        {
            get { return _currentRegenState; }
            set
            {
                if (Equals(_currentRegenState, value))
                {
                    return;
                }

                _currentRegenState = value;
                RaisePropertyChanged(nameof(CmdCancelCurrentOperation));
                RaisePropertyChanged(nameof(CurrentRegenState));
            }
        }


        public ICommand CmdCancelCurrentOperation
        {
            get
            {
                // The command is created once and cached. Its lambda reads CurrentRegenState when
                // it runs, so it cancels the current state rather than the one that existed when
                // the command was built.
                return _cmdCancelCurrentOperation ?? (_cmdCancelCurrentOperation = new DelegateCommand(
                    p =>
                    {
                        CurrentRegenState?.SetCancelled();
                        IsBusy = false;
                    }));
            }
        }

        protected virtual bool IsArchivedReport => false;

		public event EventHandler ReportDataLoaded;

        public void SetBusy()
        {
            IsBusy = true;
            CurrentRegenState = new RegenState();
            // Once the new state is cancelled, its handler sets Content to "Cancelled". This also
            // raises HasContent.
            CurrentRegenState.EvCancelled += (a, b) =>
            {
                Content = "Cancelled";
            };
        }

        public void LoadReportData(string text)
		{
			// Only the first non-null text is kept. For example, after a cancel has set Content to
			// "Cancelled", later report text is ignored, but the loaded flag and events still
			// fire.
			if (Content == null)
			{
				Content = text;
			}

			IsReportLoaded = true;
			// The public event is raised before the subclass hook runs.
			ReportDataLoaded?.Invoke(this, EventArgs.Empty);
			OnReportLoaded();
		}

		public void ProcessMessage(string messageAsJson)
		{
			// Blank messages are ignored. Malformed JSON throws from DeserializeObject to the
			// caller.
			if (string.IsNullOrWhiteSpace(messageAsJson))
			{
				return;
			}

			var message = JsonConvert.DeserializeObject<HtmlReportMessage>(messageAsJson);
			ProcessMessageCore(message);
		}

		protected virtual void ProcessMessageCore(HtmlReportMessage m)
		{
			// Unknown message types and names are ignored without error.
			switch (m.Type)
			{
				case "html-report-message":
					switch (m.Name)
					{
						case "navigation-clicked":
							// A missing key in Data yields null, so the dictionary value becomes
							// null instead of throwing.
							TrackUIAction("Report - Navigation", new Dictionary<string, string>
							{
								["section"] = m.Data["href"]?.ToString(),
								["navigationLocation"] = m.Data["loc"]?.ToString()
							});
							break;
						case "box-footer-link-clicked":
							TrackUIAction("Report - Read more", new Dictionary<string, string>
							{
								["report"] = m.Data["text"]?.ToString()
							});
							break;
						case "print-clicked":
							TrackUIAction("Print Summary");
							break;
						case "upgrade-link-clicked":
							TrackUIAction("Upgrade Clicked");
							break;
						case "collapse-expand-sidebar-clicked":
                            TrackUIAction("Collapse/Expand Sidebar Clicked");
                            break;
					}
					break;
				case "html-report-post":
					// The post runs in the background, using the message name as the URL. Only a
					// faulted post reaches the logging continuation.
					SendPostRequestAsync(m.Name, m.Data).ContinueWith(t => GlobalExceptionHandler.LogError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
					break;
				case "html-report-metrics":
					// Null Data passes null, which TrackUIAction replaces with an empty
					// dictionary.
					TrackUIAction(m.Name, m.Data?.ToObject<Dictionary<string, string>>());
					break;
				case "html-report-content-state":
					ContentState = m.Data;
					break;
			}
		}

		protected virtual void OnReportLoaded()
		{
		}

		/// <summary>
		/// One static client is shared by every report view model and is never disposed.
		/// </summary>
		private static readonly HttpClient _httpClient = new HttpClient();

		private async Task SendPostRequestAsync(string url, JObject content)
		{
			// The body is the JSON text of the object, encoded as UTF-8. HttpClient does not throw
			// on a non-success status, and the response is not read.
			var stringContent = new StringContent(content.ToString(), Encoding.UTF8, "application/json");
			await _httpClient.PostAsync(url, stringContent);
		}

		public void TrackUIAction(string eventName, Dictionary<string, string> eventData = null)
		{
			if (eventData == null)
			{
				eventData = new Dictionary<string, string>();
			}

			// These keys overwrite any entries with the same name, and they are written into the
			// dictionary the caller passed in.
			eventData["reportId"] = ReportId;
			eventData["isArchivedReport"] = IsArchivedReport.ToString();
			AppInsights.TrackEvent(ProductMetricsType.UIAction, eventName, MetricsLocation, MetricsFeatureName, eventData, false);
		}
	}
}

/*
 * Holds the view-model state for one entry in the story-edit report history, along with two
 * message types and a plain report-info class. ReportHistoryItemViewModel wraps a
 * ReportHistoryItem model and forwards most of its properties. When Update swaps in a new model,
 * it clears the cached local run time and raises change notices for every property derived from
 * the model. It also formats run times for display, both as relative phrases and as full
 * timestamps. DiscardCommand calls MarkAsViewedAsync, which tells the report-history API that a
 * manuscript analysis was seen; an in-progress flag blocks repeat calls and disables the command
 * while the request runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Newtonsoft.Json;
using TelroRia.SDK.Model;
using PRITENO.UI;
using BrideDor.FeatureGate;
using BrideDor.Messages;
using BrideDor.PwaService;
using BrideDor.ViewModels.SummaryReport;
using PRITENOOfficeMonitor;

namespace BrideDor.StoryEdit
{
    /// <summary>
    /// A positional record, so two messages wrapping the same item instance compare equal.
    /// </summary>
    public record MarkedAsViewedMessage(ReportHistoryItemInfo Item);

    /// <summary>
    /// Carries no data; the type alone is the signal.
    /// </summary>
    public class RefreshFeedbackHistoryMessage
    {
    }

    /// <summary>
    /// Blob and report names are fixed at construction, while the viewed and notified flags can
    /// change afterwards.
    /// </summary>
    public class ReportHistoryItemInfo
    {
        public ReportHistoryItemInfo(string blobName, string reportName, bool isViewed, bool isUserNotified)
        {
            BlobName = blobName;
            ReportName = reportName;
            IsViewed = isViewed;
            IsUserNotified = isUserNotified;
        }

        public string BlobName { get; }
        public string ReportName { get; }
        public bool IsViewed { get; set; }
        public bool IsUserNotified { get; set; }
    }

    public class ReportHistoryItemViewModel : GalaSoft.MvvmLight.ObservableObject
    {
        /// <summary>
        /// Id is copied once here. It keeps its first value even if Update later supplies a model
        /// with a different Id.
        /// </summary>
        public ReportHistoryItemViewModel(ReportHistoryItem model)
        {
            Model = model ?? throw new ArgumentNullException("model");
            Id = model.Id;
        }

        #region Public properties

        public long Id { get; }

        /// <summary>
        /// The setter returns early when the new model is the same instance or reports itself
        /// equal. Otherwise it drops the cached local time and notifies every model-derived
        /// property. CanRename, IsRenaming, NewName, CanDelete and IsDeleting belong to this view
        /// model, not the model, so they keep their values.
        /// </summary>
        public ReportHistoryItem Model
        {
            get => model;
            private set
            {
                if (Equals(model, value))
                {
                    return;
                }

                model = value;
                // Clearing the cache makes the next read of ReportRunDateTimeLocal convert the new
                // model's run time; without it, RelativeTime and FullDateTime would still show the
                // old report's time.
                reportRunDateTimeLocal = null;
                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(ReportName));
                RaisePropertyChanged(nameof(DisplayReportName));
                RaisePropertyChanged(nameof(ReportNameColor));
                RaisePropertyChanged(nameof(ReportKind));
                RaisePropertyChanged(nameof(ShowReadyToView));
                RaisePropertyChanged(nameof(ReportSubName));
                RaisePropertyChanged(nameof(ReportRunDateTime));
                RaisePropertyChanged(nameof(ReportRunDateTimeLocal));
                RaisePropertyChanged(nameof(RelativeTime));
                RaisePropertyChanged(nameof(FullDateTime));
                RaisePropertyChanged(nameof(Status));
                RaisePropertyChanged(nameof(IsDeleted));
                RaisePropertyChanged(nameof(IsViewed));
                RaisePropertyChanged(nameof(BlobName));
                RaisePropertyChanged(nameof(Model));
            }
        }

        public string Name
        {
            // Name reads from and writes to the model directly, so a rename changes the wrapped
            // ReportHistoryItem in place.
            get => Model.Name;
            set
            {
                if (Model.Name != value)
                {
                    Model.Name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        public string ReportName => Model.ReportName;

        public string ReportSubName => Model.ReportSubName;

        public string DisplayReportName => StoryEditReportNames.GetDisplayName(ReportName);

        public DateTime ReportRunDateTime => Model.ReportRunDateTime;

        public ReportHistoryItemStatus Status => Model.Status;

        public bool IsDeleted => Model.IsDeleted;

        public bool IsViewed
        {
            get => Model.IsViewed;
            // The setter is internal, so only code in this assembly can mark an item viewed.
            internal set
            {
                if (Model.IsViewed != value)
                {
                    Model.IsViewed = value;
                    RaisePropertyChanged(nameof(IsViewed));
                }

                // ShowReadyToView is notified even when IsViewed did not change, so the badge
                // refreshes on every assignment.
                RaisePropertyChanged(nameof(ShowReadyToView));
            }
        }

        public string BlobName => Model.BlobName;

        public bool CanRename
        {
            get => canRename;
            set
            {
                if (canRename == value)
                {
                    return;
                }

                canRename = value;
                RaisePropertyChanged(nameof(CanRename));
            }
        }

        public bool IsRenaming
        {
            get => isRenaming;
            set
            {
                if (isRenaming == value)
                {
                    return;
                }

                isRenaming = value;
                RaisePropertyChanged(nameof(IsRenaming));
            }
        }

        public string NewName
        {
            get => newName;
            set
            {
                // Uses ordinal comparison; null equals null, and null differs from an empty
                // string.
                if (string.Equals(newName, value, StringComparison.Ordinal))
                {
                    return;
                }

                newName = value;
                RaisePropertyChanged(nameof(NewName));
            }
        }

        public bool CanDelete
        {
            get => canDelete;
            set
            {
                if (canDelete == value)
                {
                    return;
                }

                canDelete = value;
                RaisePropertyChanged(nameof(CanDelete));
            }
        }

        public bool IsDeleting
        {
            get => isDeleting;
            set
            {
                if (isDeleting == value)
                {
                    return;
                }

                isDeleting = value;
                RaisePropertyChanged(nameof(IsDeleting));
            }
        }

        public TagTone ReportNameColor => StoryEditReportNames.GetColor(ReportName);

        /// <summary>
        /// Fixed at false, so the sub-name is never shown, whatever ReportSubName holds.
        /// </summary>
        public bool ShowReportSubName => false;

        public SummaryReportKind ReportKind => StoryEditReportNames.GetReportKind(ReportName);

        public string RelativeTime => GetRelativeTime(ReportRunDateTimeLocal);

        /// <summary>
        /// The format gives a two-digit day, an abbreviated month name in the current culture, a
        /// four-digit year and 24-hour time.
        /// </summary>
        public string FullDateTime => ReportRunDateTimeLocal.ToString("dd MMM yyyy, HH:mm");

        /// <summary>
        /// Converts lazily and caches the result. ToLocalTime leaves a Local value as it is and
        /// treats an Unspecified one as UTC.
        /// </summary>
        private DateTime ReportRunDateTimeLocal
        {
            get
            {
                if (reportRunDateTimeLocal == null)
                {
                    var res = ReportRunDateTime.ToLocalTime();
                    reportRunDateTimeLocal = res;
                    return res;
                }

                return reportRunDateTimeLocal.Value;
            }
        }

        /// <summary>
        /// True only for a completed manuscript analysis that has not been viewed yet; every other
        /// report name gives false.
        /// </summary>
        public bool ShowReadyToView => Status == ReportHistoryItemStatus.Completed && !IsViewed && ReportName == StoryEditReportNames.ManuscriptAnalysis;

        /// <summary>
        /// The collection is static, so every item view model returns the same shared instance.
        /// </summary>
        public ObservableCollection<string> LoadingStatusText => loadingStatusText;

        /// <summary>
        /// Created on first access. It can execute only while no mark-as-viewed request is running.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand DiscardCommand =>
            discardCommand ??= new GalaSoft.MvvmLight.Command.RelayCommand(DiscardCommand_Execute, DiscardCommand_CanExecute);

        /// <summary>
        /// Changing the flag raises CanExecuteChanged on the command, so bound buttons disable
        /// while the request is in flight and enable again afterwards.
        /// </summary>
        private bool MarkAsViewedInProgress
        {
            get => isMarkAsViewedInProgress;
            set
            {
                if (isMarkAsViewedInProgress == value)
                    return;

                isMarkAsViewedInProgress = value;
                RaisePropertyChanged(nameof(DiscardCommand));
                OnMarkAsViewedInProgressChanged();
                RaisePropertyChanged(nameof(MarkAsViewedInProgress));
            }
        }


        #endregion

        #region Public methods

        /// <summary>
        /// Null is rejected here, so Model is never null after construction or an update.
        /// </summary>
        public void Update(ReportHistoryItem newModel) => Model = newModel ?? throw new ArgumentNullException(nameof(newModel));

        #endregion

        #region Private methods

        private void OnMarkAsViewedInProgressChanged()
        {
            discardCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Does nothing for items already viewed, for reports other than manuscript analysis, or
        /// while a call is running. The flag is set before the await, so a second call during the
        /// request returns at once. IsViewed turns true only after the API call succeeds. The
        /// finally block clears the flag even on failure, and the exception still reaches the
        /// caller.
        /// </summary>
        public async Task MarkAsViewedAsync()
        {
            if (!IsViewed && ReportName == StoryEditReportNames.ManuscriptAnalysis && !MarkAsViewedInProgress)
            {
                MarkAsViewedInProgress = true;
                try
                {
                    var markAsViewedRequest = new MarkAsViewedRequest
                    {
                        BlobName = BlobName
                    };

                    await PwaApiFactory.ReportHistoryApi().MarkAsViewedAsync(markAsViewedRequest);

                    this.IsViewed = true;
                }
                finally
                {
                    MarkAsViewedInProgress = false;
                }
            }
        }

        /// <summary>
        /// An async void method gives its caller no task to observe, so any exception is caught and
        /// logged here instead of escaping to the UI dispatcher.
        /// </summary>
        private async void DiscardCommand_Execute()
        {
            try
            {
                await MarkAsViewedAsync();
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogError(ex);
            }
        }

        private bool DiscardCommand_CanExecute()
        {
            return !MarkAsViewedInProgress;
        }


        /// <summary>
        /// Cases are checked from shortest span to longest. For example, 90 minutes gives
        /// TotalHours 1.5, which becomes "1 hour ago", and 45 days gives 45/30 = 1, which becomes
        /// "1 month ago".
        /// </summary>
        private static string GetRelativeTime(DateTime dt)
        {
            var now = DateTime.Now;
            var diff = now - dt;

            // A run time in the future gives a negative difference and lands here too.
            if (diff.TotalMinutes < 1)
            {
                return "0 minutes ago";
            }
            else if (diff.TotalMinutes < 60)
            {
                int minutes = (int)diff.TotalMinutes;
                return minutes == 1 ? "1 minute ago" : $"{minutes} minutes ago";
            }
            else if (diff.TotalHours < 24)
            {
                int hours = (int)diff.TotalHours;
                return hours == 1 ? "1 hour ago" : $"{hours} hours ago";
            }
            
            else if (diff.TotalDays < 2 && dt.Date == now.AddDays(-1).Date)
            {
                return "Yesterday";
            }
            else if (diff.TotalDays < 31)
            {
                int days = (int)diff.TotalDays;
                return days == 1 ? "1 day ago" : $"{days} days ago";
            }
            else if (diff.TotalDays < 365)
            {
                // Months are counted as 30 days, so 360 to 364 days gives "12 months ago".
                int months = (int)(diff.TotalDays / 30);
                return months == 1 ? "1 month ago" : $"{months} months ago";
            }
            else
            {
                // Years are counted as 365 days, so 400 days gives "1 year ago".
                int years = (int)(diff.TotalDays / 365);
                return years == 1 ? "1 year ago" : $"{years} years ago";
            }
        }

        #endregion

        #region Private members

        private ReportHistoryItem model;

        private bool isRenaming;
        private string newName;
        private bool isDeleting;

        /// <summary>
        /// Null means the local time has not been computed for the current model.
        /// </summary>
        private DateTime? reportRunDateTimeLocal;

        /// <summary>
        /// Items start out renamable and deletable until something sets these flags to false.
        /// </summary>
        private bool canRename = true;
        private bool canDelete = true;
        private GalaSoft.MvvmLight.Command.RelayCommand discardCommand;
        private bool isMarkAsViewedInProgress;

        /// <summary>
        /// A fixed list of phrases to show while an analysis loads, exposed through
        /// LoadingStatusText.
        /// </summary>
        private static readonly ObservableCollection<string> loadingStatusText = new ObservableCollection<string>
        {
            "Preparing the analysis",
            "Finding plot holes",
            "Deepening conflicts",
            "Raising stakes",
            "Checking consistency",
            "Mapping subplots",
            "Building tension",
            "Testing motivations",
            "Refining voices",
            "Building arcs",
            "Finding depth",
            "Crafting voices",
            "Testing hooks",
            "Checking endings",
            "Finding closure",
            "Story doctoring",
            "Tale tinkering",
            "Story smithing",
            "Plot perfecting"
        };

        #endregion
    }
}

/*
 * Polls the report-history API for report notifications the user hasn't been told about yet, and
 * keeps them in a local list behind a bindable HasNotification flag. A check can be started by the
 * one-minute timer while AutoCheck is on, by sign-in, or by the "DevFeaturesWip" feature turning
 * on. An async lock runs checks one at a time. Each check fetches on a background thread, then
 * moves to the UI thread before it raises events or touches the list. If a NotificationReceived
 * subscriber sets Handled, everything is marked notified on the server and the list is cleared.
 * Otherwise the list is replaced and ReportReady fires when a ready report exists that
 * GetReadyReport or MarkReadyReportAsNotified hasn't yet recorded.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using BrideDor.Messages;
using BrideDor.PritenoService;
using MelmeFen.Utils;
using TelroRia.SDK.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;

namespace BrideDor.StoryEdit
{
    public class ReportNotificationService : ObservableObject
    {
        /// <summary>
        /// Used both as the timer period and as the base for the first due time computed in the
        /// AutoCheck setter.
        /// </summary>
        private static readonly TimeSpan AutoCheckInterval = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Single shared instance; its constructor hooks auth and messenger events once, the first
        /// time the type is used.
        /// </summary>
        public static ReportNotificationService Instance { get; } = new ReportNotificationService();

        private readonly AuthenticationService _authService = AuthenticationService.Current;
        /// <summary>
        /// Created with only a callback, so it stays stopped until AutoCheck is set to true;
        /// callbacks run on thread-pool threads.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// Set only when a check finds a changed list, and cleared on sign-out or disable; read by
        /// the AutoCheck setter to avoid checking again too soon.
        /// </summary>
        private DateTime? _lastCheckTime;
        /// <summary>
        /// Read and written only after MarkAllAsNotifiedAsync has switched to the UI thread, so a
        /// plain bool is enough as a re-entry guard.
        /// </summary>
        private bool _markAsNotifiedInProgress;
        private bool _enabled;
        private bool _autoCheck;

        /// <summary>
        /// Makes overlapping triggers (timer, sign-in, toggle, mark-all) wait for each other, so
        /// two fetches never compare against and replace the list at the same time.
        /// </summary>
        private readonly AsyncLock _checkLock = new AsyncLock();
        private readonly List<ReportHistoryNotificationItem> _notifications = new List<ReportHistoryNotificationItem>();
        /// <summary>
        /// Blob names of ready reports already handed out; entries are only ever added, so a report
        /// is offered at most once for the life of the instance.
        /// </summary>
        private readonly HashSet<string> _notifiedReports = new HashSet<string>();

        private ReportNotificationService()
        {
            _timer = new Timer(TimerCallback);

            _authService.SignedIn += OnSignedIn;
            _authService.SignedOut += OnSignedOut;

            Messenger.Default.Register<FeatureStateChangedMessage>(this, OnFeatureStateChanged);
            // Reads the feature toggle once at startup; if it is on, this also starts the first
            // check right away.
            UpdateEnabled();
        }

        public bool HasNotification => _notifications.Count > 0;

        /// <summary>
        /// Turning this on schedules the next check relative to the last one. For example, if the
        /// last check was 20 s ago, the first tick comes after 60 − 20 = 40 s and then every 60 s.
        /// With no recorded check, or one over a minute old, the first tick is immediate.
        /// </summary>
        public bool AutoCheck
        {
            get => _autoCheck;
            set
            {
                if (_autoCheck != value)
                {
                    _autoCheck = value;
                    RaisePropertyChanged(nameof(AutoCheck));
                    if (_autoCheck)
                    {
                        var dueTime = TimeSpan.Zero;
                        if (_lastCheckTime is { } lastCheckTime)
                        {
                            var timeSinceCheck = DateTime.UtcNow - lastCheckTime;
                            if (timeSinceCheck < AutoCheckInterval)
                            {
                                dueTime = AutoCheckInterval - timeSinceCheck;
                            }
                        }
                        _timer.Change(dueTime, AutoCheckInterval);
                    }
                    else
                    {
                        // A due time and period of -1 (infinite) stop the timer without disposing
                        // it, so it can be started again later.
                        _timer.Change(-1, -1);
                    }
                }
            }
        }

        public event HandledEventHandler NotificationReceived;
        public event HandledEventHandler ReportReady;

        public async Task CheckForNotificationAsync()
        {
            if (!_enabled)
            {
                return;
            }

            try
            {
                using (await _checkLock.LockAsync())
                {
                    // The network call runs off the UI thread; the lock is already held, so the
                    // whole fetch-and-compare stays serialized.
                    await ThreadSwitcher.ResumeBackground();
                    var session = _authService.Session;
                    if (session != null && !session.IsInvalid)
                    {
                        var api = PritenoApiFactory.ReportHistoryApi();
                        var resp = await api.GetReportHistoryNotificationAsync();
                        var newNotifications = new List<ReportHistoryNotificationItem>();
                        if (resp.Items != null)
                        {
                            // Only items the server hasn't flagged as user-notified count as new.
                            newNotifications.AddRange(resp.Items.Where(x => !x.IsUserNotified));
                        }

                        // Compares element by element against the current list; if nothing
                        // changed, the check ends without events and without updating
                        // _lastCheckTime.
                        if (!newNotifications.SequenceEqual(_notifications))
                        {
                            // Events, list updates and PropertyChanged must happen on the UI
                            // thread, where subscribers such as views live.
                            await ThreadSwitcher.ResumeForeground(DispatcherPriority.Normal);
                            // The user may have signed out or switched accounts during the fetch;
                            // results from an old session are dropped.
                            if (session != _authService.Session)
                            {
                                return;
                            }

                            _lastCheckTime = DateTime.UtcNow;

                            var handler = NotificationReceived;
                            if (handler != null)
                            {
                                var args = new HandledEventArgs();
                                // Subscribers run synchronously; setting Handled means the user is
                                // already looking at the reports, so the new items are treated as
                                // seen.
                                handler(this, args);
                                if (args.Handled)
                                {
                                    // Marks everything notified on the server, then clears the
                                    // local list instead of storing the new items; ReportReady is
                                    // not raised on this path.
                                    await SynchronizationContextHelper.WithUIContext(api.MarkAsNotifiedAsync(new MarkAsNotifiedRequest()));
                                    if (session != _authService.Session)
                                    {
                                        return;
                                    }

                                    UpdateNotifications(null);
                                    return;
                                }
                            }

                            // Replaces the list; HasNotification change is raised only if the list
                            // goes from empty to non-empty or back.
                            UpdateNotifications(newNotifications);

                            // Notify any new reports are ready
                            var reportReadyHandler = ReportReady;
                            // GetReportReadyNotification skips blob names already handed out, so
                            // ReportReady fires only for a ready report nobody has taken yet.
                            if (reportReadyHandler != null && GetReportReadyNotification() != null)
                            {
                                reportReadyHandler(this, new HandledEventArgs());
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends a mark-as-notified request only when the local list has items and the session is
        /// usable, then starts a new check to refresh the list.
        /// </summary>
        public async Task MarkAllAsNotifiedAsync()
        {
            if (!_enabled)
            {
                return;
            }

            // Puts every caller on the UI thread so the flag check and set below can't interleave
            // between callers.
            await ThreadSwitcher.ResumeForeground();

            // These operations are triggered by UI actions but are not awaited by the caller
            // (e.g. OnIsVisibleChanged).  Therefore, quite a few of them can be in progress
            // simultaneously; we must therefore prevent concurrent calls to MarkAsNotifiedAsync.
            if (_markAsNotifiedInProgress)
            {
                return;
            }

            _markAsNotifiedInProgress = true;

            try
            {
                if (HasNotification)
                {
                    var session = _authService.Session;
                    if (session != null && !session.IsInvalid)
                    {
                        var api = PritenoApiFactory.ReportHistoryApi();
                        await SynchronizationContextHelper.WithUIContext(api.MarkAsNotifiedAsync(new MarkAsNotifiedRequest()));
                        // Not awaited, so the in-progress flag is reset before this refresh
                        // finishes; the refresh still waits on the check lock.
                        CheckForNotificationAsync();
                    }
                }
            }
            catch
            {
            }
            finally
            {
                _markAsNotifiedInProgress = false;
            }
        }

        /// <summary>
        /// Returns the most recent ready report not yet handed out, or null. It records the blob
        /// name but leaves the item in the list, so HasNotification is unaffected.
        /// </summary>
        public ReportHistoryItemInfo GetReadyReport()
        {
            var readyNotification = GetReportReadyNotification();

            // Only return the notification the first time it is requested
            if (readyNotification != null)
            {
                _notifiedReports.Add(readyNotification.BlobName);
                return new ReportHistoryItemInfo(readyNotification.BlobName, readyNotification.ReportName, readyNotification.IsViewed, readyNotification.IsUserNotified);
            }

            return null;
        }

        /// <summary>
        /// Records a report as handled without fetching it; the set ignores a name that is already
        /// present.
        /// </summary>
        public void MarkReadyReportAsNotified(string blobName)
        {
            _notifiedReports.Add(blobName);
        }

        /// <summary>
        /// FindLast picks the last match in the order the server returned the items.
        /// </summary>
        private ReportHistoryNotificationItem GetReportReadyNotification() =>
            _notifications.FindLast(x => x.Status == ReportHistoryItemStatus.Ready && !_notifiedReports.Contains(x.BlobName));

        /// <summary>
        /// Runs on a thread-pool thread; CheckForNotificationAsync does its own thread switching,
        /// and its task is not observed here.
        /// </summary>
        private void TimerCallback(object state)
        {
            CheckForNotificationAsync();
        }

        private void OnSignedIn(object sender, SignedInEventArgs e)
        {
            CheckForNotificationAsync();
        }

        private void OnSignedOut(object sender, EventArgs e)
        {
            // Clearing the timestamp lets the next AutoCheck enable check immediately for the new
            // user.
            _lastCheckTime = null;
            UpdateNotifications(null);
        }

        private void OnFeatureStateChanged(FeatureStateChangedMessage m)
        {
            // Reacts only to the toggle that gates this service; other feature changes are
            // ignored.
            if (m.FeatureName == "DevFeaturesWip")
            {
                UpdateEnabled();
            }
        }

        private void UpdateEnabled()
        {
            _enabled = FeatureToggleManager.Instance.IsFeatureEnabled("DevFeaturesWip");
            if (_enabled)
            {
                CheckForNotificationAsync();
            }
            else
            {
                // When disabled, the list is emptied so HasNotification turns false and nothing
                // stale stays visible.
                _lastCheckTime = null;
                UpdateNotifications(null);
            }
        }

        private void UpdateNotifications(IEnumerable<ReportHistoryNotificationItem> items)
        {
            // Captured before clearing so a change is raised only when the flag actually flips:
            // replacing 3 items with 5 raises nothing, but 3 with 0 does.
            var hadNotification = HasNotification;

            _notifications.Clear();
            if (items != null)
            {
                _notifications.AddRange(items);
            }

            if (HasNotification != hadNotification)
            {
                RaisePropertyChanged(nameof(HasNotification));
            }
        }
    }
}

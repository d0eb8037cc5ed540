/*
 * Sends an app usage metric to the metrics API, roughly once a day, but only while a licence code
 * is set. A timer fires right away and then every four hours. On each tick the code reads the last
 * post time from user settings and posts only if that time is missing or at least a day old, then
 * records the new time. Errors while reading settings, saving them or posting are logged and
 * swallowed, so a failed post is tried again on a later tick.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using TelroRia.SDK.Model;
using BrideDor.PwaService;
using MelmeFen;
using PRITENOUtils.Settings;

namespace BrideDor.Utils
{
    public class DailyMetricsPoster : IDisposable
    {
        private Timer _timer;
        private string ProductVersion => typeof(DailyMetricsPoster).Assembly.GetName().Version.ToString(3);
        private static readonly ILog _logger = LogManager.GetLogger("DailyMetricsPoster");

        /// <summary>
        /// A failure to read settings returns false, so that tick posts nothing.
        /// </summary>
        private bool IsTimeToPostMetrics()
        {
            try
            {
                var settings = SettingsProvider.LoadSettings();
                if (settings.LastMetricsPostTime == null)
                {
                    return true;
                }

                // Uses local time; 23 hours since the last post gives 0.96 days, which is too
                // soon.
                if ((DateTime.Now - settings.LastMetricsPostTime.Value).TotalDays >= 1.0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error on checking UserSettings.LastMetricsPostTime", e);
            }

            return false;
        }

        private void UpdateDailyMetricsSettings()
        {
            try
            {
                var settings = SettingsProvider.LoadSettings();
                settings.LastMetricsPostTime = DateTime.Now;
                SettingsProvider.SaveSettings(settings);
            }
            catch (Exception e)
            {
                _logger.Error("Error on updating UserSettings.LastMetricsPostTime", e);
            }
        }

        /// <summary>
        /// Throws on a second call; Start creates a poster and calls this once.
        /// </summary>
        public void StartTimer()
        {
            if (_timer != null)
            {
                throw new InvalidOperationException("DailyMetricsPoster timer already started");
            }

            // A due time of zero makes the first check happen immediately. The async callback
            // cannot surface errors, which is why DoPostDailyMetrics catches everything.
            _timer = new Timer(async _ => { await DoPostDailyMetrics(); },
                null,
                TimeSpan.Zero,
                TimeSpan.FromHours(4));
        }

        private async Task DoPostDailyMetrics()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(PwaSettings.Instance.LicenceCode)
                    && IsTimeToPostMetrics())
                {
                    var dailyMetricsRequest = new DailyMetricRequest
                    {
                        Product = PwaSettings.Instance.Product,
                        MetricType = DailyMetricRequest.MetricTypeEnum.App,
                        ProductVersion = ProductVersion,
                        Data = ""
                    };
                    await PwaApiFactory.MetricsApi().PostAsync(dailyMetricsRequest);
                    // Recorded only after a successful post, so a failed call keeps the old time
                    // and the next tick tries again.
                    UpdateDailyMetricsSettings();
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error on SDK MetricsApi.Post call", e);
            }
        }

        public static IDisposable Start()
        {
            var dailyMetricsPoster = new DailyMetricsPoster();
            dailyMetricsPoster.StartTimer();
            return dailyMetricsPoster;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}

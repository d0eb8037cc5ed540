/*
 * Sends product telemetry through one lazily created TelemetryClient bound to
 * TelemetryConfiguration.Active. Every public method builds its event or exception first and then
 * hands the send to Track. Track asks Client for a client and drops the call when none is
 * available, swallowing any exception so that telemetry cannot fail the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace PRITENOOfficeMonitor
{
    /// <summary>
    /// Product telemetry over the Application Insights client of TelemetryConfiguration.Active. The
    /// start sets its instrumentation key and initializers; without a key nothing is sent.
    /// </summary>
    public static class AppInsights
    {
        private static TelemetryClient _client;

        /// <summary>
        /// Checked on every call, so telemetry stays off until a key is set and turns off again if
        /// DisableTelemetry is set; the client is created on the first call that passes.
        /// </summary>
        private static TelemetryClient Client
        {
            get
            {
                var configuration = TelemetryConfiguration.Active;
                if (string.IsNullOrEmpty(configuration.InstrumentationKey) || configuration.DisableTelemetry)
                {
                    return null;
                }

                return _client ??= new TelemetryClient(configuration);
            }
        }

        public static void TrackEvent(string eventName)
        {
            Track(client => client.TrackEvent(eventName));
        }

        public static void TrackEvent(ProductMetricsType eventType, string eventName, ProductMetricsLocation location,
            FeatureName? featureName = null, Dictionary<string, string> properties = null, bool flush = false)
        {
            var telemetry = new EventTelemetry(eventName);
            if (properties != null)
            {
                foreach (var pair in properties)
                {
                    telemetry.Properties[pair.Key] = pair.Value;
                }
            }

            // Written after the caller's properties, so type, location and feature overwrite any
            // entries of the same name.
            telemetry.Properties["type"] = eventType.ToString();
            telemetry.Properties["location"] = location.ToString();
            if (featureName.HasValue)
            {
                telemetry.Properties["feature"] = featureName.Value.ToString();
            }

            Track(client =>
            {
                client.TrackEvent(telemetry);
                // Flush pushes buffered telemetry out at once instead of waiting for the next
                // scheduled send.
                if (flush)
                {
                    client.Flush();
                }
            });
        }

        public static void TrackEvent(ProductMetricsType eventType, string eventName)
        {
            // Only the type property is attached; no location or feature.
            Track(client => client.TrackEvent(eventName, new Dictionary<string, string> { ["type"] = eventType.ToString() }));
        }

        public static void TrackEvent(ProductMetricsType eventType, string eventName, ProductMetricsLocation location,
            Dictionary<string, string> eventData)
        {
            TrackEvent(eventType, eventName, location, null, eventData);
        }

        public static void TrackMetric(string name, int value)
        {
            Track(client => client.GetMetric(name).TrackValue(value));
        }

        public static void TrackRunReport(ProductMetricsLocation location, string reportId, int wordCount)
        {
            // Property values are strings, so the word count is sent as its decimal text: 250
            // becomes "250".
            TrackEvent(ProductMetricsType.Action, "Run Report", location, null, new Dictionary<string, string>
            {
                ["report"] = reportId,
                ["wordCount"] = wordCount.ToString(),
            });
        }

        internal static void TrackException(Exception exception, SeverityLevel severity, IDictionary<string, string> properties)
        {
            var telemetry = new ExceptionTelemetry(exception) { SeverityLevel = severity };
            if (properties != null)
            {
                foreach (var pair in properties)
                {
                    telemetry.Properties[pair.Key] = pair.Value;
                }
            }

            Track(client =>
            {
                client.TrackException(telemetry);
                // Critical exceptions are flushed at once; other severities wait for the normal
                // send.
                if (severity == SeverityLevel.Critical)
                {
                    client.Flush();
                }
            });
        }

        private static void Track(Action<TelemetryClient> track)
        {
            try
            {
                // Client itself is read inside the try, so a failure while reading the
                // configuration is swallowed as well.
                var client = Client;
                if (client != null)
                {
                    track(client);
                }
            }
            catch
            {
                // telemetry never breaks the caller
            }
        }
    }
}

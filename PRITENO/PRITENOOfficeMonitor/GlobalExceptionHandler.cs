/*
 * Writes an exception to the log4net log and, when an exception object is given, to Application
 * Insights with the same severity, swallowing anything that fails along the way.
 */
using System;
using System.Collections.Generic;
using log4net;
using Microsoft.ApplicationInsights.DataContracts;

namespace PRITENOOfficeMonitor
{
    /// <summary>Logs an exception to log4net and to telemetry; never throws.</summary>
    public static class GlobalExceptionHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(GlobalExceptionHandler));

        public static void LogError(Exception exception, string message = null, IDictionary<string, string> properties = null)
        {
            Log(exception, message, properties, SeverityLevel.Error);
        }

        public static void LogFatalError(Exception exception)
        {
            Log(exception, null, null, SeverityLevel.Critical);
        }

        private static void Log(Exception exception, string message, IDictionary<string, string> properties, SeverityLevel severity)
        {
            try
            {
                if (severity == SeverityLevel.Critical)
                {
                    // Without a message, the exception's own message becomes the log text; with
                    // neither, null is logged.
                    _log.Fatal(message ?? exception?.Message, exception);
                }
                else
                {
                    _log.Error(message ?? exception?.Message, exception);
                }

                // A call without an exception is only logged, since ExceptionTelemetry is built
                // from an exception.
                if (exception != null)
                {
                    if (message != null)
                    {
                        // A copy is made so the caller's dictionary is left unchanged; an existing
                        // "message" entry is overwritten.
                        properties = new Dictionary<string, string>(properties ?? new Dictionary<string, string>()) { ["message"] = message };
                    }

                    AppInsights.TrackException(exception, severity, properties);
                }
            }
            catch
            {
                // the handler of last resort stays silent
            }
        }
    }
}

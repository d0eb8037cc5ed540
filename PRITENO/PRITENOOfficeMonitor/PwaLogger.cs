/*
 * Lets code in the PWAOfficeEditor namespace log through GlobalExceptionHandler, with the
 * arguments passed in that handler's order.
 */
using System;
using PRITENOOfficeMonitor;

namespace PWAOfficeEditor
{
    public static class PwaLogger
    {
        public static void LogError(string message, Exception exception)
        {
            GlobalExceptionHandler.LogError(exception, message);
        }
    }
}

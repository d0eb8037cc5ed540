using System;

namespace BrideDor
{
    public static class AddInLoadTimeTracker
    {
        public static void Track()
        {
            try
            {
                var version = ManagedOffice.OfficeVersion.Version.ToString(2);
                var productName = ManagedOffice.OfficeVersion.IsOutlook ? "Outlook" : "Word";
                using (var addInLoadTimesKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey($@"Software\Microsoft\Office\{version}\{productName}\AddInLoadTimes"))
                {
                    // Not supported on user's Office version
                    if (!(addInLoadTimesKey?.GetValue("TelroRia") is byte[] loadTimeData) || loadTimeData.Length != 24)
                        return;

                    // The load time is the second 32-bit integer, in bytes 4 to 7. The rest is not documented.
                    var loadTime = BitConverter.ToInt32(loadTimeData.AsSpan().Slice(4, 4).ToArray(), 0);
                    if (loadTime <= 0)
                        return;

                    // Weak sanity check for completely invalid values
                    if (loadTime >= TimeSpan.FromMinutes(1).TotalMilliseconds)
                        return;

                    PRITENOOfficeMonitor.AppInsights.TrackMetric(productName + "AddInLoadTime", loadTime);
                }
            }
            catch (Exception exception)
            {
                PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(exception);
            }
        }
    }
}

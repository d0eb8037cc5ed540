/*
 * Passes the current product and assembly version to the telemetry base constructor, and reports
 * the signed-in user's id as text, or null when the user details or id are null.
 */
using PRITENOOfficeMonitor;
using MelmeFen;
using PRITENOUtils;

namespace BrideDor
{
    public class PritenoTelemetryInitializer : PritenoTelemetryInitializerBase
    {
        public PritenoTelemetryInitializer(bool trackDotNetVersion) : base(
            PritenoConfig.Product,
            CommonUtils.GetCurrentAssemblyVersion(),
            trackDotNetVersion)
        {
        }

        protected override string? GetUserId()
        {
            return AuthenticationService.Current.User.Details?.Id?.ToString();
        }
    }
}

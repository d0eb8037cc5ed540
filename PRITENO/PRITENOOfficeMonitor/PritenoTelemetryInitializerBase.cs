/*
 * Application Insights calls Initialize on each telemetry item before it is sent. The constructor
 * fixes the product, the version and the .NET-version switch, and a subclass supplies the user by
 * overriding GetUserId.
 */
using System;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using PRITENOServiceShared;

namespace PRITENOOfficeMonitor
{
    /// <summary>Stamps every telemetry item with the product, its version, the user and, if asked, the .NET version.</summary>
    public class PritenoTelemetryInitializerBase : ITelemetryInitializer
    {
        private readonly PRITENOProduct _product;
        private readonly string _version;
        private readonly bool _trackDotNetVersion;

        public PritenoTelemetryInitializerBase(PRITENOProduct product, string version, bool trackDotNetVersion)
        {
            _product = product;
            _version = version;
            _trackDotNetVersion = trackDotNetVersion;
        }

        /// <summary>
        /// Returns null here, so User.Id is set to null unless a subclass overrides this;
        /// Initialize calls it for every item, so an override runs on each send.
        /// </summary>
        protected virtual string GetUserId()
        {
            return null;
        }

        public virtual void Initialize(ITelemetry telemetry)
        {
            telemetry.Context.Component.Version = _version;
            // The enum's name is stored, not its number, e.g. "WordPlugin".
            telemetry.Context.GlobalProperties["Product"] = _product.ToString();
            telemetry.Context.User.Id = GetUserId();
            if (_trackDotNetVersion)
            {
                telemetry.Context.GlobalProperties[".NET Version"] = Environment.Version.ToString();
            }
        }
    }
}

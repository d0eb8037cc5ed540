/*
 * Adds the Office product and VSTO runtime version as global properties on outgoing Application
 * Insights telemetry, after the base initializer has run. The VSTO version is read once, at
 * construction, from the informational version attribute of the assembly that contains
 * CachedAttribute.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using System.Reflection;

namespace BrideDor
{
    public class OfficeTelemetryInitializer : PritenoTelemetryInitializer
    {
        private readonly string _officeVersion;
        private readonly string _vstoVersion;

        public OfficeTelemetryInitializer(string officeVersion) : base(trackDotNetVersion: true)
        {
            _officeVersion = officeVersion;
            _vstoVersion = GetVstoRuntimeVersion();
        }

        public override void Initialize(ITelemetry telemetry)
        {
            base.Initialize(telemetry);
            // Event telemetry is left without these two properties; every other telemetry type
            // gets them.
            if (telemetry is not EventTelemetry)
            {
                telemetry.Context.GlobalProperties["Office Product"] = _officeVersion;
                if (!string.IsNullOrEmpty(_vstoVersion))
                {
                    telemetry.Context.GlobalProperties["VSTO Runtime Version"] = _vstoVersion;
                }
            }
        }

        /// <summary>
        /// Returns null when the attribute is absent or reading it throws, which makes Initialize
        /// skip the VSTO property.
        /// </summary>
        private static string GetVstoRuntimeVersion()
        {
            try
            {
                var attribute = typeof(CachedAttribute).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                if (attribute != null)
                {
                    return attribute.InformationalVersion;
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }
    }
}

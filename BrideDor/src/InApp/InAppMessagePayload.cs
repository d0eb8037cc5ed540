/*
 * Shape of a message's JSON payload: features that must all be enabled, and minimum version
 * strings per app.
 */
using System.Collections.Generic;

namespace BrideDor.InApp
{
    internal class InAppMessagePayload
    {
        public List<string> RequiredFeatures { get; set; }
        public List<MinimumVersion> MinimumVersions { get; set; }

        public record MinimumVersion(string App, string MinVersion);
    }
}

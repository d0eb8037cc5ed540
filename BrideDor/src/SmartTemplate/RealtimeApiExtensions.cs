using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;

namespace BrideDor.SmartTemplate
{
    internal static class RealtimeApiExtensions
    {
        /// <summary>
        /// A user action on a feature that has no tag: the mode goes as the category, the feature as the report and the beacon as the rule.
        /// </summary>
        public static void SendUserAction(this IRealtimeApi api, ApiActionTypeEnum actionType, string mode, string feature, string beaconName,
            ApiActionSourceEnum? source, long? documentType)
        {
            api.SendUserAction(actionType, mode, null, null, beaconName, feature, null, null, source, documentType);
        }
    }
}

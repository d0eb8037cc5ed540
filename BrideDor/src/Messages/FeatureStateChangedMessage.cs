/*
 * Immutable message reporting that a named feature was switched on or off.
 */
namespace BrideDor.Messages
{
	public class FeatureStateChangedMessage
	{
		public FeatureStateChangedMessage(string featureName, bool on)
		{
			FeatureName = featureName;
			IsOn = on;
		}

		public string FeatureName
		{
			get;
		}

		public bool IsOn
		{
			get;
		}
	}
}

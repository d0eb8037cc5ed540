using BrideDor.Spark;

namespace BrideDor.Rephrase
{
    public abstract class RephraseManagerBase
    {
        /// <summary>
        /// Needs both the user's feature (or the experiment) and the user's Rephrase setting.
        /// </summary>
        public static bool IsFeatureEnabled => UserHasFeatureOrExperiment && PwaSettings.Instance.RephraseOn;

        public static bool UserHasFeatureOrExperiment =>
            FeatureToggleManager.Instance.IsFeatureEnabled("Rephrase") || Experiments.Rephrase;

        public static bool IsRephraseOrSparksEnabled => IsFeatureEnabled || SparkContinueManagerBase.IsFeatureEnabled;
    }
}

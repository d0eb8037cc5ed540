/*
 * Experiment switches: off unless the settings' ExperimentOverrides turn them on.
 */
namespace BrideDor
{
    public static class Experiments
    {
        public static bool UseNewUI => IsOn(nameof(UseNewUI));

        public static bool InspirationAI => IsOn(nameof(InspirationAI));

        public static bool Rephrase => IsOn(nameof(Rephrase));

        private static bool IsOn(string name) =>
            PwaSettings.Instance.ExperimentOverrides is { } overrides && overrides.TryGetValue(name, out var value) && value == true;
    }
}

/*
 * Holds fixed string identifiers as compile-time constants, so callers can refer to each by member
 * name instead of repeating the literal text.
 */
namespace BrideDor.Ribbons
{
    /// <summary>
    /// Because these are const, each value is copied into any assembly that uses it, so changing
    /// one means recompiling those callers.
    /// </summary>
    public static class ButtonIds
    {
        public const string PurchaseButton = "PurchaseButton";

        /// <summary>
        /// The value adds a Toggle prefix that the member name lacks.
        /// </summary>
        public const string RealTimeButton = "ToggleRealTimeButton";

        public const string RealTimeTabHomeButton = "ToggleRealTimeButtonTabHome";

        public const string SettingsButton = "SettingsButton";

        /// <summary>
        /// Differs from SettingsButton only by a trailing L, so the two values must stay distinct.
        /// </summary>
        public const string SettingsButtonLegacy = "SettingsButtonL";

        public const string SendFeedbackButton = "SendFeedbackButton";

        public const string SendFeedbackButtonLegacy = "SendFeedbackButtonL";

        public const string WordCloudReportButton = "WordCloudReportButton";

        public const string ClearReportButton = "ClearReportButton";

        public const string TelroRiaTab = "TelroRiaTab";

        public const string TelroRiaHomeGroup = "TelroRiaHomeGroup";

        public const string RunReportMenu = "RunReportMenu";

        public const string Plagiarism = "Plagiarism";

        public const string Others = "Others";

        public const string StoryEditMenu = "StoryEditMenu";

        public const string StoryEditMenuHome = "StoryEditMenuHome";

        public const string StoryEditCritiqueButton = "StoryEditCritiqueButton";

        public const string ReportsArchiveButton = "ReportsArchiveButton";
    }
}

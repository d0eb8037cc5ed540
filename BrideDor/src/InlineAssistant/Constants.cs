/*
 * Feature names that feature-state messages and keyboard handlers are keyed by.
 */
namespace BrideDor.InlineAssistant
{
    public class Constants
    {
        public const string SnippetFeatureName = "SnippetInlineAssistant";
        public const string TermBaseFeatureName = "TermBaseInlineAssistant";
    }
}

/*
 * Immutable result of applying a suggestion; the rephrase panel closes only when ApplyCompleted is
 * true.
 */
namespace BrideDor.Rephrase
{
    public class ApplySuggestionResult
    {
        public ApplySuggestionResult(bool applyCompleted)
        {
            ApplyCompleted = applyCompleted;
        }

        public bool ApplyCompleted { get; }
    }
}

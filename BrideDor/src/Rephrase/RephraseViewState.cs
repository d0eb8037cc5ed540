/*
 * Display states of the rephrase view; Normal is 0 and is the default.
 */
namespace BrideDor.Rephrase;

public enum RephraseViewState
{
    Normal,
    Loading,
    NoCredits,
    Error
}

/*
 * Popup display states; Default comes first, so it is 0 and the enum's default value.
 */
namespace BrideDor.SmartTemplate;

public enum SmartTemplatePopupViewState
{
    Default,
    Loading,
    Error,
    OutOfCredits,
    ReachedLimit
}

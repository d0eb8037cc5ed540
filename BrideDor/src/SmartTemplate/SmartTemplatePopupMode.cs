namespace BrideDor.SmartTemplate;

/// <summary>
/// Indicates action taken from smart template popup
/// </summary>
public enum SmartTemplatePopupMode
{
    Insert,
    Replace,
    Copy
}

namespace BrideDor.Spark;

/// <summary>
/// A Spark action item is either needing user to edit sections or continue text in a section
/// </summary>
public enum ActionItemKind
{
    Edit,
    Continue
}

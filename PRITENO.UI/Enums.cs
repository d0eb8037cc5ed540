namespace PRITENO.UI;

public enum DialogSize
{
    Small,
    Medium,
    Large,
}

/// <summary>
/// Colour families of a tag.
/// </summary>
public enum TagTone
{
    Brave,
    Bright,
    Rowdy,
    Tangy,
}

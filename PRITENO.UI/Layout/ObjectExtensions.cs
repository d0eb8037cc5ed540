namespace PRITENO.UI.Layout;

public static class ObjectExtensions
{
    /// <summary>
    /// Casts the object to T; throws when it is of another type.
    /// </summary>
    public static T As<T>(this object value) => (T)value;
}

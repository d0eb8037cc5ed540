/*
 * Picks which end of a range IRange.CompareEndpoints compares.
 */
namespace PRITENOTextObjectModel
{
    public enum RangeEndpoint
    {
        Start,
        End
    }
}

/*
 * Converts offsets between a full string and its reduced text, with starts and ends mapped
 * separately.
 */
namespace MelmeFen.Realtime
{
    public interface ITextOffsetMap
    {
        string GetReducedText();

        int GetOffsetInFullStringForStart(int offset);

        int GetOffsetInFullStringForEnd(int offset);

        int GetOffsetInReducedString(int offset);
    }
}

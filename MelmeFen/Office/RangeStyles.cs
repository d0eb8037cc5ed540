/*
 * Declares how a highlighted range is drawn: its underline and its background.
 */
namespace MelmeFen.Office
{
    public enum RangeUnderlineStyle
    {
        None,
        SingleLine,
        WavyLine
    }

    public enum RangeBackgroundStyle
    {
        None,
        Highlight
    }
}

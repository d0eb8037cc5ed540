using System.Drawing;
using MelmeFen.Office;
using MelmeFen.Realtime;

namespace MelmeFen.ViewModels.Interfaces
{
    /// <summary>
    /// A stretch of a document that tags are shown in; tag positions count from its start.
    /// </summary>
    public interface IDocumentRange
    {
        IOfficeRange GetRange(int tagStartPosInDoc, int tagEndPosInDoc, Color tagColor, string tagText);

        TextOffsetMap GetTextOffsetMap();

        string GetText();

        int GetStart();

        int CachedStart { get; }
    }
}

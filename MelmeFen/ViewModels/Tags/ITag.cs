using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;

namespace MelmeFen.ViewModels.Tags
{
    /// <summary>
    /// A highlighted stretch of the document that can be the current edit.
    /// </summary>
    public interface ITag
    {
        IOfficeRange Range { get; }

        /// <summary>The cache that shows the tag; null for a tag made outside a cache.</summary>
        HighlightTagCache TagParent { get; }

        /// <summary>True while the tag's text was put back by an undo of its own replacement.</summary>
        bool IsInUndoState { get; }
    }
}

using MelmeFen.Office;

namespace MelmeFen.Realtime
{
    public interface IEditorDirtyChecker
    {
        /// <summary>Whether the text around the given range changed since the last call.</summary>
        bool IsDirty(IOfficeRange current);
    }
}

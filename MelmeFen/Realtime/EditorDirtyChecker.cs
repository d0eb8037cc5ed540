using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;

namespace MelmeFen.Realtime
{
    /// <summary>
    /// Tells whether the paragraph at the caret of a document window changed since it was last looked at.
    /// </summary>
    public class EditorDirtyChecker : IEditorDirtyChecker
    {
        private readonly IOverlaidWindow _window;
        private int _lastStart = -1;
        private string _lastText;

        public EditorDirtyChecker(IOverlaidWindow window)
        {
            _window = window;
        }

        public bool IsDirty(IOfficeRange current)
        {
            if (current == null || _window.IsDisposed)
            {
                return false;
            }

            var paragraph = current.GetParagraphRange();
            var start = paragraph.GetStart();
            var text = paragraph.GetText(false);
            var dirty = start != _lastStart || text != _lastText;
            _lastStart = start;
            _lastText = text;
            return dirty;
        }
    }
}

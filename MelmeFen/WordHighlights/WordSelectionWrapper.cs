/*
 * Builds a text position map for one Word window. The map covers either the window's current
 * selection or its document's whole content. The language filter, token and progress sink given at
 * construction act as fallbacks for each call. Every GetText call reads the selection again, so
 * the range follows the selection at the time of the call, not at construction.
 */
using System.Threading;
using ManagedOffice;
using MelmeFen.TextPositionMaps;
using MelmeFen.ViewModels.Interfaces;

namespace MelmeFen.WordHighlights
{
    /// <summary>
    /// The part of a Word document to analyse: the selection of a window, or the whole document.
    /// </summary>
    public class WordSelectionWrapper : ISelectionWrapper
    {
        private readonly ManagedWindow _window;
        private readonly LanguageFilter _languageFilter;
        private readonly CancellationToken _ct;
        private readonly IProgress _progress;
        private readonly SelectionMode _mode;

        public WordSelectionWrapper(ManagedWindow window, LanguageFilter languageFilter, CancellationToken ct, IProgress progress, SelectionMode mode)
        {
            _window = window;
            _languageFilter = languageFilter;
            _ct = ct;
            _progress = progress;
            _mode = mode;
        }

        /// <summary>
        /// An argument wins only when it is usable. A token that cannot be cancelled, such as
        /// default, falls back to the stored one, and a null progress falls back to the stored
        /// sink.
        /// </summary>
        public ITextPositionMap GetText(IProgress progress = null, CancellationToken ct = default, bool isCheckOnly = false)
        {
            if (!ct.CanBeCanceled)
            {
                ct = _ct;
            }
            progress ??= _progress;
            // The selection wrapper is disposed on leaving this block, after its Start and End
            // have been passed on. In whole-document mode its Document is still used to reach
            // Content, which gets its own using block.
            using (var selection = _window.Selection)
            {
                var document = selection.Document;
                if (_mode == SelectionMode.Selection)
                {
                    return new WordTextPositionMap(document, selection.Start, selection.End, ct, _languageFilter, progress);
                }
                using (var content = document.Content)
                {
                    return new WordTextPositionMap(document, content.Start, content.End, ct, _languageFilter, progress);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}

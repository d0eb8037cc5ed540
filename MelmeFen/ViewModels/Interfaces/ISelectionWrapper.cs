using System.Threading;

namespace MelmeFen.ViewModels.Interfaces
{
    /// <summary>
    /// The part of a document to analyse (the selection, or the whole document).
    /// </summary>
    public interface ISelectionWrapper : System.IDisposable
    {
        /// <summary>
        /// Reads the text with the map back to the document; the caller disposes it.
        /// </summary>
        ITextPositionMap GetText(IProgress progress, CancellationToken ct, bool isCheckOnly);
    }
}

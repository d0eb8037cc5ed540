using System;

namespace MelmeFen.Realtime
{
    /// <summary>
    /// A paragraph-like block of an editor's document, checked as one piece.
    /// </summary>
    public interface IDocumentBlock : IDisposable
    {
        event EventHandler Disposed;

        bool IsDisposed { get; }

        bool IsEmpty { get; }

        void GetEndpoints(out int start, out int end);

        void SetList(IDocumentList list);

        /// <summary>
        /// The text and formatting to send for checking.
        /// </summary>
        DocumentBlockInfo GetInfo();
    }
}

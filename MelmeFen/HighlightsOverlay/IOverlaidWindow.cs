using System;
using System.Drawing;
using ManagedOffice;
using MelmeFen.TexteditorInterfaces;
using PRITENOTextObjectModel;

namespace MelmeFen.HighlightsOverlay
{
    /// <summary>
    /// An editor's document window that highlights are drawn over.
    /// </summary>
    public interface IOverlaidWindow : IDisposable
    {
        event EventHandler Deactivated;

        event EventHandler Disposed;

        ManagedWindow Window { get; }

        ITextEditor TextEditor { get; }

        /// <summary>Runs work on the thread that owns the editor's text objects.</summary>
        ITaskRunner TextTaskRunner { get; }

        bool SupportsHighlights { get; }

        /// <summary>Whether positions of ranges can be read and compared (Word: yes).</summary>
        bool CanGetRangeEndpoints { get; }

        bool IsDisposed { get; }

        IntPtr GetHwnd();

        /// <summary>The window that shows the text (the page area inside the document window).</summary>
        IntPtr GetTextEditorHwnd();

        /// <summary>The full-page view (reading mode) window, or zero when that view is not open.</summary>
        IntPtr GetFullPageHwnd();

        IDocument GetDocument();

        /// <summary>The caret in screen pixels.</summary>
        Rectangle GetCaretPosition();

        /// <summary>Pixels per device-independent unit of the window's monitor.</summary>
        System.Windows.Vector GetScale();

        IntPtr GetDpiAwarenessContext();
    }
}

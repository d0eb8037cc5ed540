using System;
using System.Collections.Generic;
using System.Windows;

namespace MelmeFen.HighlightsOverlay
{
    /// <summary>
    /// The overlay of a document window; one per window, found again through the window.
    /// </summary>
    public abstract class HighlightOverlayBase : IDisposable
    {
        private static readonly Dictionary<IOverlaidWindow, HighlightOverlayBase> Overlays = new Dictionary<IOverlaidWindow, HighlightOverlayBase>();

        protected HighlightOverlayBase(IOverlaidWindow documentWindow)
        {
            DocumentWindow = documentWindow;
            lock (Overlays)
            {
                Overlays[documentWindow] = this;
            }
        }

        public IOverlaidWindow DocumentWindow { get; }

        /// <summary>The window the highlights are drawn in; null until the overlay is created.</summary>
        public abstract Window HighlightWindow { get; }

        public static HighlightOverlayBase FromDocumentWindow(IOverlaidWindow documentWindow)
        {
            lock (Overlays)
            {
                return documentWindow != null && Overlays.TryGetValue(documentWindow, out var overlay) ? overlay : null;
            }
        }

        public virtual void Dispose()
        {
            lock (Overlays)
            {
                if (FromDocumentWindow(DocumentWindow) == this)
                {
                    Overlays.Remove(DocumentWindow);
                }
            }
        }
    }
}

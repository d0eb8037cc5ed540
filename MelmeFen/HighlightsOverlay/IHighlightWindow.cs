using System.Windows;

namespace MelmeFen.HighlightsOverlay
{
    /// <summary>
    /// The window the highlights are drawn in.
    /// </summary>
    public interface IHighlightWindow
    {
        event DependencyPropertyChangedEventHandler ContentIsVisibleChanged;

        /// <summary>The highlights are shown (the overlay is neither hidden nor switched off).</summary>
        bool ContentIsVisible { get; }
    }
}

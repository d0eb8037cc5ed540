using System;
using System.Drawing;
using MelmeFen.HighlightsOverlay;
using PRITENOTextObjectModel;
using Rect = System.Windows.Rect;

namespace MelmeFen.Office
{
    /// <summary>
    /// A stretch of an Office document that carries a highlight: its text and endpoints, the way it is
    /// marked on screen, and where it is shown. Members that touch the document run on <see cref="TaskRunner"/>.
    /// </summary>
    public interface IOfficeRange : IDisposable
    {
        event EventHandler Disposed;

        bool IsDisposed { get; }

        ITaskRunner TaskRunner { get; }

        /// <summary>The editor's own range behind this one.</summary>
        IRange GetRange();

        /// <summary>The paragraph this range starts in.</summary>
        IOfficeRange GetParagraphRange();

        int GetStart();

        int GetEnd();

        string GetText(bool includeHidden);

        void SetText(string text, bool selectAfter = false);

        /// <summary>True when this range lies within <paramref name="other"/>.</summary>
        bool InRange(IOfficeRange other);

        /// <summary>True when the range's text differs from the text it was made over.</summary>
        bool HasChanged();

        /// <summary>True when endpoints can be read as document positions.</summary>
        bool CanGetEndpoints { get; }

        /// <summary>True when GetStart/GetEnd give positions that can be compared across ranges.</summary>
        bool CanGetDistanceBetweenEndpoints { get; }

        /// <summary>Where the range starts within its line or block, for ordering ranges that start together.</summary>
        int OffsetStart { get; }

        bool SupportsBoundingRectangles { get; }

        /// <summary>The rectangles the range covers on screen, one a line; null when not shown.</summary>
        RangePosition[] Positions { get; }

        RangeUnderlineStyle UnderlineStyle { get; set; }

        Color UnderlineColor { get; set; }

        RangeBackgroundStyle BackgroundStyle { get; set; }

        bool IsMarked { get; }

        void Mark();

        void UnMark();

        /// <summary>Shows the range as the current one.</summary>
        void MarkStrong();

        void MarkNotStrong();

        void SetInvisible(bool invisible);

        void ScrollIntoView();

        void Select();

        /// <summary>Acts as if the user clicked the range's highlight at the point of the window.</summary>
        void NotifyClicked(object sender, Point point, IOverlaidWindow window);
    }

    /// <summary>
    /// One on-screen rectangle of a range: relative to the overlay, and in screen coordinates.
    /// </summary>
    public class RangePosition
    {
        public RangePosition(Rect position, Rect absolutePosition)
        {
            Position = position;
            AbsolutePosition = absolutePosition;
        }

        public Rect Position { get; }

        public Rect AbsolutePosition { get; }
    }
}

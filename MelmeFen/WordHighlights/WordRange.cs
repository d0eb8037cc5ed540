using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using ManagedOffice;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Office;
using Microsoft.Office.Interop.Word;
using PRITENOTextObjectModel;
using Point = System.Drawing.Point;

namespace MelmeFen.WordHighlights
{
    /// <summary>
    /// A highlightable range of a Word document. The Word range is live: it moves with the edits of the document.
    /// </summary>
    public class WordRange : IOfficeRange
    {
        private readonly ManagedRange _range;
        private readonly string _text;
        private bool _isMarked;
        private bool _isStrong;
        private bool _invisible;

        /// <param name="range">The Word range.</param>
        /// <param name="duplicate">Keep a copy of the range (the caller keeps and disposes its own); else the range is taken over.</param>
        /// <param name="text">The text the range held when its tag was found; none: its current text.</param>
        public WordRange(ManagedRange range, bool duplicate = false, string text = null)
        {
            _range = duplicate ? range.Duplicate() : range;
            _text = string.IsNullOrEmpty(text) ? _range.Text : text;
        }

        public event EventHandler Disposed;

        /// <summary>The highlight was clicked (or a click was asked for) at a point of the document window.</summary>
        public event EventHandler<RangeClickedEventArgs> Clicked;

        /// <summary>The look of the highlight changed (marked, strong, colour, style).</summary>
        public event EventHandler HighlightChanged;

        public bool IsDisposed { get; private set; }

        public ITaskRunner TaskRunner => _range.TaskRunner;

        public RangeUnderlineStyle UnderlineStyle { get; set; } = RangeUnderlineStyle.WavyLine;

        public Color UnderlineColor { get; set; } = Color.Red;

        public RangeBackgroundStyle BackgroundStyle { get; set; }

        public bool IsMarked => _isMarked && !_invisible && !IsDisposed;

        /// <summary>The highlight of the current tag is drawn stronger.</summary>
        public bool IsStrong => _isStrong;

        /// <summary>Rectangles of the range's lines on the overlay, as last measured by the overlay (UpdatePositions).</summary>
        public RangePosition[] Positions { get; set; }

        public ManagedRange ManagedRange => _range;

        public int OffsetStart => _range.Start;

        public bool CanGetEndpoints => true;

        public bool CanGetDistanceBetweenEndpoints => true;

        public bool SupportsBoundingRectangles => true;

        public int GetStart() => _range.Start;

        public int GetEnd() => _range.End;

        public string GetText(bool includeHidden = false) => _range.Text ?? "";

        public void SetText(string text, bool selectAfter = false)
        {
            _range.Text = text;
            if (selectAfter)
            {
                _range.ManagedObject.Select();
            }
        }

        public IRange GetRange() => _range;

        public IOfficeRange GetParagraphRange()
        {
            var paragraph = _range.Duplicate();
            paragraph.Expand(WdUnits.wdParagraph);
            return new WordRange(paragraph);
        }

        public bool InRange(IOfficeRange other)
        {
            return other != null && !other.IsDisposed && GetStart() >= other.GetStart() && GetEnd() <= other.GetEnd();
        }

        /// <summary>The text of the range is no longer the text its tag was found in.</summary>
        public bool HasChanged() => IsDisposed || GetText() != _text;

        public void Mark()
        {
            SetMarked(true, _isStrong);
        }

        public void UnMark()
        {
            SetMarked(false, false);
        }

        public void MarkStrong()
        {
            SetMarked(_isMarked, true);
        }

        public void MarkNotStrong()
        {
            SetMarked(_isMarked, false);
        }

        public void SetInvisible(bool invisible)
        {
            _invisible = invisible;
            HighlightChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ScrollIntoView()
        {
            object start = true;
            _range.ManagedObject.Document.ActiveWindow?.ScrollIntoView(_range.ManagedObject, ref start);
        }

        /// <summary>
        /// Measures the range's lines through Word's window, word by word, one rectangle per line: AbsolutePosition in
        /// screen pixels, Position on the overlay whose top-left is at origin (screen pixels) with scale pixels per unit.
        /// A range off the screen has no positions.
        /// </summary>
        public void UpdatePositions(Window window, System.Windows.Point origin, System.Windows.Vector scale)
        {
            var lines = new List<System.Windows.Rect>();
            int start = _range.Start, end = _range.End;
            foreach (Range word in _range.ManagedObject.Words)
            {
                using (var part = new ManagedRange(word, true))
                {
                    part.ManagedObject.SetRange(Math.Max(part.Start, start), Math.Min(part.End, end));
                    int left, top, width, height;
                    try
                    {
                        window.GetPoint(out left, out top, out width, out height, part.ManagedObject);
                    }
                    catch (COMException)
                    {
                        // Word measures only what is on the screen: a part off it gets no rectangle.
                        continue;
                    }
                    var rect = new System.Windows.Rect(left, top, width, height);
                    if (lines.Count > 0 && lines[lines.Count - 1].Top == top)
                    {
                        lines[lines.Count - 1] = System.Windows.Rect.Union(lines[lines.Count - 1], rect);
                    }
                    else
                    {
                        lines.Add(rect);
                    }
                }
            }
            Positions = lines.Select(r => new RangePosition(
                new System.Windows.Rect((r.X - origin.X) / scale.X, (r.Y - origin.Y) / scale.Y, r.Width / scale.X, r.Height / scale.Y), r)).ToArray();
        }

        public void Select()
        {
            _range.ManagedObject.Select();
        }

        public void NotifyClicked(object sender, Point point, IOverlaidWindow window)
        {
            Clicked?.Invoke(sender ?? this, new RangeClickedEventArgs(point, window));
        }

        private void SetMarked(bool marked, bool strong)
        {
            if (_isMarked == marked && _isStrong == strong)
            {
                return;
            }
            _isMarked = marked;
            _isStrong = strong;
            HighlightChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            UnMark();
            IsDisposed = true;
            _range.Dispose();
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RangeClickedEventArgs : EventArgs
    {
        public RangeClickedEventArgs(Point point, IOverlaidWindow window)
        {
            Point = point;
            Window = window;
        }

        public Point Point { get; }

        public IOverlaidWindow Window { get; }
    }
}

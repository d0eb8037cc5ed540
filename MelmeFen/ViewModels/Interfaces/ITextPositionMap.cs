using System;
using System.Drawing;
using MelmeFen.Office;
using MelmeFen.Realtime.ApiClasses;

namespace MelmeFen.ViewModels.Interfaces
{
    /// <summary>
    /// Text read from a document, with the way back from text positions to document ranges.
    /// </summary>
    public interface ITextPositionMap : IDisposable
    {
        string Text { get; }

        /// <summary>The language most of the text is in (a culture name), or null.</summary>
        string PredominantLanguage { get; }

        ApiTextFormatting[] GetFormatting();

        /// <summary>
        /// A highlighted range over the text from <paramref name="start"/> to <paramref name="end"/>.
        /// </summary>
        IOfficeRange GetRange(ISelectionWrapper doc, int start, int end, Color color, string tagText, bool invisible, RangeUnderlineStyle underlineStyle);
    }
}

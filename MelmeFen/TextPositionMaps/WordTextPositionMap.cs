using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using ManagedOffice;
using MelmeFen.Office;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.WordHighlights;
using Microsoft.Office.Interop.Word;

namespace MelmeFen.TextPositionMaps
{
    /// <summary>
    /// The text of a stretch of a Word document, paragraph by paragraph, with the way back from a position in the
    /// text to a position in the document. Paragraph marks become line feeds. Each paragraph's place is taken from
    /// Word, so the text stays in step with the document even where Word's text and positions differ in length.
    /// Paragraphs keep Word's language: the filter may leave out those in another language than English.
    /// </summary>
    public class WordTextPositionMap : ITextPositionMap
    {
        private readonly ManagedDocument _document;
        private readonly List<Segment> _segments = new List<Segment>();
        private readonly List<ApiTextFormatting> _formatting = new List<ApiTextFormatting>();
        private readonly Dictionary<WdLanguageID, int> _languageLengths = new Dictionary<WdLanguageID, int>();

        public WordTextPositionMap(ManagedDocument document, int start, int end, CancellationToken ct,
            LanguageFilter languageFilter = LanguageFilter.None, IProgress progress = null)
        {
            _document = document;
            var text = new StringBuilder();
            using (var span = document.Range(start, end))
            using (var paragraphs = span.Paragraphs)
            {
                foreach (var paragraph in paragraphs)
                {
                    ct.ThrowIfCancellationRequested();
                    using (paragraph)
                    using (var range = paragraph.Range)
                    {
                        var docStart = Math.Max(range.Start, start);
                        var docEnd = Math.Min(range.End, end);
                        progress?.UpdateStatus(null, 0, 100.0 * (docEnd - start) / Math.Max(1, end - start));
                        var language = range.ManagedObject.LanguageID;
                        if (docEnd <= docStart || (languageFilter == LanguageFilter.CheckOnlyEnglish && IsOtherThanEnglish(language)))
                        {
                            continue;
                        }
                        var paragraphText = range.Text.Substring(docStart - range.Start, Math.Min(docEnd - docStart, range.Text.Length - (docStart - range.Start)));
                        var body = paragraphText.TrimEnd('\r');
                        _languageLengths[language] = (_languageLengths.TryGetValue(language, out var length) ? length : 0) + body.Length;
                        _segments.Add(new Segment(text.Length, docStart, body.Length));
                        _formatting.Add(new ApiTextFormatting { Start = text.Length, End = text.Length + body.Length, FormattingType = ApiFormattingTypeEnum.Paragraph });
                        text.Append(body);
                        if (body.Length < paragraphText.Length)
                        {
                            text.Append('\n');
                        }
                    }
                }
            }
            Text = text.ToString();
        }

        public string Text { get; }

        /// <summary>The Word language id (as text, e.g. "2057") of most of the text's characters; null when unknown.</summary>
        public string PredominantLanguage => _languageLengths.Where(x => x.Key != WdLanguageID.wdUndefined)
            .OrderByDescending(x => x.Value).Select(x => ((int)x.Key).ToString()).FirstOrDefault();

        /// <summary>One language, known, and not English (a mix of languages, or none, counts as English).</summary>
        private static bool IsOtherThanEnglish(WdLanguageID language)
        {
            var primary = (int)language & 0x3FF;
            return language != WdLanguageID.wdUndefined && primary != 0 && primary != 9;
        }

        public ApiTextFormatting[] GetFormatting() => _formatting.ToArray();

        /// <summary>The document position of a position in the text (the end of a paragraph maps to its mark).</summary>
        public int GetDocumentPosition(int position)
        {
            var segment = _segments.LastOrDefault(x => x.TextStart <= position) ?? _segments.FirstOrDefault();
            if (segment == null)
            {
                return 0;
            }
            return segment.DocStart + Math.Min(Math.Max(position - segment.TextStart, 0), segment.Length);
        }

        /// <summary>The range of [start, end) of the text.</summary>
        public IOfficeRange GetRange(ISelectionWrapper doc, int start, int end, Color color, string tagText, bool invisible, RangeUnderlineStyle underlineStyle)
        {
            var docStart = GetDocumentPosition(start);
            var docEnd = Math.Max(docStart, GetDocumentPosition(end));
            var range = new WordRange(_document.Range(docStart, docEnd), false, tagText)
            {
                UnderlineColor = color,
                UnderlineStyle = underlineStyle
            };
            range.SetInvisible(invisible);
            return range;
        }

        public void Dispose()
        {
        }

        private sealed class Segment
        {
            public Segment(int textStart, int docStart, int length)
            {
                TextStart = textStart;
                DocStart = docStart;
                Length = length;
            }

            public int TextStart { get; }

            public int DocStart { get; }

            public int Length { get; }
        }
    }
}

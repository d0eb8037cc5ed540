using System;
using System.Drawing;
using ManagedOffice;
using MelmeFen.Office;
using MelmeFen.Realtime;
using MelmeFen.Realtime.ApiClasses;
using MelmeFen.ViewModels.Interfaces;

namespace MelmeFen.WordHighlights
{
    /// <summary>
    /// A paragraph of a Word document as a block of the realtime checker, and the range its tags are shown in.
    /// Its text is the paragraph's text without the paragraph mark; tag positions count in it.
    /// </summary>
    internal class WordParagraphBlock : IDocumentBlock, IDocumentRange
    {
        private readonly ManagedRange _range;
        private IDocumentList _list;

        public WordParagraphBlock(ManagedRange range)
        {
            _range = range;
            CachedStart = range.Start;
        }

        public event EventHandler Disposed;

        public bool IsDisposed { get; private set; }

        public bool IsEmpty => string.IsNullOrWhiteSpace(GetText());

        public int CachedStart { get; private set; }

        internal ManagedRange Range => _range;

        public void GetEndpoints(out int start, out int end)
        {
            start = _range.Start;
            end = _range.End;
        }

        public void SetList(IDocumentList list)
        {
            _list = list;
        }

        public DocumentBlockInfo GetInfo()
        {
            var text = GetText();
            var formatting = new[]
            {
                new ApiTextFormatting { Start = 0, End = text.Length, FormattingType = ApiFormattingTypeEnum.Paragraph }
            };
            return new DocumentBlockInfo(text, formatting);
        }

        public string GetText()
        {
            var text = _range.Text ?? "";
            return text.EndsWith("\r") ? text.Substring(0, text.Length - 1) : text;
        }

        public int GetStart()
        {
            CachedStart = _range.Start;
            return CachedStart;
        }

        public TextOffsetMap GetTextOffsetMap() => new TextOffsetMap(GetText());

        /// <summary>The range of a tag whose first and last characters (inclusive) are given in the block's text.</summary>
        public IOfficeRange GetRange(int tagStartPosInDoc, int tagEndPosInDoc, Color tagColor, string tagText)
        {
            var start = GetStart();
            var range = _range.Duplicate();
            range.End = start + tagEndPosInDoc + 1;
            range.Start = start + tagStartPosInDoc;
            return new WordRange(range, false, tagText)
            {
                UnderlineColor = tagColor,
                UnderlineStyle = RangeUnderlineStyle.WavyLine
            };
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            _range.Dispose();
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}

// Stand-in for the host: Word's Range and Selection over a WordDocument, and the collections that list
// a document's paragraphs, words, sentences and characters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;

namespace HostStandIns.Word
{
    public class WordRange : TextSpan, Range
    {
        public WordRange(WordDocument document, int start, int end) : base(document, start, end) { }

        public Range Duplicate => new WordRange(Doc, S, E);

        public void Select() => Doc.SelectionForBookmarks?.SetRange(S, E);
    }

    public class WordSelection : TextSpan, Selection
    {
        public WordSelection(WordWindow window) : base((WordDocument)window.Document, 0, 0) => Window = window;

        public WordWindow Window { get; }

        protected override void OnMoved() => Doc.App.OnWindowSelectionChange(this);

        public WdSelectionType Type => S == E ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal;

        public Range Range => new WordRange(Doc, S, E);

        /// <summary>Setting the text replaces the selection and selects the new text.</summary>
        public override string Text { get => base.Text; set => Doc.Replace(this, S, E, value); }

        public void TypeText(string Text)
        {
            Doc.Replace(this, S, E, Text);
            S = E;
        }

        public void TypeBackspace()
        {
            if (S != E) Doc.Replace(this, S, E, "");
            else if (S > 0) Doc.Replace(this, S - 1, S, "");
        }

        /// <summary>Inserts the file's text at the selection (HTML is turned into plain paragraphs, ending with a
        /// paragraph mark) and leaves the selection collapsed after it.</summary>
        public void InsertFile(string FileName, ref object Range, ref object ConfirmConversions, ref object Link, ref object Attachment)
        {
            // Range, ConfirmConversions, Link and Attachment are ignored, and the file is always
            // read as text. Word can insert just a named bookmark range, and it converts other
            // file formats and keeps their formatting.
            var content = File.ReadAllText(FileName);
            if (Regex.IsMatch(content, @"<\s*(html|body|p|div|br)\b", RegexOptions.IgnoreCase))
            {
                content = Regex.Replace(content, @"<(head|script|style)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                content = Regex.Replace(content, @"\s+", " ");
                content = Regex.Replace(content, @"<\s*br\s*/?>|</\s*(p|div|li|h[1-6]|tr)\s*>", "\r", RegexOptions.IgnoreCase);
                content = WebUtility.HtmlDecode(Regex.Replace(content, "<[^>]*>", ""));
                content = Regex.Replace(content, @" *\r *", "\r").Trim(' ');
                if (!content.EndsWith("\r")) content += "\r";
            }
            Doc.Replace(this, S, E, content);
            S = E;
        }
    }

    /// <summary>Words, sentences or characters of a range, as ranges (1-based like Word).</summary>
    public class RangeList : Words, Sentences, Characters
    {
        private readonly List<Range> _items;

        public RangeList(WordDocument document, WdUnits unit, int start, int end)
        {
            _items = document.UnitsIn(unit, start, end).Select(u => (Range)new WordRange(document, u.s, u.e)).ToList();
        }

        public int Count => _items.Count;
        public Range First => _items.FirstOrDefault();
        public Range Last => _items.LastOrDefault();
        public Range this[int Index] => _items[Index - 1];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class ParagraphList : Paragraphs
    {
        private readonly List<Paragraph> _items;

        public ParagraphList(WordDocument document, int start, int end)
        {
            _items = document.UnitsIn(WdUnits.wdParagraph, start, end).Select(u => (Paragraph)new WordParagraph(document, u.s, u.e)).ToList();
        }

        public int Count => _items.Count;
        public Paragraph First => _items.FirstOrDefault();
        public Paragraph Last => _items.LastOrDefault();
        public Paragraph this[int Index] => _items[Index - 1];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class WordParagraph : Paragraph
    {
        private readonly WordRange _range;

        public WordParagraph(WordDocument document, int start, int end) => _range = new WordRange(document, start, end);

        public Range Range => _range.Duplicate;
        public object Style { get => _range.Style; set => _range.Style = value; }

        public Paragraph Next(ref object Count) => Neighbour(Args.Int(Count, 1));
        public Paragraph Previous(ref object Count) => Neighbour(-Args.Int(Count, 1));

        private Paragraph Neighbour(int offset)
        {
            var units = _range.Doc.Units(WdUnits.wdParagraph);
            var i = _range.Doc.UnitAt(units, _range.S) + offset;
            return i < 0 || i >= units.Count ? null : new WordParagraph(_range.Doc, units[i].s, units[i].e);
        }
    }
}

// Stand-in for the host: Word bookmarks — user bookmarks that follow edits, and the predefined ones
// ("\Para", "\Sentence", "\Sel", "\Doc", "\StartOfDoc", "\EndOfDoc", "\Char", "\Line") computed from the selection when read.
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace HostStandIns.Word
{
    public class WordBookmarks : Bookmarks
    {
        private readonly WordDocument _doc;

        public WordBookmarks(WordDocument document) => _doc = document;

        public int Count => _doc.UserBookmarks.Count;

        public Bookmark this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    if (PredefinedBookmark.Names.Contains(name.ToLowerInvariant())) return new PredefinedBookmark(_doc, name);
                    return _doc.UserBookmarks.FirstOrDefault(b => string.Equals(b.Name, name, System.StringComparison.OrdinalIgnoreCase))
                           ?? throw new COMException("The requested member of the collection does not exist.");
                }
                var i = Args.Int(Index, 1);
                if (i < 1 || i > _doc.UserBookmarks.Count) throw new COMException("The requested member of the collection does not exist.");
                return _doc.UserBookmarks[i - 1];
            }
        }

        public bool Exists(string Name) => PredefinedBookmark.Names.Contains(Name.ToLowerInvariant()) || _doc.UserBookmarks.Any(b => string.Equals(b.Name, Name, System.StringComparison.OrdinalIgnoreCase));

        public Bookmark Add(string Name, ref object Range)
        {
            var range = Range as Range ?? _doc.SelectionForBookmarks?.Range ?? _doc.Content;
            _doc.UserBookmarks.RemoveAll(b => string.Equals(b.Name, Name, System.StringComparison.OrdinalIgnoreCase));
            var bookmark = new WordBookmark(_doc, Name, range.Start, range.End);
            _doc.UserBookmarks.Add(bookmark);
            return bookmark;
        }

        public IEnumerator GetEnumerator() => _doc.UserBookmarks.ToList().GetEnumerator();
    }

    public class WordBookmark : TextSpan, Bookmark
    {
        public WordBookmark(WordDocument document, string name, int start, int end) : base(document, start, end) => Name = name;

        public string Name { get; }
        public bool Empty => S == E;
        public Range Range => new WordRange(Doc, S, E);

        public void Delete()
        {
            Doc.UserBookmarks.Remove(this);
            Doc.Untrack(this);
        }
    }

    public class PredefinedBookmark : Bookmark
    {
        internal static readonly string[] Names = { @"\para", @"\sentence", @"\sel", @"\doc", @"\startofdoc", @"\endofdoc", @"\char", @"\line" };
        private readonly WordDocument _doc;

        public PredefinedBookmark(WordDocument document, string name)
        {
            _doc = document;
            Name = name;
        }

        public string Name { get; }
        public int Start { get => Span().s; set { } }
        public int End { get => Span().e; set { } }
        public bool Empty => Start == End;
        public Range Range { get { var (s, e) = Span(); return new WordRange(_doc, s, e); } }
        public void Delete() { }

        private (int s, int e) Span()
        {
            var sel = _doc.SelectionForBookmarks;
            int s = sel?.S ?? 0, e = sel?.E ?? 0, n = _doc.Length;
            switch (Name.ToLowerInvariant())
            {
                case @"\sel": return (s, e);
                case @"\doc": return (0, n);
                case @"\startofdoc": return (0, 0);
                case @"\endofdoc": return (n, n);
                case @"\char": return (s, System.Math.Min(s + 1, n));
                case @"\sentence": return Unit(WdUnits.wdSentence, s);
                // "\line" falls through to this branch too, so it gives the paragraph at the
                // selection, whereas Word's \Line bookmark is the line that holds the selection.
                default: return Unit(WdUnits.wdParagraph, s);
            }
        }

        private (int s, int e) Unit(WdUnits unit, int position)
        {
            var units = _doc.Units(unit);
            return units[_doc.UnitAt(units, position)];
        }
    }
}

// Stand-in for the host: what a Word range and the Word selection share — a live [Start, End) span of a
// WordDocument with Word's unit moves (character, word, sentence, paragraph, story).
using System;
using System.Linq;
using Microsoft.Office.Interop.Word;

namespace HostStandIns.Word
{
    public abstract class TextSpan
    {
        internal int S, E;

        protected TextSpan(WordDocument document, int start, int end)
        {
            Doc = document;
            S = document.Clamp(start);
            E = Math.Max(S, document.Clamp(end));
            document.Track(this);
        }

        internal WordDocument Doc { get; }

        protected virtual void OnMoved() { }

        private void Set(int start, int end)
        {
            S = Doc.Clamp(start);
            E = Math.Max(S, Doc.Clamp(end));
            OnMoved();
        }

        public int Start { get => S; set => Set(value, Math.Max(value, E)); }
        public int End { get => E; set => Set(Math.Min(S, value), value); }
        public virtual string Text { get => Doc.TextOf(S, E); set => Doc.Replace(this, S, E, value); }
        public Document Document => Doc;
        public Application Application => Doc.App;
        /// <summary>
        /// Always the main text story in this stub, whereas Word reports the story the range lies
        /// in, such as a header, footnote or comment.
        /// </summary>
        public WdStoryType StoryType => WdStoryType.wdMainTextStory;
        public RangeInformation Information => new SpanInformation(this);
        public object this[WdInformation Type] => Information[Type];
        public Paragraphs Paragraphs => new ParagraphList(Doc, S, E);
        public Words Words => new RangeList(Doc, WdUnits.wdWord, S, E);
        public Sentences Sentences => new RangeList(Doc, WdUnits.wdSentence, S, E);
        public Characters Characters => new RangeList(Doc, WdUnits.wdCharacter, S, E);
        public Tables Tables => new NoTables();

        public object Style
        {
            get => new WordStyle(Doc.GetParagraphStyle(Doc.ParagraphIndexAt(S)));
            set
            {
                var name = WordStyles.NameOf(value);
                foreach (var p in Doc.UnitsIn(WdUnits.wdParagraph, S, E))
                    Doc.SetParagraphStyle(Doc.ParagraphIndexAt(p.s), name);
            }
        }

        /// <summary>The language of the span's characters; wdUndefined when they differ.</summary>
        public WdLanguageID LanguageID
        {
            get
            {
                var ids = Enumerable.Range(S, Math.Max(1, E - S)).Select(Doc.LanguageAt).Distinct().ToList();
                return ids.Count == 1 ? ids[0] : WdLanguageID.wdUndefined;
            }
            set => Doc.Languages.Add((new WordRange(Doc, S, E), value));
        }

        public void SetRange(int Start, int End) => Set(Start, End);

        public void Collapse(ref object Direction)
        {
            if (Args.Int(Direction, (int)WdCollapseDirection.wdCollapseStart) == (int)WdCollapseDirection.wdCollapseEnd) Set(E, E);
            else Set(S, S);
        }

        public int Expand(ref object Unit)
        {
            var units = Doc.Units(UnitOf(Unit));
            var s = units[Doc.UnitAt(units, S)].s;
            var e = units[Doc.UnitAt(units, E > S ? E - 1 : S)].e;
            var added = (e - s) - (E - S);
            Set(s, e);
            return added;
        }

        public int StartOf(ref object Unit, ref object Extend)
        {
            var units = Doc.Units(UnitOf(Unit));
            var p = units[Doc.UnitAt(units, S)].s;
            var moved = p - S;
            if (Args.Int(Extend, 0) == (int)WdMovementType.wdExtend) Set(p, E); else Set(p, p);
            return moved;
        }

        public int EndOf(ref object Unit, ref object Extend)
        {
            var units = Doc.Units(UnitOf(Unit));
            var p = units[Doc.UnitAt(units, E > S ? E - 1 : E)].e;
            var moved = p - E;
            if (Args.Int(Extend, 0) == (int)WdMovementType.wdExtend) Set(S, p); else Set(p, p);
            return moved;
        }

        public int MoveStart(ref object Unit, ref object Count)
        {
            var moved = Step(UnitOf(Unit), S, Args.Int(Count, 1), out var p);
            Set(p, Math.Max(p, E));
            return moved;
        }

        public int MoveEnd(ref object Unit, ref object Count)
        {
            var moved = Step(UnitOf(Unit), E, Args.Int(Count, 1), out var p);
            Set(Math.Min(S, p), p);
            return moved;
        }

        /// <summary>Collapses (which counts as one unit when the span is not empty) and moves by count units.</summary>
        public int Move(ref object Unit, ref object Count)
        {
            var count = Args.Int(Count, 1);
            if (count == 0) return 0;
            var sign = Math.Sign(count);
            var from = count > 0 ? E : S;
            var collapsed = S != E ? sign : 0;
            var moved = Step(UnitOf(Unit), from, count - collapsed, out var p);
            Set(p, p);
            return moved + collapsed;
        }

        public int MoveWhile(ref object Cset, ref object Count)
        {
            var count = Args.Int(Count, 1073741823);
            var moved = Skip(Args.Str(Cset) ?? "", count > 0 ? E : S, count, out var p);
            Set(p, p);
            return moved;
        }

        public int MoveStartWhile(ref object Cset, ref object Count)
        {
            var moved = Skip(Args.Str(Cset) ?? "", S, Args.Int(Count, 1073741823), out var p);
            Set(p, Math.Max(p, E));
            return moved;
        }

        public int MoveEndWhile(ref object Cset, ref object Count)
        {
            var moved = Skip(Args.Str(Cset) ?? "", E, Args.Int(Count, 1073741823), out var p);
            Set(Math.Min(S, p), p);
            return moved;
        }

        public Range Next(ref object Unit, ref object Count)
        {
            var units = Doc.Units(UnitOf(Unit));
            var first = units.FindIndex(u => u.s >= E);
            var i = first + Args.Int(Count, 1) - 1;
            return first < 0 || i >= units.Count ? null : new WordRange(Doc, units[i].s, units[i].e);
        }

        public Range Previous(ref object Unit, ref object Count)
        {
            var units = Doc.Units(UnitOf(Unit));
            var i = units.FindLastIndex(u => u.s < S) - (Args.Int(Count, 1) - 1);
            return i < 0 ? null : new WordRange(Doc, units[i].s, units[i].e);
        }

        /// <summary>Deletes the span when it is not empty (one unit), else count units after (or before) it.
        /// The last paragraph mark of the document stays.</summary>
        public int Delete(ref object Unit, ref object Count)
        {
            if (S != E)
            {
                Doc.Replace(this, S, Math.Min(E, Doc.Length - 1), "");
                return 1;
            }
            var moved = Step(UnitOf(Unit), S, Args.Int(Count, 1), out var p);
            if (moved == 0) return 0;
            Doc.Replace(this, Math.Min(S, p), Math.Min(Math.Max(S, p), Doc.Length - 1), "");
            return Math.Abs(moved);
        }

        public void InsertBefore(string Text)
        {
            int s = S, e = E;
            Doc.Replace(null, s, s, Text);
            S = s;
            E = Doc.Clamp(e + WordDocument.Normalize(Text ?? "").Length);
        }

        public void InsertAfter(string Text)
        {
            int s = S, e = E;
            Doc.Replace(null, e, e, Text);
            S = s;
            E = Doc.Clamp(e + WordDocument.Normalize(Text ?? "").Length);
        }

        public bool InRange(Range Range) => Range.Document == Document && S >= Range.Start && E <= Range.End;

        public bool IsEqual(Range Range) => Range.Document == Document && S == Range.Start && E == Range.End;

        internal static WdUnits UnitOf(object unit) => (WdUnits)Args.Int(unit, (int)WdUnits.wdCharacter);

        /// <summary>Moves position from by count unit boundaries; returns the units moved (signed).</summary>
        internal int Step(WdUnits unit, int from, int count, out int position)
        {
            position = from;
            if (unit == WdUnits.wdCharacter)
            {
                position = Doc.Clamp(from + count);
                return position - from;
            }
            var bounds = Doc.Units(unit).Select(u => u.s).Concat(new[] { Doc.Length }).ToList();
            var moved = 0;
            while (moved != count)
            {
                var p = position;
                var next = count > 0 ? bounds.Where(b => b > p).DefaultIfEmpty(-1).Min() : bounds.Where(b => b < p).DefaultIfEmpty(-1).Max();
                if (next < 0) break;
                position = next;
                moved += Math.Sign(count);
            }
            return moved;
        }

        private int Skip(string cset, int from, int count, out int position)
        {
            var t = Doc.Text;
            position = from;
            var moved = 0;
            if (count > 0)
                while (moved < count && position < t.Length && cset.IndexOf(t[position]) >= 0) { position++; moved++; }
            else
                while (moved < -count && position > 0 && cset.IndexOf(t[position - 1]) >= 0) { position--; moved++; }
            return count > 0 ? moved : -moved;
        }

        private sealed class SpanInformation : RangeInformation
        {
            private readonly TextSpan _span;
            public SpanInformation(TextSpan span) => _span = span;

            /// <summary>No page layout here: every paragraph is one line on page 1.</summary>
            public dynamic this[WdInformation Type]
            {
                get
                {
                    var paragraph = _span.Doc.ParagraphIndexAt(_span.S);
                    switch (Type)
                    {
                        case WdInformation.wdFirstCharacterLineNumber: return paragraph + 1;
                        // Counts from the last paragraph mark before S, since a paragraph never
                        // wraps here, while Word counts from the start of the wrapped line. For
                        // the text ab, a paragraph mark, cd, and S = 4, the mark is at 2, so the
                        // column is 4 - 3 + 1 = 2.
                        case WdInformation.wdFirstCharacterColumnNumber: return _span.S - (_span.S == 0 ? 0 : _span.Doc.Text.LastIndexOf('\r', _span.S - 1) + 1) + 1;
                        // Always false, where Word gives true inside a table.
                        case WdInformation.wdWithInTable: return false;
                        // Every other information type gives 1 here, including page counts and
                        // positions on the page, which Word computes from its layout.
                        default: return 1;
                    }
                }
            }
        }
    }
}

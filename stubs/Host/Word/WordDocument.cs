// Stand-in for the host: an in-memory Word document that holds real text (paragraphs end with '\r', as in Word),
// keeps every range, selection and bookmark on it up to date when the text changes, and knows paragraph styles,
// the languages set on its text and where its lines break in the stand-in's plain fixed layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace HostStandIns.Word
{
    public class WordDocument : Document
    {
        private string _text;
        private readonly List<string> _paragraphStyles = new List<string>();
        private readonly List<WeakReference<TextSpan>> _spans = new List<WeakReference<TextSpan>>();
        private readonly Dictionary<WdUnits, List<(int s, int e)>> _units = new Dictionary<WdUnits, List<(int s, int e)>>();
        internal readonly List<WordBookmark> UserBookmarks = new List<WordBookmark>();
        internal readonly List<WordWindow> OwnWindows = new List<WordWindow>();
        /// <summary>Languages set on ranges; the ranges are live, so they follow the edits.</summary>
        internal readonly List<(TextSpan span, WdLanguageID id)> Languages = new List<(TextSpan span, WdLanguageID id)>();

        public WordDocument(WordApplication application, string text, string fullName, bool readOnly = false)
        {
            App = application;
            FullName = fullName;
            ReadOnly = readOnly;
            _text = Normalize(text ?? "");
            if (!_text.EndsWith("\r")) _text += "\r";
            _paragraphStyles.AddRange(Enumerable.Repeat(WordStyles.NormalName, _text.Count(c => c == '\r')));
            Saved = true;
        }

        public WordApplication App { get; }
        /// <summary>The whole text of the document, paragraphs separated by '\r'.</summary>
        public string Text => _text;
        public int Length => _text.Length;

        public Application Application => App;
        public string FullName { get; set; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public string Path => System.IO.Path.GetDirectoryName(FullName) ?? "";
        public bool ReadOnly { get; set; }
        public bool Saved { get; set; }
        public Range Content => new WordRange(this, 0, _text.Length);
        public Range Range(ref object Start, ref object End) => new WordRange(this, Args.Int(Start, 0), Args.Int(End, _text.Length));
        public Paragraphs Paragraphs => new ParagraphList(this, 0, _text.Length);
        public Words Words => new RangeList(this, WdUnits.wdWord, 0, _text.Length);
        public Sentences Sentences => new RangeList(this, WdUnits.wdSentence, 0, _text.Length);
        public Characters Characters => new RangeList(this, WdUnits.wdCharacter, 0, _text.Length);
        public Bookmarks Bookmarks => new WordBookmarks(this);
        public Styles Styles => new WordStyles();
        /// <summary>
        /// Always an empty table list whose Count is 0, whatever the text holds, whereas Word lists
        /// the tables the document contains.
        /// </summary>
        public Tables Tables => new NoTables();
        public Window ActiveWindow => App.ActiveWindowOf(this);
        public Microsoft.Office.Interop.Word.Windows Windows => new WindowList(OwnWindows);
        public void Activate() => App.ActivateWindow(OwnWindows.FirstOrDefault());

        public void Save()
        {
            bool saveAsUI = false, cancel = false;
            App.OnDocumentBeforeSave(this, ref saveAsUI, ref cancel);
            if (cancel) return;
            // Only the plain text is written, with each paragraph mark as "\r\n". Nothing is
            // written for a path that is not rooted or a read-only document, yet Saved still
            // becomes true. Word writes the whole document in its file format.
            if (System.IO.Path.IsPathRooted(FullName ?? "") && !ReadOnly)
                File.WriteAllText(FullName, _text.Replace("\r", "\r\n"));
            Saved = true;
        }

        /// <summary>
        /// SaveChanges, OriginalFormat and RouteDocument are all ignored, whereas in Word,
        /// SaveChanges decides whether pending changes are saved, discarded or prompted for.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => App.CloseDocument(this);

        internal WordSelection SelectionForBookmarks => ((WordWindow)ActiveWindow ?? OwnWindows.FirstOrDefault())?.WordSelection;

        internal int Clamp(int p) => Math.Max(0, Math.Min(p, _text.Length));

        internal string TextOf(int start, int end) => _text.Substring(start, end - start);

        internal void Track(TextSpan span) => _spans.Add(new WeakReference<TextSpan>(span));

        internal void Untrack(TextSpan span) => _spans.RemoveAll(w => !w.TryGetTarget(out var s) || s == span);

        /// <summary>Replaces [start, end) by text. Every other live range keeps its place: positions after the
        /// change move by the change in length, positions inside the replaced text go to its start, and a range
        /// ending where text is inserted does not grow. The owner range (if any) covers the new text.</summary>
        internal void Replace(TextSpan owner, int start, int end, string text)
        {
            start = Clamp(start);
            end = Math.Max(start, Clamp(end));
            text = Normalize(text ?? "");
            var old = TextOf(start, end);
            var paragraph = Math.Min(_text.Take(start).Count(c => c == '\r'), _paragraphStyles.Count - 1);
            var style = _paragraphStyles[paragraph];
            _text = _text.Substring(0, start) + text + _text.Substring(end);
            if (!_text.EndsWith("\r")) _text += "\r";
            _paragraphStyles.RemoveRange(paragraph, Math.Min(old.Count(c => c == '\r'), _paragraphStyles.Count - paragraph));
            _paragraphStyles.InsertRange(paragraph, Enumerable.Repeat(style, text.Count(c => c == '\r')));
            var marks = _text.Count(c => c == '\r');
            while (_paragraphStyles.Count < marks) _paragraphStyles.Add(style);
            if (_paragraphStyles.Count > marks) _paragraphStyles.RemoveRange(marks, _paragraphStyles.Count - marks);
            _units.Clear();

            var delta = text.Length - (end - start);
            _spans.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var weak in _spans)
            {
                if (!weak.TryGetTarget(out var span) || span == owner) continue;
                var s = span.S < start ? span.S : span.S >= end ? span.S + delta : start;
                var e = span.E < start || (span.E == start && start == end) ? span.E : span.E >= end ? span.E + delta : start;
                span.S = Clamp(s);
                span.E = Math.Max(span.S, Clamp(e));
            }
            if (owner != null)
            {
                owner.S = start;
                owner.E = Clamp(start + text.Length);
            }
            Saved = false;
        }

        /// <summary>The language of the character at p: the last one set over it, else English (US).</summary>
        internal WdLanguageID LanguageAt(int p)
        {
            var set = Languages.FindLastIndex(l => l.span.S <= p && p < l.span.E);
            return set < 0 ? WdLanguageID.wdEnglishUS : Languages[set].id;
        }

        /// <summary>Where the lines start: a paragraph starts a line, and a line breaks after the last space that keeps it
        /// within charsPerLine characters (within a longer word, after charsPerLine characters).</summary>
        internal List<int> LineStarts(int charsPerLine)
        {
            var starts = new List<int> { 0 };
            for (int i = 0, lineStart = 0; i < _text.Length; i++)
            {
                if (_text[i] == '\r')
                {
                    if (i + 1 < _text.Length) starts.Add(lineStart = i + 1);
                }
                else if (i - lineStart >= charsPerLine)
                {
                    var space = _text.LastIndexOf(' ', i - 1, i - lineStart);
                    starts.Add(lineStart = space > lineStart ? space + 1 : i);
                }
            }
            return starts;
        }

        internal static string Normalize(string text) => text.Replace("\r\n", "\r").Replace('\n', '\r');

        internal int ParagraphIndexAt(int position) => Math.Min(_text.Take(Clamp(position)).Count(c => c == '\r'), _paragraphStyles.Count - 1);

        internal string GetParagraphStyle(int index) => _paragraphStyles[index];

        internal void SetParagraphStyle(int index, string name) => _paragraphStyles[index] = name;

        /// <summary>The document cut into consecutive units (characters, words, sentences, paragraphs, the story).</summary>
        internal List<(int s, int e)> Units(WdUnits unit)
        {
            if (_units.TryGetValue(unit, out var cached)) return cached;
            var t = _text;
            var n = t.Length;
            var list = new List<(int s, int e)>();
            var i = 0;
            switch (unit)
            {
                case WdUnits.wdCharacter:
                    for (; i < n; i++) list.Add((i, i + 1));
                    break;
                case WdUnits.wdStory:
                    list.Add((0, n));
                    break;
                case WdUnits.wdWord:
                    while (i < n)
                    {
                        var s = i;
                        var c = t[i];
                        if (c == '\r') i++;
                        else if (IsWordChar(c))
                        {
                            while (i < n && (IsWordChar(t[i]) || ((t[i] == '\'' || t[i] == '\u2019') && i + 1 < n && IsWordChar(t[i + 1])))) i++;
                            i = SkipSpaces(t, i);
                        }
                        else i = SkipSpaces(t, i + (IsSpace(c) ? 0 : 1));
                        list.Add((s, i));
                    }
                    break;
                case WdUnits.wdSentence:
                    while (i < n)
                    {
                        var s = i;
                        while (i < n && t[i] != '\r' && ".!?".IndexOf(t[i]) < 0) i++;
                        if (i < n && t[i] != '\r')
                        {
                            while (i < n && ".!?\"')\u201D\u2019".IndexOf(t[i]) >= 0) i++;
                            i = SkipSpaces(t, i);
                        }
                        if (i < n && t[i] == '\r') i++;
                        list.Add((s, i));
                    }
                    break;
                default:
                    while (i < n)
                    {
                        var j = t.IndexOf('\r', i);
                        var e = j < 0 ? n : j + 1;
                        list.Add((i, e));
                        i = e;
                    }
                    break;
            }
            _units[unit] = list;
            return list;
        }

        /// <summary>Index of the unit that holds position p (the last unit for the end of the document).</summary>
        internal int UnitAt(List<(int s, int e)> units, int p)
        {
            for (var i = 0; i < units.Count; i++)
                if (p < units[i].e) return i;
            return units.Count - 1;
        }

        internal IEnumerable<(int s, int e)> UnitsIn(WdUnits unit, int start, int end)
        {
            var units = Units(unit);
            if (start == end) return new[] { units[UnitAt(units, start)] };
            return units.Where(u => u.s < end && u.e > start);
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
        private static bool IsSpace(char c) => c == ' ' || c == '\t' || c == '\u00A0';
        private static int SkipSpaces(string t, int i)
        {
            while (i < t.Length && IsSpace(t[i])) i++;
            return i;
        }
    }

    internal static class Args
    {
        public static int Int(object value, int missing) => value == null || value is System.Reflection.Missing ? missing : Convert.ToInt32(value);
        public static string Str(object value) => value == null || value is System.Reflection.Missing ? null : value.ToString();
    }

    public class NoTables : Tables
    {
        public int Count => 0;
        public IEnumerator GetEnumerator() => Enumerable.Empty<object>().GetEnumerator();
    }
}

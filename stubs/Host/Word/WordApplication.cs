// Stand-in for the host: the Word application — its documents, their windows and selections, the styles and
// templates the add-in touches, and the application events, raised when the stand-in's documents are opened,
// activated, saved or closed and when a selection moves. A window measures ranges on the screen in a plain fixed
// layout computed from the text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HostStandIns.Office;
using Microsoft.Office.Interop.Word;

namespace HostStandIns.Word
{
    public class WordApplication : Application
    {
        private static int _nextHwnd = 0x10010;
        private readonly List<WordDocument> _documents = new List<WordDocument>();
        private readonly List<WordWindow> _windows = new List<WordWindow>();
        private readonly WordTemplate _normalTemplate = new WordTemplate("Normal.dotm");
        private WordWindow _active;
        private int _newDocuments;

        /// <summary>A Word with one document holding the given text (paragraphs separated by '\r' or '\n').</summary>
        public static WordApplication WithDocument(string text, string fullName = null, bool readOnly = false)
        {
            var app = new WordApplication();
            app.OpenDocument(text, fullName, readOnly);
            return app;
        }

        /// <summary>Opens a document with the given text in a new window, activates it and raises DocumentOpen
        /// (NewDocument when it has no name).</summary>
        public WordDocument OpenDocument(string text, string fullName = null, bool readOnly = false)
        {
            var isNew = fullName == null;
            var doc = new WordDocument(this, text, fullName ?? "Document" + ++_newDocuments, readOnly);
            _documents.Add(doc);
            NewWindow(doc);
            if (isNew) NewDocument?.Invoke(doc); else DocumentOpen?.Invoke(doc);
            return doc;
        }

        /// <summary>Opens one more window on a document and activates it.</summary>
        public WordWindow NewWindow(WordDocument document)
        {
            var window = new WordWindow(this, document, _nextHwnd += 0x10);
            document.OwnWindows.Add(window);
            _windows.Add(window);
            ActivateWindow(window);
            return window;
        }

        public void ActivateWindow(WordWindow window)
        {
            if (window == null || window == _active) return;
            var old = _active;
            _active = window;
            if (old != null) WindowDeactivate?.Invoke(old.Document, old);
            WindowActivate?.Invoke(window.Document, window);
            DocumentChange?.Invoke();
        }

        /// <summary>Raises DocumentBeforeClose; unless cancelled, removes the document and its windows.</summary>
        public void CloseDocument(WordDocument document)
        {
            var cancel = false;
            DocumentBeforeClose?.Invoke(document, ref cancel);
            if (cancel) return;
            _documents.Remove(document);
            foreach (var w in document.OwnWindows) _windows.Remove(w);
            if (document.OwnWindows.Contains(_active))
            {
                var old = _active;
                _active = null;
                WindowDeactivate?.Invoke(document, old);
                if (_windows.Count > 0) ActivateWindow(_windows[_windows.Count - 1]);
                else DocumentChange?.Invoke();
            }
        }

        public void Shutdown()
        {
            foreach (var doc in _documents.ToList()) CloseDocument(doc);
            Quit?.Invoke();
        }

        internal bool HasWindow(WordWindow window) => _windows.Contains(window);

        internal Window ActiveWindowOf(WordDocument document) => document.OwnWindows.Contains(_active) ? _active : document.OwnWindows.FirstOrDefault();

        internal void OnDocumentBeforeSave(WordDocument document, ref bool saveAsUI, ref bool cancel) => DocumentBeforeSave?.Invoke(document, ref saveAsUI, ref cancel);

        internal void OnWindowSelectionChange(WordSelection selection) => WindowSelectionChange?.Invoke(selection);

        public string Name => "Microsoft Word";
        public string Version { get; set; } = "16.0";
        public Documents Documents => new DocumentList(this, _documents);
        public Document ActiveDocument => _active?.Document;
        public Window ActiveWindow => _active;
        public Microsoft.Office.Interop.Word.Windows Windows => new WindowList(_windows);
        public Selection Selection => _active?.Selection;
        public bool ScreenUpdating { get; set; } = true;
        public Templates Templates => new TemplateList(_normalTemplate);
        public Microsoft.Office.Core.CommandBars CommandBars { get; } = new OfficeCommandBars();
        public Microsoft.Office.Core.COMAddIns COMAddIns { get; } = new OfficeCOMAddIns();

        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
        public event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ApplicationEvents4_QuitEventHandler Quit;
    }

    public class WordWindow : Window
    {
        /// <summary>The plain fixed layout: the text area's top-left on the screen, the size of a line and of a character,
        /// the characters a line holds and the lines the window shows.</summary>
        public const int TextLeft = 100, TextTop = 200, LineHeight = 20, CharWidth = 8, CharsPerLine = 60, LinesShown = 30;
        private readonly WordApplication _app;

        public WordWindow(WordApplication application, WordDocument document, int hwnd)
        {
            _app = application;
            Document = document;
            Hwnd = hwnd;
            WordSelection = new WordSelection(this);
        }

        public WordSelection WordSelection { get; }
        public bool IsOpen => _app.HasWindow(this);
        public string Caption { get => Document.Name; set { } }
        public int Hwnd { get; }
        public bool Active => _app.ActiveWindow == this;
        public Document Document { get; }
        public Selection Selection => WordSelection;
        public Application Application => _app;
        public void Activate() => _app.ActivateWindow(this);
        public void SetFocus() => _app.ActivateWindow(this);

        /// <summary>The first line shown.</summary>
        public int ScrollLine { get; set; }

        /// <summary>The screen rectangle of a range: its part of a line, or the full width of the lines it runs over.
        /// A range not wholly on the lines shown raises an error, as Word's does.</summary>
        public void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, object obj)
        {
            var span = (TextSpan)obj;
            var starts = span.Doc.LineStarts(CharsPerLine);
            int first = LineOf(starts, span.S), last = LineOf(starts, Math.Max(span.S, span.E - 1));
            if (first < ScrollLine || last >= ScrollLine + LinesShown)
                throw new System.Runtime.InteropServices.COMException("The range is not on the screen.");
            ScreenPixelsLeft = TextLeft + (first == last ? (span.S - starts[first]) * CharWidth : 0);
            ScreenPixelsTop = TextTop + (first - ScrollLine) * LineHeight;
            ScreenPixelsWidth = (first == last ? span.E - span.S : CharsPerLine) * CharWidth;
            ScreenPixelsHeight = (last - first + 1) * LineHeight;
        }

        /// <summary>Scrolls a range not shown to the top of the window (Start true, the default) or to its bottom.</summary>
        public void ScrollIntoView(object obj, ref object Start)
        {
            var span = (TextSpan)obj;
            var line = LineOf(span.Doc.LineStarts(CharsPerLine), span.S);
            if (line < ScrollLine || line >= ScrollLine + LinesShown)
                ScrollLine = Args.Int(Start, 1) != 0 ? line : Math.Max(0, line - LinesShown + 1);
        }

        private static int LineOf(List<int> starts, int position) => starts.FindLastIndex(s => s <= position);
    }

    public class DocumentList : Documents
    {
        private readonly WordApplication _app;
        private readonly List<WordDocument> _items;

        public DocumentList(WordApplication application, List<WordDocument> items)
        {
            _app = application;
            _items = items;
        }

        public int Count => _items.Count;
        public Document this[object Index] => Index is string name
            ? _items.First(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(d.FullName, name, StringComparison.OrdinalIgnoreCase))
            : _items[Args.Int(Index, 1) - 1];
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible) => _app.OpenDocument("");
        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class WindowList : Microsoft.Office.Interop.Word.Windows
    {
        private readonly List<WordWindow> _items;

        public WindowList(List<WordWindow> items) => _items = items;

        public int Count => _items.Count;
        public Window this[object Index] => _items[Args.Int(Index, 1) - 1];
        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    /// <summary>Built-in paragraph styles by their Word ids; a style is known by its name.</summary>
    public class WordStyles : Styles
    {
        internal const string NormalName = "Normal";
        private static readonly Dictionary<WdBuiltinStyle, string> Builtin = new Dictionary<WdBuiltinStyle, string>
        {
            [WdBuiltinStyle.wdStyleNormal] = NormalName,
            [WdBuiltinStyle.wdStyleHeading1] = "Heading 1",
            [WdBuiltinStyle.wdStyleHeading2] = "Heading 2",
            [WdBuiltinStyle.wdStyleHeading3] = "Heading 3",
            [WdBuiltinStyle.wdStyleHeading4] = "Heading 4",
            [WdBuiltinStyle.wdStyleHeading5] = "Heading 5",
            [WdBuiltinStyle.wdStyleHeading6] = "Heading 6",
            [WdBuiltinStyle.wdStyleHtmlNormal] = "HTML Normal",
        };

        internal static string NameOf(object style) =>
            style is Style s ? s.NameLocal :
            style is string name ? name :
            Builtin.TryGetValue((WdBuiltinStyle)Args.Int(style, (int)WdBuiltinStyle.wdStyleNormal), out var builtin) ? builtin : NormalName;

        public int Count => Builtin.Count;
        public Style this[object Index] => new WordStyle(Index is int i && i > 0 ? Builtin.Values.ElementAt(i - 1) : NameOf(Index));
        public IEnumerator GetEnumerator() => Builtin.Values.Select(n => new WordStyle(n)).GetEnumerator();
    }

    public class WordStyle : Style
    {
        public WordStyle(string name) => NameLocal = name;

        public string NameLocal { get; set; }
    }

    public class TemplateList : Templates
    {
        private readonly WordTemplate[] _items;

        public TemplateList(params WordTemplate[] items) => _items = items;

        public int Count => _items.Length;
        public Template this[object Index] => Index is string name ? _items.First(t => t.Name == name) : _items[Args.Int(Index, 1) - 1];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>A template; Save writes nothing, it only marks the template saved.</summary>
    public class WordTemplate : Template
    {
        public WordTemplate(string name) => Name = name;

        public string Name { get; }
        public string FullName => Name;
        public bool Saved { get; set; } = true;
        public void Save() => Saved = true;
    }
}

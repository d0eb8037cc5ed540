// Stand-in for the host: the Word object model (Microsoft.Office.Interop.Word) beyond the interfaces that
// part 2 embeds in BrideDor.Office/src/Microsoft; only the members the add-in and its libraries call.
// The in-memory implementation is HostStandIns.Word.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Word's WdUnits also names sections, table columns, rows and cells, tables and other units up
    /// to 16, but this stub names only the six text units. A cast such as (WdUnits)12 still
    /// compiles here and just has no name.
    /// </summary>
    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdStory = 6 }

    public enum WdInformation { wdActiveEndAdjustedPageNumber = 1, wdFirstCharacterColumnNumber = 9, wdFirstCharacterLineNumber = 10, wdWithInTable = 12 }

    /// <summary>
    /// Word defines many more built-in styles than this stub, for example Heading 7 to Heading 9 at
    /// -8 to -10 and Title at -63. Only these eight ids have names here, so any other id is a bare
    /// negative number.
    /// </summary>
    public enum WdBuiltinStyle
    {
        wdStyleNormal = -1, wdStyleHeading1 = -2, wdStyleHeading2 = -3, wdStyleHeading3 = -4, wdStyleHeading4 = -5,
        wdStyleHeading5 = -6, wdStyleHeading6 = -7, wdStyleHtmlNormal = -95
    }

    /// <summary>
    /// Word's WdSelectionType goes on past 2, with values for frames, table columns, rows, blocks
    /// and shapes. This stub stops at a normal text selection.
    /// </summary>
    public enum WdSelectionType { wdNoSelection = 0, wdSelectionIP = 1, wdSelectionNormal = 2 }

    public enum WdLanguageID { wdLanguageNone = 0, wdNoProofing = 1024, wdEnglishUS = 1033, wdFrench = 1036, wdGerman = 1031, wdEnglishUK = 2057, wdUndefined = 9999999 }

    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentChangeEventHandler();
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
    public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);
    public delegate void ApplicationEvents4_WindowDeactivateEventHandler(Document Doc, Window Wn);
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void ApplicationEvents4_QuitEventHandler();

    [ComImport, Guid("20830297-6C15-45B9-8ABE-F84882DADBC9")]
    public interface Application
    {
        string Name { get; }
        string Version { get; }
        Documents Documents { get; }
        Document ActiveDocument { get; }
        Window ActiveWindow { get; }
        Windows Windows { get; }
        Selection Selection { get; }
        bool ScreenUpdating { get; set; }
        Templates Templates { get; }
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        Microsoft.Office.Core.COMAddIns COMAddIns { get; }

        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
        event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;
        event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        event ApplicationEvents4_QuitEventHandler Quit;
    }

    [ComImport, Guid("7B0F1FC4-A20E-438F-8892-5F57F8B7AC53")]
    public interface Documents : IEnumerable
    {
        int Count { get; }
        Document this[object Index] { get; }
        Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible);
    }

    [ComImport, Guid("14ED5FE2-20EC-437E-975C-0682B997DFF6")]
    public interface Document
    {
        Application Application { get; }
        string Name { get; }
        string FullName { get; }
        string Path { get; }
        bool ReadOnly { get; }
        bool Saved { get; set; }
        Range Content { get; }
        Range Range([Optional] ref object Start, [Optional] ref object End);
        Paragraphs Paragraphs { get; }
        Words Words { get; }
        Sentences Sentences { get; }
        Characters Characters { get; }
        Bookmarks Bookmarks { get; }
        Styles Styles { get; }
        Tables Tables { get; }
        Window ActiveWindow { get; }
        Windows Windows { get; }
        void Activate();
        void Save();
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    public partial interface Range
    {
        int Start { get; set; }
        int End { get; set; }
        Range Duplicate { get; }
        Document Document { get; }
        Application Application { get; }
        WdStoryType StoryType { get; }
        RangeInformation Information { get; }
        Paragraphs Paragraphs { get; }
        Sentences Sentences { get; }
        Characters Characters { get; }
        Tables Tables { get; }
        object Style { get; set; }
        WdLanguageID LanguageID { get; set; }
        void SetRange(int Start, int End);
        void Select();
        void Collapse([Optional] ref object Direction);
        int Expand([Optional] ref object Unit);
        int Move([Optional] ref object Unit, [Optional] ref object Count);
        int MoveStart([Optional] ref object Unit, [Optional] ref object Count);
        int MoveEnd([Optional] ref object Unit, [Optional] ref object Count);
        int StartOf([Optional] ref object Unit, [Optional] ref object Extend);
        int EndOf([Optional] ref object Unit, [Optional] ref object Extend);
        int MoveWhile(ref object Cset, [Optional] ref object Count);
        int MoveStartWhile(ref object Cset, [Optional] ref object Count);
        int MoveEndWhile(ref object Cset, [Optional] ref object Count);
        Range Next([Optional] ref object Unit, [Optional] ref object Count);
        int Delete([Optional] ref object Unit, [Optional] ref object Count);
        void InsertBefore(string Text);
        void InsertAfter(string Text);
        bool InRange(Range Range);
        bool IsEqual(Range Range);
    }

    /// <summary>The Information[...] indexed property of a range (values are variants, hence dynamic).</summary>
    public interface RangeInformation
    {
        dynamic this[WdInformation Type] { get; }
    }

    public partial interface Selection
    {
        int Start { get; set; }
        int End { get; set; }
        WdSelectionType Type { get; }
        Document Document { get; }
        Application Application { get; }
        WdStoryType StoryType { get; }
        RangeInformation Information { get; }
        Paragraphs Paragraphs { get; }
        Words Words { get; }
        Sentences Sentences { get; }
        Characters Characters { get; }
        Tables Tables { get; }
        object Style { get; set; }
        void SetRange(int Start, int End);
        void Collapse([Optional] ref object Direction);
        int Expand([Optional] ref object Unit);
        int Move([Optional] ref object Unit, [Optional] ref object Count);
        int MoveStart([Optional] ref object Unit, [Optional] ref object Count);
        int MoveEnd([Optional] ref object Unit, [Optional] ref object Count);
        int StartOf([Optional] ref object Unit, [Optional] ref object Extend);
        int EndOf([Optional] ref object Unit, [Optional] ref object Extend);
        int MoveWhile(ref object Cset, [Optional] ref object Count);
        int MoveStartWhile(ref object Cset, [Optional] ref object Count);
        int MoveEndWhile(ref object Cset, [Optional] ref object Count);
        int Delete([Optional] ref object Unit, [Optional] ref object Count);
        void TypeText(string Text);
        void TypeBackspace();
        void InsertFile(string FileName, [Optional] ref object Range, [Optional] ref object ConfirmConversions, [Optional] ref object Link, [Optional] ref object Attachment);
    }

    public partial interface Window
    {
        int Hwnd { get; }
        bool Active { get; }
        Document Document { get; }
        Selection Selection { get; }
        Application Application { get; }
        void Activate();
        void SetFocus();
        void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, object obj);
        void ScrollIntoView(object obj, [Optional] ref object Start);
    }

    [ComImport, Guid("B8B9306B-ED0D-4B1B-AC28-2DD3BA0E4CA5")]
    public interface Windows : IEnumerable
    {
        int Count { get; }
        Window this[object Index] { get; }
    }

    [ComImport, Guid("C2C46BA9-0C21-41AF-8C1E-A4F7B5F0ACD0")]
    public interface Paragraphs : IEnumerable
    {
        int Count { get; }
        Paragraph First { get; }
        Paragraph Last { get; }
        Paragraph this[int Index] { get; }
    }

    [ComImport, Guid("0D70C5E8-5F31-4E88-B5CF-3D2C2B4B0A8E")]
    public interface Paragraph
    {
        Range Range { get; }
        object Style { get; set; }
        Paragraph Next([Optional] ref object Count);
        Paragraph Previous([Optional] ref object Count);
    }

    public partial interface Words
    {
        int Count { get; }
        Range First { get; }
        Range Last { get; }
    }

    [ComImport, Guid("6E5C0BB2-93B4-4A0F-9D3D-8B2B4CE61F0B")]
    public interface Sentences : IEnumerable
    {
        int Count { get; }
        Range First { get; }
        Range Last { get; }
        Range this[int Index] { get; }
    }

    [ComImport, Guid("8A1F3F77-5E8E-4C2E-9B7C-3E9D9B2E6C41")]
    public interface Characters : IEnumerable
    {
        int Count { get; }
        Range First { get; }
        Range Last { get; }
        Range this[int Index] { get; }
    }

    [ComImport, Guid("4F3B2A10-7C6D-4E8F-A1B2-C3D4E5F60718")]
    public interface Bookmarks : IEnumerable
    {
        int Count { get; }
        Bookmark this[object Index] { get; }
        bool Exists(string Name);
        Bookmark Add(string Name, [Optional] ref object Range);
    }

    [ComImport, Guid("5A6B7C8D-9E0F-4A1B-8C2D-3E4F5A6B7C8D")]
    public interface Bookmark
    {
        string Name { get; }
        int Start { get; set; }
        int End { get; set; }
        bool Empty { get; }
        Range Range { get; }
        void Delete();
    }

    [ComImport, Guid("9C8B7A6F-5E4D-4C3B-A2A1-0F9E8D7C6B5A")]
    public interface Styles : IEnumerable
    {
        int Count { get; }
        Style this[object Index] { get; }
    }

    [ComImport, Guid("1F2E3D4C-5B6A-4798-8A7B-6C5D4E3F2A1B")]
    public interface Tables : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("2A3B4C5D-6E7F-4809-9A8B-7C6D5E4F3A2B")]
    public interface Templates : IEnumerable
    {
        int Count { get; }
        Template this[object Index] { get; }
    }

    [ComImport, Guid("3B4C5D6E-7F80-491A-AB9C-8D7E6F5A4B3C")]
    public interface Template
    {
        string Name { get; }
        string FullName { get; }
        bool Saved { get; set; }
        void Save();
    }
}

/*
 * Wraps Word's Selection, exposing its positions, text and story type, and forwarding editing
 * calls such as typing, deleting, collapsing and inserting a file. Each related object (Range,
 * Document, Paragraphs, Tables) is wrapped anew with release set to true on every read, so the
 * caller owns and disposes each one. Enum and int arguments are boxed into object locals because
 * Word's methods take them by ref.
 */
using Microsoft.Office.Interop.Word;

namespace ManagedOffice
{
    public class ManagedSelection : ManagedObject
    {
        public ManagedSelection(Selection selection, bool release, string tag = "")
            : base(selection, release, tag)
        {
        }

        public Selection ManagedObject => (Selection)InnerObject;

        public int Start => ManagedObject.Start;

        public int End => ManagedObject.End;

        public string Text => ManagedObject.Text;

        public WdStoryType StoryType => ManagedObject.StoryType;

        public ManagedRange Range => new ManagedRange(ManagedObject.Range, true);

        public ManagedDocument Document => new ManagedDocument(ManagedObject.Document, true);

        public ManagedParagraphs Paragraphs => new ManagedParagraphs(ManagedObject.Paragraphs, true);

        public ManagedTables Tables => new ManagedTables(ManagedObject.Tables, true);

        /// <summary>
        /// Null when Word's Style value is not a Style object.
        /// </summary>
        public ManagedStyle Style => ManagedStyle.From(ManagedObject.Style);

        /// <summary>
        /// Applies a style: a <see cref="WdBuiltinStyle"/>, a style name or a Word style object.
        /// </summary>
        public void SetStyle(object style)
        {
            ManagedObject.Style = style;
        }

        public void Collapse(WdCollapseDirection direction)
        {
            object wdDirection = direction;
            ManagedObject.Collapse(ref wdDirection);
        }

        public int Delete(WdUnits unit, int count)
        {
            object wdUnit = unit;
            object wdCount = count;
            // Returns Word's result for Delete unchanged.
            return ManagedObject.Delete(ref wdUnit, ref wdCount);
        }

        public void TypeText(string text)
        {
            ManagedObject.TypeText(text);
        }

        public void TypeBackspace()
        {
            ManagedObject.TypeBackspace();
        }

        public void InsertFile(string fileName, bool confirmConversions)
        {
            // Only confirmConversions comes from the caller; the other optional arguments are
            // fixed here.
            object range = "";
            object confirm = confirmConversions;
            object link = false;
            object attachment = false;
            ManagedObject.InsertFile(fileName, ref range, ref confirm, ref link, ref attachment);
        }
    }
}

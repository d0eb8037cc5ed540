/*
 * Wraps a Word Range as an IRange, passing its positions and text straight through to Word and
 * turning Word's by-reference optional arguments into typed parameters. Each helper boxes its enum
 * or int arguments into object locals because the interop methods take them by ref, and returns
 * Word's own result unchanged. CompareEndpoints reads only the IRange Start and End, so the other
 * range can be any IRange.
 */
using Microsoft.Office.Interop.Word;
using PRITENOTextObjectModel;

namespace ManagedOffice
{
    public class ManagedRange : ManagedObject, IRange
    {
        public ManagedRange(Range range, bool release, string tag = "")
            : base(range, release, tag)
        {
        }

        public Range ManagedObject => (Range)InnerObject;

        /// <summary>
        /// Word's objects belong to the thread that made the range.
        /// </summary>
        public ITaskRunner TaskRunner { get; } = DispatcherTaskRunner.ForCurrentThread;

        public int Start
        {
            get => ManagedObject.Start;
            set => ManagedObject.Start = value;
        }

        public int End
        {
            get => ManagedObject.End;
            set => ManagedObject.End = value;
        }

        public string Text
        {
            get => ManagedObject.Text;
            set => ManagedObject.Text = value;
        }

        /// <summary>
        /// A Word range moves and grows with the edits of its document.
        /// </summary>
        public bool IsLive => true;

        /// <summary>
        /// A new owning wrapper is made on each read.
        /// </summary>
        public ManagedParagraphs Paragraphs => new ManagedParagraphs(ManagedObject.Paragraphs, true);

        public ManagedRange Duplicate(string tag = "")
        {
            return new ManagedRange(ManagedObject.Duplicate, true, tag);
        }

        public int Expand(WdUnits unit)
        {
            // Boxed into a local because Expand takes its unit by ref.
            object wdUnit = unit;
            return ManagedObject.Expand(ref wdUnit);
        }

        public int StartOf(WdUnits unit, WdMovementType extend)
        {
            object wdUnit = unit;
            object wdExtend = extend;
            return ManagedObject.StartOf(ref wdUnit, ref wdExtend);
        }

        public int EndOf(WdUnits unit, WdMovementType extend)
        {
            object wdUnit = unit;
            object wdExtend = extend;
            return ManagedObject.EndOf(ref wdUnit, ref wdExtend);
        }

        public int MoveStart(WdUnits unit, int count)
        {
            object wdUnit = unit;
            object wdCount = count;
            return ManagedObject.MoveStart(ref wdUnit, ref wdCount);
        }

        /// <summary>
        /// Always moves by characters, so MoveEnd(-1) pulls the end back by one character.
        /// </summary>
        public int MoveEnd(int count)
        {
            object wdUnit = WdUnits.wdCharacter;
            object wdCount = count;
            return ManagedObject.MoveEnd(ref wdUnit, ref wdCount);
        }

        public int MoveWhile(string characters, int count)
        {
            object cset = characters;
            object wdCount = count;
            return ManagedObject.MoveWhile(ref cset, ref wdCount);
        }

        public int CompareEndpoints(RangeEndpoint endpoint, IRange other, RangeEndpoint otherEndpoint)
        {
            // The result is the sign of the int comparison: with this Start at 10 and the other
            // End at 12 it is negative, and equal offsets give 0.
            return GetEndpoint(this, endpoint).CompareTo(GetEndpoint(other, otherEndpoint));
        }

        private static int GetEndpoint(IRange range, RangeEndpoint endpoint)
        {
            // Any endpoint value other than Start reads End.
            return endpoint == RangeEndpoint.Start ? range.Start : range.End;
        }
    }
}

/*
 * Wraps Word's Paragraphs collection and single Paragraph objects in ManagedObject wrappers, so
 * that each COM object reached through them has its own disposable owner. The collection hands out
 * paragraphs through First and through enumeration, each time as a new ManagedParagraph with
 * release set to true. A paragraph can then open its Range, read its Style through
 * ManagedStyle.From, or take a new style.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;

namespace ManagedOffice
{
    public class ManagedParagraphs : ManagedObject, IEnumerable<ManagedParagraph>
    {
        public ManagedParagraphs(Paragraphs paragraphs, bool release, string tag = "")
            : base(paragraphs, release, tag)
        {
        }

        public Paragraphs ManagedObject => (Paragraphs)InnerObject;

        public int Count => ManagedObject.Count;

        public ManagedParagraph First
        {
            get
            {
                var paragraph = ManagedObject.First;
                // A null first paragraph gives null rather than a wrapper, since the ManagedObject
                // constructor throws on null.
                return paragraph == null ? null : new ManagedParagraph(paragraph, true);
            }
        }

        /// <summary>
        /// Each paragraph comes in its own wrapper, which the caller disposes.
        /// </summary>
        public IEnumerator<ManagedParagraph> GetEnumerator()
        {
            foreach (Paragraph paragraph in ManagedObject)
            {
                // A new wrapper is made at each step, so enumerating the collection twice gives
                // new wrappers both times.
                yield return new ManagedParagraph(paragraph, true);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ManagedParagraph : ManagedObject
    {
        public ManagedParagraph(Paragraph paragraph, bool release, string tag = "")
            : base(paragraph, release, tag)
        {
        }

        public Paragraph ManagedObject => (Paragraph)InnerObject;

        /// <summary>
        /// Each read makes a new owning wrapper, so read it once and dispose that wrapper rather
        /// than reading the property repeatedly.
        /// </summary>
        public ManagedRange Range => new ManagedRange(ManagedObject.Range, true);

        public ManagedStyle Style => ManagedStyle.From(ManagedObject.Style);

        /// <summary>
        /// Applies a style: a <see cref="WdBuiltinStyle"/>, a style name or a Word style object.
        /// </summary>
        public void SetStyle(object style)
        {
            ManagedObject.Style = style;
        }
    }
}

/*
 * Wraps Word's Styles collection and single Style objects. Lookups and style reads go through
 * ManagedStyle.From, which wraps only values that really are Word Style objects.
 */
using Microsoft.Office.Interop.Word;

namespace ManagedOffice
{
    public class ManagedStyles : ManagedObject
    {
        public ManagedStyles(Styles styles, bool release, string tag = "")
            : base(styles, release, tag)
        {
        }

        public Styles ManagedObject => (Styles)InnerObject;

        /// <summary>
        /// A style by <see cref="WdBuiltinStyle"/> or name; null when the document has none.
        /// </summary>
        public ManagedStyle this[object index] => ManagedStyle.From(ManagedObject[index]);
    }

    public class ManagedStyle : ManagedObject
    {
        public ManagedStyle(Style style, bool release, string tag = "")
            : base(style, release, tag)
        {
        }

        public Style ManagedObject => (Style)InnerObject;

        public string NameLocal => ManagedObject.NameLocal;

        internal static ManagedStyle From(object style)
        {
            // A type test rather than a cast: any other value, null included, yields null instead
            // of an exception, and a match gets an owning wrapper with release set to true.
            return style is Style wordStyle ? new ManagedStyle(wordStyle, true) : null;
        }
    }
}

/*
 * Wraps a Word Document and implements IDocument over it, handing out its application, window,
 * bookmarks, content, paragraphs, styles and ranges as new wrappers on each read. A
 * snippet-initialization flag is kept in a static table keyed by the Word Document object rather
 * than by the wrapper. A new wrapper around that same object therefore reads the flag an earlier
 * one set.
 */
using Microsoft.Office.Interop.Word;
using PRITENOTextObjectModel;

namespace ManagedOffice
{
    public class ManagedDocument : ManagedObject, IDocument
    {
        /// <summary>
        /// Shared by every ManagedDocument; an entry lives as long as its Document object, and a
        /// document never set reads false.
        /// </summary>
        private static readonly ExtensionField<Document, bool> InitializedForSnippets = new ExtensionField<Document, bool>();

        public ManagedDocument(Document document, bool release, string tag = "")
            : base(document, release, tag)
        {
        }

        public Document ManagedObject => (Document)InnerObject;

        public ManagedApplication Application => new ManagedApplication(ManagedObject.Application, true);

        /// <summary>
        /// IDocument sees the application only as an object, yet gets the same ManagedApplication
        /// wrapper.
        /// </summary>
        object IDocument.Application => Application;

        public string FullName => ManagedObject.FullName;

        public string Path => ManagedObject.Path;

        public ManagedWindow ActiveWindow
        {
            get
            {
                var window = ManagedObject.ActiveWindow;
                return window == null ? null : new ManagedWindow(window, true);
            }
        }

        public ManagedBookmarks Bookmarks => new ManagedBookmarks(ManagedObject.Bookmarks, true);

        public ManagedRange Content => new ManagedRange(ManagedObject.Content, true);

        public ManagedParagraphs Paragraphs => new ManagedParagraphs(ManagedObject.Paragraphs, true);

        public ManagedStyles Styles => new ManagedStyles(ManagedObject.Styles, true);

        /// <summary>
        /// Whether the snippet styles were put into this document; kept with the Word document, not with the wrapper.
        /// </summary>
        public bool IsInitializedForSnippets
        {
            get => InitializedForSnippets.GetValue(ManagedObject);
            set => InitializedForSnippets.SetValue(ManagedObject, value);
        }

        public ManagedRange Range(int start, int end)
        {
            object startPosition = start;
            object endPosition = end;
            // Range wants its bounds as objects passed by reference, hence the boxed locals; for
            // example, Range(0, 10) spans the first ten characters.
            return new ManagedRange(ManagedObject.Range(ref startPosition, ref endPosition), true);
        }
    }
}

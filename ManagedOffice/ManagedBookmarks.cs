using Microsoft.Office.Interop.Word;

namespace ManagedOffice
{
    public class ManagedBookmarks : ManagedObject
    {
        public ManagedBookmarks(Bookmarks bookmarks, bool release, string tag = "")
            : base(bookmarks, release, tag)
        {
        }

        public Bookmarks ManagedObject => (Bookmarks)InnerObject;

        /// <summary>
        /// A bookmark by name, also Word's predefined ones such as "\Para" (the paragraph of the selection).
        /// </summary>
        public ManagedBookmark this[string name] => new ManagedBookmark(ManagedObject[name], true);
    }

    public class ManagedBookmark : ManagedObject
    {
        public ManagedBookmark(Bookmark bookmark, bool release, string tag = "")
            : base(bookmark, release, tag)
        {
        }

        public Bookmark ManagedObject => (Bookmark)InnerObject;

        public int End => ManagedObject.End;
    }
}

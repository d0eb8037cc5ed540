namespace MelmeFen.ViewModels.Tags
{
    /// <summary>
    /// The owner of a document's tags: it keeps the current edit and learns of ignored tags.
    /// </summary>
    public interface ITagsParent
    {
        void SetCurrentEdit(ITag edit, bool bringIntoView = true);

        void TagIgnored(DocTagViewModel tag);
    }
}

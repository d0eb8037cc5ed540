// Stand-in for the vendor SDK: models of the snippet folder and the term base.
namespace TelroRia.SDK.Model
{
    public class SnippetFolderItemModel
    {
        public string Folder { get; set; }
        public string Label { get; set; }
        public string Shortcut { get; set; }
        public string ContentHtml { get; set; }
    }

    public class TermBaseItemModel
    {
        public string Text { get; set; }
        public string Description { get; set; }
    }
}

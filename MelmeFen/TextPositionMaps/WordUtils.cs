using ManagedOffice;
using Microsoft.Office.Interop.Word;

namespace MelmeFen.TextPositionMaps
{
    public static class WordUtils
    {
        /// <summary>
        /// A selection of text in the main text of the document is analysed by itself; an empty selection (the caret)
        /// or one outside the main text means the whole document.
        /// </summary>
        public static SelectionMode GetSelectionMode(this ManagedDocument document)
        {
            using (var window = document.ActiveWindow)
            using (var selection = window?.Selection)
            {
                if (selection != null && selection.End > selection.Start && selection.StoryType == WdStoryType.wdMainTextStory)
                {
                    return SelectionMode.Selection;
                }
            }
            return SelectionMode.WholeDoc;
        }
    }
}

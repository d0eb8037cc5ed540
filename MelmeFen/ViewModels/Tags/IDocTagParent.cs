using System;

namespace MelmeFen.ViewModels.Tags
{
    /// <summary>
    /// The list a tag is shown in (realtime list, sidebar group); it carries out the tag's actions on the list.
    /// </summary>
    public interface IDocTagParent
    {
        bool IsExpanded { get; set; }

        void ApplySuggestion(DocTagViewModel docTagViewModel, DocTagSuggestionViewModel suggestion, bool moveNext, bool openPopup);

        void DisableRule(DocTagViewModel docTagViewModel, bool moveNext, bool confirm, bool openPopup);

        void Ignore(DocTagViewModel docTagViewModel, bool moveNext, bool openPopup);

        void RegisterTag(DocTagViewModel tag);

        DocTagViewModel GetNextItem(DocTagViewModel current, Func<DocTagViewModel, bool> filter);
    }
}

/*
 * Narrows the snippet popup's list by overriding the base view model's FilterPredicate.
 */
using System.Collections.Generic;
using TelroRia.SDK.Model;

namespace BrideDor.InlineAssistant.Snippet;
public class SnippetPopupViewModel : InlineAssistantPopupViewModel<SnippetFolderItemModel>
{
    public SnippetPopupViewModel(List<SnippetFolderItemModel> items) : base(items) { }

    /// <summary>
    /// An item passes when the search is null or empty, when its shortcut starts with the search,
    /// or when its HTML contains it anywhere, all ignoring case; e.g. "sig" matches shortcut
    /// "Signature" and content "&lt;p&gt;Design&lt;/p&gt;".
    /// </summary>
    public override bool FilterPredicate(SnippetFolderItemModel item, string searchString) => string.IsNullOrEmpty(searchString)
                || (!string.IsNullOrEmpty(item.Shortcut) && item.Shortcut.StartsWith(searchString, System.StringComparison.OrdinalIgnoreCase))
                || (!string.IsNullOrEmpty(item.ContentHtml) && item.ContentHtml.IndexOf(searchString, System.StringComparison.OrdinalIgnoreCase) > -1);
}

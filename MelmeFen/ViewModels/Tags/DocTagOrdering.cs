using System.Collections.Generic;
using System.Linq;

namespace MelmeFen.ViewModels.Tags
{
    public static class DocTagOrdering
    {
        /// <summary>
        /// The tag that starts last (nearest the cursor) first; of tags starting together, the shorter first.
        /// </summary>
        public static IOrderedEnumerable<DocTagViewModel> OrderByPrecedence(this IEnumerable<DocTagViewModel> tags)
        {
            return tags.OrderByDescending(t => t.StartPos).ThenBy(t => t.EndPos);
        }
    }
}

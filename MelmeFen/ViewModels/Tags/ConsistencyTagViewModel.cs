using System;
using System.Collections.Generic;
using System.Linq;
using MelmeFen.Office;
using MelmeFen.Realtime;
using MelmeFen.UserInteractions;

namespace MelmeFen.ViewModels.Tags
{
    /// <summary>
    /// A tag of a consistency issue: the same term written differently in several places. The places of one
    /// issue form a group, and the popup stays open while the user goes through the group.
    /// </summary>
    public class ConsistencyTagViewModel : DocTagViewModel
    {
        public ConsistencyTagViewModel(IExtendedDocTag tag, IOfficeRange range, IUserInteractions interactions, bool canScrollIntoView,
            Action<DocTagViewModel> onSelect, IRealtimeApi api, ConsistencyTagGroup group)
            : base(tag, range, interactions, canScrollIntoView, onSelect, api)
        {
            Group = group;
            group?.Add(this);
        }

        public ConsistencyTagGroup Group { get; }
    }

    public class ConsistencyTagGroup
    {
        private readonly List<ConsistencyTagViewModel> _tags = new List<ConsistencyTagViewModel>();

        public IReadOnlyList<ConsistencyTagViewModel> Tags => _tags;

        /// <summary>Other places of the issue are still shown: the popup stays open to go on with them.</summary>
        public bool PopupShouldStayOpen => _tags.Count(x => x.ShouldBeVisible(true)) > 1;

        internal void Add(ConsistencyTagViewModel tag)
        {
            _tags.Add(tag);
            tag.Disposed += (sender, e) => _tags.Remove((ConsistencyTagViewModel)sender);
        }
    }
}

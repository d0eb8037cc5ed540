/*
 * Holds the tag view models of one document window, built from checker results over document
 * ranges, with the text statistics reported for each range. ApplyHighlightsAsync runs
 * ApplyHighlights on the owner's text task runner when there is one, and inline otherwise.
 * ApplyHighlights maps each tag onto the range's current text, creates its editor range and view
 * model, and marks it if it should be visible. It then stores the results and the range's
 * statistics under _lock and raises its events after that. Remove, TagRemoved and Clear dispose
 * tags, while TagVisibilityChanged and TextReplaced keep marks and offsets in step with later
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelmeFen.Realtime;
using MelmeFen.Realtime.Scores;
using MelmeFen.UserInteractions;
using MelmeFen.ViewModels.Interfaces;
using MelmeFen.ViewModels.Tags;

namespace MelmeFen.HighlightsOverlay
{
    /// <summary>
    /// The tags shown in a document: it turns checked tags into tag view models over document ranges, decides
    /// which of them are highlighted, and keeps the statistics of the checked text.
    /// </summary>
    public class HighlightTagCache
    {
        /// <summary>
        /// Guards _tags, _stats and _groups. No event is raised while it is held.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<DocTagViewModel> _tags = new List<DocTagViewModel>();
        /// <summary>
        /// Keyed by the range object passed to ApplyHighlights. GetTextStats skips entries whose
        /// key is a disposed IDocumentBlock.
        /// </summary>
        private readonly Dictionary<object, Dictionary<string, ApiTextStat>> _stats = new Dictionary<object, Dictionary<string, ApiTextStat>>();
        /// <summary>
        /// Keyed as "Category|Subcategory": category A with subcategory B gives "A|B". All
        /// consistency tags with the same key share one group until Clear.
        /// </summary>
        private readonly Dictionary<string, ConsistencyTagGroup> _groups = new Dictionary<string, ConsistencyTagGroup>();
        private readonly bool _canScrollIntoView;
        private readonly bool _canGetDistanceBetweenRangeEndpoints;
        private readonly IAnalysisContext _owner;
        private readonly IUserInteractions _interactions;
        private readonly Func<DocTagViewModel, bool> _shouldIgnore;
        /// <summary>
        /// A counter rather than a flag, so StatsChangedPending stays true while any
        /// ApplyHighlights call is still running.
        /// </summary>
        private int _applying;

        /// <summary>
        /// Used when an analysis context exists: interactions and the text task runner come from
        /// the owner, and there is no ignore filter.
        /// </summary>
        public HighlightTagCache(bool canScrollIntoView, bool canGetDistanceBetweenRangeEndpoints, IAnalysisContext owner)
        {
            _canScrollIntoView = canScrollIntoView;
            _canGetDistanceBetweenRangeEndpoints = canGetDistanceBetweenRangeEndpoints;
            _owner = owner;
        }

        /// <summary>
        /// Used without an owner: ApplyHighlightsAsync runs inline, view models get a null
        /// AnalysisContext, and GetCurrentRanges always orders by GetStart/GetEnd.
        /// </summary>
        public HighlightTagCache(Func<DocTagViewModel, bool> shouldIgnore, IUserInteractions interactions, bool canScrollIntoView)
        {
            _shouldIgnore = shouldIgnore;
            _interactions = interactions;
            _canScrollIntoView = canScrollIntoView;
            _canGetDistanceBetweenRangeEndpoints = true;
        }

        public event EventHandler<DocTagViewModel> TagAdded;

        /// <summary>The set of highlighted tags changed.</summary>
        public event EventHandler VisibleTagsUpdated;

        public event EventHandler<StatsChangedEventArgs> StatsChanged;

        /// <summary>Highlights are being applied: the statistics are about to change.</summary>
        public bool StatsChangedPending => _applying > 0;

        /// <summary>The tags that are highlighted and lie in the shown part of the document.</summary>
        public IEnumerable<DocTagViewModel> CurrentVisibleTags
        {
            get
            {
                lock (_lock)
                {
                    // A tag must both qualify for a highlight and be marked as on screen.
                    return _tags.Where(x => x.ShouldBeVisible() && x.IsVisibleOnScreen).ToList();
                }
            }
        }

        /// <summary>
        /// Interactions passed in take precedence over the owner's.
        /// </summary>
        private IUserInteractions Interactions => _interactions ?? _owner?.Interactions;

        public Task<List<DocTagViewModel>> ApplyHighlightsAsync(IDocumentRange range, IExtendedDocTag[] tags, string text, bool isRealtime,
            Dictionary<string, ApiTextStat> stats, Action<DocTagViewModel> onSelect, IRealtimeApi api)
        {
            var runner = _owner?.TextTaskRunner;
            // Without a runner the work runs on the calling thread, and the result is wrapped in a
            // completed task.
            if (runner == null)
            {
                return Task.FromResult(ApplyHighlights(range, tags, text, isRealtime, stats, onSelect, api));
            }
            return runner.InvokeAsync(() => ApplyHighlights(range, tags, text, isRealtime, stats, onSelect, api));
        }

        /// <summary>
        /// Shows the tags found in <paramref name="text"/> over the document range. Tag positions count in that text;
        /// when the range's text changed since, they are moved onto the current text and a tag whose own text changed
        /// is dropped.
        /// </summary>
        public List<DocTagViewModel> ApplyHighlights(IDocumentRange range, IExtendedDocTag[] tags, string text, bool isRealtime,
            Dictionary<string, ApiTextStat> stats, Action<DocTagViewModel> onSelect, IRealtimeApi api)
        {
            var result = new List<DocTagViewModel>();
            _applying++;
            try
            {
                // A null range text counts as empty, so every tag then fails the bounds check
                // below.
                var current = range.GetText() ?? "";
                // No map when the text was not given or still matches. In that case tag positions
                // are used as they are.
                var map = text == null || text == current ? null : new TextOffsetMap(current, text);
                foreach (var tag in tags ?? new IExtendedDocTag[0])
                {
                    int start = tag.StartPos, end = tag.EndPos;
                    if (map != null)
                    {
                        // End positions are inclusive, so end+1 is mapped as an exclusive end and
                        // then stepped back. If the map moves offsets by two, a tag at 4..6
                        // becomes start 6 and end 9-1=8.
                        start = map.GetOffsetInFullStringForStart(start);
                        end = map.GetOffsetInFullStringForEnd(end + 1) - 1;
                        // A tag is dropped unless its mapped span lies in the current text and
                        // reads exactly as tag.Text under ordinal comparison.
                        if (end < start || end >= current.Length || string.CompareOrdinal(current, start, tag.Text, 0, end - start + 1) != 0)
                        {
                            continue;
                        }
                    }
                    // Also bounds-checks positions that were not mapped.
                    if (start < 0 || end < start || end >= current.Length)
                    {
                        continue;
                    }

                    // The document positions read on the next line come from the tag after this
                    // call, so it must come first.
                    tag.AdjustPosition(start, end);
                    // Realtime results use the tag's realtime color, while other checks use its
                    // normal color.
                    var officeRange = range.GetRange(tag.StartPosInDoc, tag.EndPosInDoc, isRealtime ? tag.RealtimeColor : tag.Color, tag.Text);
                    if (officeRange == null)
                    {
                        continue;
                    }

                    var vm = CreateViewModel(tag, officeRange, onSelect, api);
                    // Null when the range is not a document block.
                    vm.Block = range as IDocumentBlock;
                    vm.TagParent = this;
                    vm.AnalysisContext = _owner;
                    // The ignore filter runs before the visibility check, so an ignored tag's
                    // range is not marked.
                    if (_shouldIgnore?.Invoke(vm) == true)
                    {
                        vm.SetIgnored();
                    }
                    if (vm.ShouldBeVisible())
                    {
                        officeRange.Mark();
                    }
                    result.Add(vm);
                }

                lock (_lock)
                {
                    // All of this call's tags are added in one step.
                    _tags.AddRange(result);
                    // Null statistics leave the entry already stored for this range in place.
                    if (stats != null)
                    {
                        _stats[range] = stats;
                    }
                }
            }
            finally
            {
                // Decremented in finally, so a failing call does not leave StatsChangedPending
                // true.
                _applying--;
            }

            // Events fire outside the lock and after the counter drops. TagAdded fires once per
            // new tag, then the two update events fire once, even when no tag was added.
            foreach (var vm in result)
            {
                TagAdded?.Invoke(this, vm);
            }
            VisibleTagsUpdated?.Invoke(this, EventArgs.Empty);
            StatsChanged?.Invoke(this, StatsChangedEventArgs.Empty);
            return result;
        }

        private DocTagViewModel CreateViewModel(IExtendedDocTag tag, Office.IOfficeRange range, Action<DocTagViewModel> onSelect, IRealtimeApi api)
        {
            // Only tags of the "allconsistency" report get a grouped view model.
            if (tag.Report != "allconsistency")
            {
                return new DocTagViewModel(tag, range, Interactions, _canScrollIntoView, onSelect, api);
            }

            var key = tag.Category + "|" + tag.Subcategory;
            lock (_lock)
            {
                if (!_groups.TryGetValue(key, out var group))
                {
                    _groups[key] = group = new ConsistencyTagGroup();
                }
                return new ConsistencyTagViewModel(tag, range, Interactions, _canScrollIntoView, onSelect, api, group);
            }
        }

        public IEnumerable<DocTagViewModel> GetCurrentTagsUnordered()
        {
            lock (_lock)
            {
                // Disposed tags stay in the list until Remove or Clear, but are left out here.
                return _tags.Where(x => !x.IsDisposed).ToList();
            }
        }

        /// <summary>The tags in document order.</summary>
        public IEnumerable<DocTagViewModel> GetCurrentRanges()
        {
            // Tags whose range is missing or disposed are skipped.
            var tags = GetCurrentTagsUnordered().Where(x => x.Range != null && !x.Range.IsDisposed).ToList();
            // When positions can be compared across ranges, tags are ordered by start and then
            // end. Otherwise they are ordered by OffsetStart and then the tag's EndPos.
            if (_canGetDistanceBetweenRangeEndpoints)
            {
                return tags.OrderBy(x => x.Range.GetStart()).ThenBy(x => x.Range.GetEnd()).ToList();
            }
            return tags.OrderBy(x => x.Range.OffsetStart).ThenBy(x => x.EndPos).ToList();
        }

        /// <summary>Without an overlay the shown part of the document is unknown: the given tags count as shown.</summary>
        public void SetVisibility(DocTagViewModel[] tags)
        {
            // Each cached, undisposed tag is set shown or not shown. Given tags that are not
            // cached have no effect.
            var shown = new HashSet<DocTagViewModel>(tags);
            foreach (var tag in GetCurrentTagsUnordered())
            {
                tag.IsVisibleOnScreen = shown.Contains(tag);
            }
            VisibleTagsUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only asks listeners to reread the tags; nothing is recomputed here.
        /// </summary>
        public void UpdateListData()
        {
            VisibleTagsUpdated?.Invoke(this, EventArgs.Empty);
        }

        public ApiTextStats GetTextStats()
        {
            lock (_lock)
            {
                // Entries keyed by something other than a block are always kept.
                return new ApiTextStats(_stats.Where(x => !(x.Key is IDocumentBlock block) || !block.IsDisposed).Select(x => x.Value).ToList());
            }
        }

        public void Remove(DocTagViewModel tag)
        {
            // Also covers TagRemoved being passed an ITag that is not a DocTagViewModel.
            if (tag == null)
            {
                return;
            }
            bool removed;
            lock (_lock)
            {
                removed = _tags.Remove(tag);
            }
            // The tag is disposed even if it was not in the cache. Events fire only when it was
            // removed.
            tag.Dispose();
            if (removed)
            {
                VisibleTagsUpdated?.Invoke(this, EventArgs.Empty);
                StatsChanged?.Invoke(this, StatsChangedEventArgs.Empty);
            }
        }

        /// <summary>The text of a tag changed under it: the tag no longer applies.</summary>
        public void TagRemoved(ITag tag)
        {
            Remove(tag as DocTagViewModel);
        }

        public void Clear()
        {
            List<DocTagViewModel> tags;
            lock (_lock)
            {
                // Copied and emptied under the lock; disposal and events follow outside it.
                tags = _tags.ToList();
                _tags.Clear();
                _stats.Clear();
                _groups.Clear();
            }
            foreach (var tag in tags)
            {
                tag.Dispose();
            }
            VisibleTagsUpdated?.Invoke(this, EventArgs.Empty);
            StatsChanged?.Invoke(this, StatsChangedEventArgs.Empty);
        }

        /// <summary>A tag was ignored, filtered out or applied: its highlight follows.</summary>
        internal void TagVisibilityChanged(DocTagViewModel tag)
        {
            // With no live range, only the update event fires.
            var range = tag.Range;
            if (range != null && !range.IsDisposed)
            {
                if (tag.ShouldBeVisible())
                {
                    range.Mark();
                }
                else
                {
                    range.UnMark();
                }
            }
            VisibleTagsUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The text of a tag was replaced, changing the length of its document range by delta: the later tags of the
        /// same range move with the text.
        /// </summary>
        internal void TextReplaced(DocTagViewModel tag, int delta)
        {
            // A zero delta changes nothing and raises no event.
            if (delta == 0)
            {
                return;
            }
            foreach (var other in GetCurrentTagsUnordered())
            {
                // Only tags of the same block that start after the edited tag's end move. If that
                // tag ends at 10 and delta is -3, a tag at 15..18 moves to 12..15. No event is
                // raised.
                if (other != tag && other.Block == tag.Block && other.Tag.StartPosInDoc > tag.Tag.EndPosInDoc)
                {
                    other.Tag.AdjustPosition(other.Tag.StartPosInDoc + delta, other.Tag.EndPosInDoc + delta);
                }
            }
        }
    }
}

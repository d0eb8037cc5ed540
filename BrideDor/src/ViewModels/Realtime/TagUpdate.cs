/*
 * TagUpdate groups tag changes into removals, additions and indexed insertions, and
 * DocTagPositionComparer orders tags by their position in the document. The comparer can cache the
 * computed start of each tag while caching is enabled.
 */
using System;
using System.Collections.Generic;
using MelmeFen.ViewModels.Tags;
using PRITENOTextObjectModel;

namespace BrideDor.ViewModels.Realtime
{
    internal class TagUpdate
    {
        public List<DocTagViewModel> Remove { get; set; } = new List<DocTagViewModel>();

        public List<DocTagViewModel> Add { get; set; } = new List<DocTagViewModel>();

        public List<Tuple<int, DocTagViewModel>> Insert { get; set; } = new List<Tuple<int, DocTagViewModel>>();
    }

    internal class DocTagPositionComparer : System.Collections.Generic.Comparer<DocTagViewModel>
    {
        /// <summary>
        /// Keyed by tag instance. It is consulted only while caching is enabled and is emptied when
        /// caching is turned off, so starts cached during one batch do not carry over to the next.
        /// </summary>
        private readonly Dictionary<DocTagViewModel, int> _startCache = new Dictionary<DocTagViewModel, int>();
        private bool _enableCaching;

        public bool EnableCaching
        {
            get => _enableCaching;
            set
            {
                _enableCaching = value;
                if (!value)
                {
                    _startCache.Clear();
                }
            }
        }

        /// <summary>
        /// Tags in the same block compare by StartPos. Otherwise they compare by computed starts
        /// when x's range can measure distances, and by range start endpoints when it cannot. Ties
        /// fall back to OffsetStart and then EndPos, and any exception makes the pair compare as 0.
        /// </summary>
        public override int Compare(DocTagViewModel x, DocTagViewModel y)
        {
            var result = 0;
            try
            {
                if (x.Block != null && x.Block == y.Block)
                {
                    result = x.StartPos.CompareTo(y.StartPos);
                }
                else if (x.Range.CanGetDistanceBetweenEndpoints)
                {
                    var startOfX = GetStart(x);
                    var startOfY = GetStart(y);
                    result = startOfX.CompareTo(startOfY);
                }
                else
                {
                    result = x.Range.GetRange().CompareEndpoints(RangeEndpoint.Start, y.Range.GetRange(),
                        RangeEndpoint.Start);
                }

                if (result == 0)
                {
                    result = x.Range.OffsetStart.CompareTo(y.Range.OffsetStart);
                    if (result == 0)
                    {
                        result = x.EndPos.CompareTo(y.EndPos);
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        private int GetStart(DocTagViewModel tag)
        {
            if (EnableCaching)
            {
                // Each tag's start is computed once and then read from the cache.
                if (!_startCache.TryGetValue(tag, out var result))
                {
                    result = tag.Range.GetStart();
                    _startCache[tag] = result;
                }

                return result;
            }

            return tag.Range.GetStart();
        }
    }
}

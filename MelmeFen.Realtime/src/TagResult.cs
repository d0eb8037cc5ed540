/*
 * Pairs the tag list of a check with statistics keyed by string; the list itself can still be
 * edited in place.
 */
using System.Collections.Generic;
using MelmeFen.Realtime.Scores;

namespace MelmeFen.Realtime
{
    public class TagResult
    {
        public TagResult(List<IExtendedDocTag> tags, Dictionary<string, ApiTextStat> stats)
        {
            Tags = tags;
            Stats = stats;
        }

        public List<IExtendedDocTag> Tags { get; }

        public Dictionary<string, ApiTextStat> Stats { get; }
    }
}

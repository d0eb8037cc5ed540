/*
 * Filters and ranks tags for display. RemoveCollidedTags drops tags that overlap the last kept
 * neighbour unless an exemption applies. UpdateOverlappingLevels then assigns stacking levels to
 * overlapping highlights. The comparer and predicates classify tags by category, report and HelpId
 * prefix, with TERM_INFORMATION and allconsistency tags treated specially in both collision rules
 * and priority.
 */
using MelmeFen.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelmeFen.Realtime
{
    public static class TagUtils
    {
        /// <summary>
        /// Orders by ascending priority, so tags with no special report come first and
        /// TERM_INFORMATION tags last.
        /// </summary>
        public static IComparer<IExtendedDocTag> TagPriorityComparer { get; } = Comparer<IExtendedDocTag>.Create(ComparePriority);
        /// <summary>
        /// Input must be sorted ascending; each tag is compared only with the last kept tag, so a
        /// dropped tag never blocks later ones. With spans 0-4, 3-6, 8-9 and no exemptions,
        /// backward keeps 8-9 and 3-6 and drops 0-4 (end 4 reaches start 3); forward keeps 0-4,
        /// drops 3-6, keeps 8-9. An empty array returns empty.
        /// </summary>
        public static IExtendedDocTag[] RemoveCollidedTags(IExtendedDocTag[] ascSortedTags, bool backward = true)
        {
            // True when exactly one of the two is an information tag.
            bool hasOneInformationTag(IExtendedDocTag a, IExtendedDocTag i) => CompareTagCategory(a.Category, i.Category) != 0;
            bool hasOneOverlappingTag(IExtendedDocTag a, IExtendedDocTag l) => a.AllowOverlaps || l.AllowOverlaps || IsConsistencyTag(a) || IsConsistencyTag(l);

            List<IExtendedDocTag> result = new List<IExtendedDocTag>();
            void addItem(IExtendedDocTag tag)
            {
                if (backward)
                {
                    // Backward walks from the end, so inserting at the front keeps the output
                    // ascending.
                    result.Insert(0, tag);
                }
                else
                {
                    result.Add(tag);
                }
            }
            bool boundaryCheck(int n) => backward ? n >= 0 : n < ascSortedTags.Length;
            // Ends are inclusive: sharing a single position counts as overlap.
            bool isOverlapped(IExtendedDocTag cur, IExtendedDocTag prev) => backward ? cur.EndPos >= prev.StartPos : cur.StartPos <= prev.EndPos;
            var startIndex = backward ? ascSortedTags.Length - 1 : 0;
            var step = backward ? -1 : 1;
            int curIndex = startIndex;
            int prevIndex = -1;
            while (boundaryCheck(curIndex))
            {
                var curTag = ascSortedTags[curIndex];
                // ElementAtOrDefault returns null for the initial index -1 instead of throwing.
                var prevTag = ascSortedTags.ElementAtOrDefault(prevIndex);

                if (curIndex == startIndex || prevTag == null)
                {
                    addItem(curTag);
                    prevIndex = curIndex;
                }
                else if (!isOverlapped(curTag, prevTag) || hasOneInformationTag(curTag, prevTag) || hasOneOverlappingTag(curTag, prevTag))
                {
                    addItem(curTag);
                    prevIndex = curIndex;
                }

                curIndex += step;
            }
            return result.ToArray();
        }
        
        /// <summary>
        /// Mutates and returns the same array. Keeps a stack of tags still open; a tag starting
        /// before the end of the last added tag raises the levels of stacked tags, so enclosing
        /// tags sit above it. For A 0-10, B 2-5, C 3-4: B raises A to 1, then C raises B to 1 and A
        /// to 2, and C stays 0.
        /// </summary>
        public static IExtendedDocTag[] UpdateOverlappingLevels(IExtendedDocTag[] result)
        {
            // reset all task bar levels
            Array.ForEach(result, t => t.OverlappingLevel = 0);

            // if we have more than one, calculate bar level to smooth taskbar highlights out
            if (result.Length > 1)
            {
                var overlappingArray = new List<IExtendedDocTag>(result.Take(1));
                // Tracks the end of the most recently added tag, not the furthest end seen.
                var  runningOffsetEnd = overlappingArray[0].EndPos;

                for (int i = 1, numResults = result.Length; i < numResults; i++)
                {
                    var tag = result[i];
                    if (tag.StartPos >= runningOffsetEnd)
                    {
                        // Pops finished tags from the top until one still extends past the new
                        // start.
                        while (overlappingArray.Count > 0)
                        {
                            if (overlappingArray[overlappingArray.Count - 1].EndPos > tag.StartPos)
                            {
                                break;
                            }

                            overlappingArray.RemoveAt(overlappingArray.Count - 1);
                        }

                        overlappingArray.Add(tag);
                        runningOffsetEnd = tag.EndPos;
                    }
                    else
                    {
                        for (var j = overlappingArray.Count - 1; j >= 0; j--)
                        {
                            var next = overlappingArray[j];

                            // If the entry below is already more than one level higher, bump this
                            // one and stop, leaving deeper entries unchanged.
                            if (j >= 1 && overlappingArray[j - 1].OverlappingLevel - next.OverlappingLevel > 1)
                            {
                                // smooth levels out
                                next.OverlappingLevel++;
                                break;
                            }

                            next.OverlappingLevel++;
                        }

                        overlappingArray.Add(tag);
                        runningOffsetEnd = tag.EndPos;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns 1 when only a is informational, -1 when only b is, otherwise 0.
        /// </summary>
        public static int CompareTagCategory(string a, string b) => Math.Sign((IsInformationalTag(a) ? 1 : 0) - ((IsInformationalTag(b) ? 1 : 0)));

        public static bool IsStyleGuideTag(this IExtendedDocTag tag) => IsSimpleStyleGuideTag(tag) || IsAdvancedStyleGuideTag(tag);

        /// <summary>
        /// A null HelpId yields false.
        /// </summary>
        public static bool IsSimpleStyleGuideTag(this IExtendedDocTag tag) => tag.HelpId?.StartsWith("SSG_", StringComparison.Ordinal) == true;

        public static bool IsAdvancedStyleGuideTag(this IExtendedDocTag tag) => tag.HelpId?.StartsWith("STYLE_GUIDE_", StringComparison.Ordinal) == true;

        /// <summary>
        /// Subtraction cannot overflow because priorities range from 0 to 3.
        /// </summary>
        private static int ComparePriority(IExtendedDocTag x, IExtendedDocTag y) => GetPriority(x) - GetPriority(y);

        private static int GetPriority(IExtendedDocTag tag)
        {
            if (IsInformationalTag(tag.Category))
            {
                return 3;
            }

            return tag.Report switch
            {
                "allconsistency" => 2,
                "grammarheavy" => 1,

                _ => 0
            };
        }

        private static bool IsInformationalTag(string category) => category == "TERM_INFORMATION";

        private static bool IsConsistencyTag(IExtendedDocTag tag) => tag.Report == "allconsistency";
    }
}

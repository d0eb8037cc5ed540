/*
 * Translates character offsets between a full text and a reduced form of it. TextOffsetMap diffs
 * the two strings with the diff-match-patch library, building each direction's diff lazily on
 * first use and caching it, and maps offsets through diff_xIndex; with no reduced text every
 * offset maps to itself. LegacyTextOffsetMap instead rebuilds the reduced text from recorded
 * deletion ranges and maps offsets by summing the lengths of deletions that precede them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using DiffMatchPatch;
using MelmeFen.Utils;

namespace MelmeFen.Realtime
{
    public class TextOffsetMap : ITextOffsetMap
    {
        private readonly string _fullText;
        private readonly string _reducedText;

        private List<Diff> _reducedToFull;
        private List<Diff> _fullToReduced;

        /// <summary>
        /// One diff_match_patch instance is shared by all maps.
        /// </summary>
        private static readonly diff_match_patch _diffMatchPatch = new diff_match_patch();

        public TextOffsetMap(string fullText, string reducedText = null)
        {
            _fullText = fullText;
            _reducedText = reducedText;
        }

        public string GetReducedText()
        {
            return _reducedText ?? _fullText;
        }

        /// <summary>
        /// Start and end mapping differ only in the flag passed to diff_xIndex.
        /// </summary>
        public int GetOffsetInFullStringForStart(int offset)
        {
            if (_reducedText != null)
            {
                return _diffMatchPatch.diff_xIndex(ReducedToFull, offset, false);
            }
            return offset;
        }

        public int GetOffsetInFullStringForEnd(int offset)
        {
            if (_reducedText != null)
            {
                return _diffMatchPatch.diff_xIndex(ReducedToFull, offset, true);
            }
            return offset;
        }

        public int GetOffsetInReducedString(int offset)
        {
            if (_reducedText != null)
            {
                return _diffMatchPatch.diff_xIndex(FullToReduced, offset, false);
            }
            return offset;
        }

        /// <summary>
        /// Computed on first access and reused afterwards; stays null when there is no reduced
        /// text.
        /// </summary>
        private List<Diff> ReducedToFull
        {
            get
            {
                if (_reducedToFull == null && _reducedText != null)
                {
                    _reducedToFull = Diff(_reducedText, _fullText);
                }
                return _reducedToFull;
            }
        }

        private List<Diff> FullToReduced
        {
            get
            {
                if (_fullToReduced == null && _reducedText != null)
                {
                    _fullToReduced = Diff(_fullText, _reducedText);
                }
                return _fullToReduced;
            }
        }

        private static List<Diff> Diff(string text1, string text2)
        {
            List<Diff> diff = _diffMatchPatch.diff_main(text1, text2);
            // Both cleanups fold small edits into larger blocks, so offsets are mapped across
            // coherent chunks rather than scattered character matches.
            _diffMatchPatch.diff_cleanupSemantic(diff);
            _diffMatchPatch.diff_cleanupEfficiency(diff);
            return diff;
        }
    }

    /// <summary>
    /// This class is deprecated in favor of <see cref="TextOffsetMap"/>, which uses a different algorithm that is much more performant and accurate.
    /// This class will NOT be supported by any further bug fixes or enhancements.
    /// </summary>
    public class LegacyTextOffsetMap : ITextOffsetMap
    {
        /// <summary>
        /// Null when constructed with null text.
        /// </summary>
        private readonly StringInfo _fullText;

        private readonly List<Deletion> _deletions = new List<Deletion>();

        private bool _deletionsSortedAndMerged;

        public LegacyTextOffsetMap(string fullText)
        {
            if (fullText != null)
            {
                _fullText = new StringInfo(fullText);
            }
        }

        /// <summary>
        /// Ranges are half-open: Length is End - Start and rebuilding resumes at End. Adding marks
        /// the list for re-sorting and merging.
        /// </summary>
        public void AddDeletion(int start, int end)
        {
            _deletions.Add(new Deletion
            {
                Start = start,
                End = end
            });
            _deletionsSortedAndMerged = false;
        }

        /// <summary>
        /// Must run before the full-string mappings, since it is the only place StartShort is set;
        /// until then every StartShort is 0. Example: full text "abcXYZdef" with deletion 3-6
        /// yields "abcdef" and StartShort 3.
        /// </summary>
        public string GetReducedText()
        {
            if (_deletions == null || !_deletions.Any() || _fullText.IsNullOrEmpty())
            {
                return _fullText?.String ?? "";
            }

            var startIndex = 0;

            var endpoint = _fullText.LengthInTextElements;

            var returnValue = new StringBuilder();

            SortAndMergeDeletions();

            // Build reducedText by only appending nontext between 2 deletions
            // between PREVIOUS deletion end (startIndex) and NEXT deletion start
            foreach (var deletion in _deletions)
            {
                if (deletion.Start >= startIndex)
                {
                    var length = deletion.Start - startIndex;

                    var portion = _fullText.SubstringByTextElements(startIndex, length);

                    returnValue.Append(portion);

                    // StartShort is where the deleted span would have begun in the reduced text.
                    deletion.StartShort = returnValue.GetLengthInTextElements();

                    startIndex = deletion.End;
                }
            }

            // Add in all text after the last deletion
            var remainingText = endpoint - startIndex;
            if (remainingText > 0 && startIndex < endpoint && startIndex >= 0)
            {
                var nonLinkText = _fullText.SubstringByTextElements(startIndex);
                returnValue.Append(nonLinkText);
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Counts deletions at or before the offset, so an offset at a deletion point lands after
        /// it: in the example, 3 maps to 6, the "d".
        /// </summary>
        public int GetOffsetInFullStringForStart(int offset)
        {
            SortAndMergeDeletions();

            var precedingDeletions = _deletions.Where(x => x.StartShort <= offset);

            return offset + precedingDeletions.Sum(x => x.Length());
        }

        /// <summary>
        /// Strictly before: an end offset at the deletion point stays before it, so 3 maps to 3.
        /// </summary>
        public int GetOffsetInFullStringForEnd(int offset)
        {
            SortAndMergeDeletions();

            var precedingDeletions = _deletions.Where(x => x.StartShort < offset);

            return offset + precedingDeletions.Sum(x => x.Length());
        }

        /// <summary>
        /// Subtracts deletions starting before the offset in the full text, e.g. 7 ("e") becomes 4;
        /// an offset inside a deletion is reduced by the whole deletion length.
        /// </summary>
        public int GetOffsetInReducedString(int offset)
        {
            SortAndMergeDeletions();

            var precedingDeletions = _deletions.Where(x => x.Start < offset);

            return offset - precedingDeletions.Sum(x => x.Length());
        }

        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        private void SortAndMergeDeletions()
        {
            if (_deletionsSortedAndMerged)
            {
                return;
            }

            // Sorts by start, then merges ranges that overlap or touch: 2-5 and 5-8 become 2-8
            // because 5 is not greater than 5.
            _deletions.Sort((x, y) => x.Start.CompareTo(y.Start));

            var index = 1;

            while (index < _deletions.Count)
            {
                var prevLink = _deletions[index - 1];

                var currentLink = _deletions[index];

                if (currentLink.Start > prevLink.End)
                {
                    ++index;
                }
                else
                {
                    prevLink.End = Math.Max(prevLink.End, currentLink.End);

                    _deletions.RemoveAt(index);
                }
            }

            // Stays valid until the next AddDeletion.
            _deletionsSortedAndMerged = true;
        }

        private class Deletion
        {
            public int Start { get; set; }

            public int End { get; set; }

            public int Length()
            {
                return End - Start;
            }

            public int StartShort { get; set; }
        }
    }
}

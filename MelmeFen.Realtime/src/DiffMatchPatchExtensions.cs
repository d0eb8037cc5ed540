using System.Collections.Generic;
using DiffMatchPatch;

namespace MelmeFen.Realtime
{
    /// <summary>
    /// The served DiffMatchPatch has only diff_xIndex(diffs, loc); TextOffsetMap also maps end offsets.
    /// </summary>
    internal static class DiffMatchPatchExtensions
    {
        /// <summary>
        /// Maps an offset of text1 to text2. A start offset lands after text inserted at that point and at the
        /// start of a replaced run; an end offset lands before text inserted at that point and at the end of a
        /// replaced run.
        /// </summary>
        public static int diff_xIndex(this diff_match_patch dmp, List<Diff> diffs, int loc, bool isEnd)
        {
            if (!isEnd)
            {
                return dmp.diff_xIndex(diffs, loc);
            }

            int chars1 = 0, chars2 = 0, lastChars1 = 0, lastChars2 = 0;
            int x;
            for (x = 0; x < diffs.Count; x++)
            {
                var diff = diffs[x];
                if (diff.operation != Operation.INSERT)
                {
                    chars1 += diff.text.Length;
                }
                if (diff.operation != Operation.DELETE)
                {
                    chars2 += diff.text.Length;
                }
                if (chars1 >= loc)
                {
                    break;
                }
                lastChars1 = chars1;
                lastChars2 = chars2;
            }

            if (x < diffs.Count && diffs[x].operation == Operation.DELETE)
            {
                // End of the changed run: past the text that replaced the deleted text.
                for (var i = x + 1; i < diffs.Count && diffs[i].operation == Operation.INSERT; i++)
                {
                    lastChars2 += diffs[i].text.Length;
                }
                return lastChars2;
            }
            return lastChars2 + (loc - lastChars1);
        }
    }
}

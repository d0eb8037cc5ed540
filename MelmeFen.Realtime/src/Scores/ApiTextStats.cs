/*
 * Holds named text statistics keyed by stat type, for the document and for each paragraph.
 * Statistics arrive either as two lists, which are turned into dictionaries, or as per-paragraph
 * dictionaries merged into the document's. Lookups give null or zero for a missing stat.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelmeFen.Realtime.Scores
{
    /// <summary>
    /// Statistics of a document, by name, for the whole text and for each paragraph.
    /// </summary>
    public class ApiTextStats
    {
        /// <summary>
        /// Empty stats: both collections exist but hold nothing.
        /// </summary>
        public ApiTextStats()
            : this(null, (List<List<ApiTextStat>>)null)
        {
        }

        public ApiTextStats(List<ApiTextStat> forDocument, List<List<ApiTextStat>> byParagraph)
        {
            ForDocument = ToDictionary(forDocument);
            ByParagraph = byParagraph?.Select(ToDictionary).ToList() ?? new List<Dictionary<string, ApiTextStat>>();
        }

        /// <summary>
        /// Joins the statistics of separately checked paragraphs into those of the document.
        /// </summary>
        public ApiTextStats(IEnumerable<Dictionary<string, ApiTextStat>> byParagraph)
        {
            ByParagraph = byParagraph.ToList();
            // Same-named stats of all paragraphs merge. Values are concatenated in paragraph order
            // so that Value sums them, and categories are deduplicated. E.g. WordCount values 12
            // and 8 become [12, 8], with Value 20.
            ForDocument = ByParagraph.SelectMany(x => x.Values)
                .GroupBy(x => x.StatType)
                .ToDictionary(g => g.Key, g => new ApiTextStat(g.Key, g.SelectMany(x => x.Values),
                    g.SelectMany(x => x.RealtimeTagsCategories).Distinct().ToArray()));
        }

        public Dictionary<string, ApiTextStat> ForDocument { get; }

        public List<Dictionary<string, ApiTextStat>> ByParagraph { get; }

        public ApiTextStat GetDocumentStat(string name)
        {
            return ForDocument.TryGetValue(name, out var stat) ? stat : null;
        }

        public int WordCount()
        {
            // The cast truncates the summed double toward zero. The result is 0 when there is no
            // WordCount stat.
            return (int)(GetDocumentStat("WordCount")?.Value ?? 0);
        }

        private static Dictionary<string, ApiTextStat> ToDictionary(List<ApiTextStat> stats)
        {
            var result = new Dictionary<string, ApiTextStat>();
            if (stats != null)
            {
                foreach (var stat in stats.Where(x => x.StatType != null))
                {
                    // A later stat of the same type replaces an earlier one. Stats with a null
                    // type were already dropped.
                    result[stat.StatType] = stat;
                }
            }
            return result;
        }
    }
}

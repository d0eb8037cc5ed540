using System.Collections.Generic;
using System.Linq;

namespace MelmeFen.Realtime.Scores
{
    /// <summary>
    /// One named statistic of a text: its values (e.g. one per sentence) and the realtime tag categories it counts.
    /// </summary>
    public class ApiTextStat
    {
        public ApiTextStat(string statType, IEnumerable<double> values, string[] realtimeTagsCategories)
        {
            StatType = statType;
            Values = values?.ToList() ?? new List<double>();
            RealtimeTagsCategories = realtimeTagsCategories ?? new string[0];
        }

        public string StatType { get; }

        public IReadOnlyList<double> Values { get; }

        public string[] RealtimeTagsCategories { get; }

        public double Value => Values.Sum();
    }
}

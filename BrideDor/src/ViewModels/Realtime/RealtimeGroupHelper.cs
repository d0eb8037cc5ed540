/*
 * Maps a realtime check category to a RealtimeGroup, and falls back to Style.
 */
namespace BrideDor.ViewModels.Realtime
{
	internal static class RealtimeGroupHelper
	{
		public static RealtimeGroup GetGroup(string category)
		{
			switch (category)
			{
				case "grammargrammar":
					return RealtimeGroup.Grammar;
				case "grammarspelling":
				case "TERM_DEPRECATED":
					return RealtimeGroup.Spelling;
				case "passive":
					return RealtimeGroup.Passive;
			}

			// A null category matches none of the cases above. The exact cases are case-sensitive,
			// while the prefix tests ignore case, so "Consistency_x" gives Grammar but "Passive"
			// gives Style.
			if (category == null)
				return RealtimeGroup.Style;

			if (category.StartsWith("consistency", System.StringComparison.OrdinalIgnoreCase)
				|| category.StartsWith("acronym_realtime_", System.StringComparison.OrdinalIgnoreCase))
				return RealtimeGroup.Grammar;

			return RealtimeGroup.Style;
		}
	}
}

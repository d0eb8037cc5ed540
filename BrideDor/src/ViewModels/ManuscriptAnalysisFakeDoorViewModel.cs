/*
 * Configures the waiting-list dialog for the manuscript analysis feature with a name from the
 * resource strings, a subtitle and three bullet lines. Its events are tagged with the "taxonomy"
 * metrics state.
 */
using BrideDor.Resources;

namespace BrideDor.ViewModels
{
	public class ManuscriptAnalysisFakeDoorViewModel : FakeDoorViewModel
	{
		public ManuscriptAnalysisFakeDoorViewModel()
		{
			FeatureName = AppStrings.ManuscriptAnalysisName;
			Subtitle = "Get in-depth, actionable feedback on your full manuscript.";
			Contents.Add("Understand your story's strengths, weaknesses, and opportunities for improvement.");
			Contents.Add("Learn how to fix plot holes, pacing issues, and story inconsistencies.");
			Contents.Add("Get specific, prioritized suggestions to improve your characters and world.");
		}

		protected override string MetricsState => "taxonomy";
	}
}

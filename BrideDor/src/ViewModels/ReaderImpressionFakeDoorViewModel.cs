/*
 * Configures the waiting-list dialog for the reader impression feature with a name from the
 * resource strings, a subtitle and three bullet lines. Its events are tagged with the
 * "beta-reader" metrics state.
 */
using BrideDor.Resources;

namespace BrideDor.ViewModels
{
	public class ReaderImpressionFakeDoorViewModel : FakeDoorViewModel
	{
		public ReaderImpressionFakeDoorViewModel()
		{
			FeatureName = AppStrings.ReaderImpressionName;
			Subtitle    = "Get your ideal reader's perspective on your full story.";
			Contents.Add("See whether your ideal reader will emotionally connect with your story.");
			Contents.Add("Discover which parts of your story hold your reader's attention and which lose their interest.");
			Contents.Add("Get ideas for improving your story's engagement and emotional depth.");
		}

		protected override string MetricsState => "beta-reader";
	}
}

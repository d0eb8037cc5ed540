/*
 * Carries a pane's view model and its new visibility.
 */
using BrideDor.ViewModels;

namespace BrideDor.ApplicationShared {

    public class TaskPaneVisibilityChangedEventArgs {
        public AnalysisViewModel Model { get; set; }

        public bool IsVisible { get; set; }
    }

}

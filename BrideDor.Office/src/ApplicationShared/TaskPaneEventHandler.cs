/*
 * Delegate type for the event raised when a task pane's visibility changes.
 */
namespace BrideDor.ApplicationShared {

    public delegate void TaskPaneEventHandler(object sender, TaskPaneVisibilityChangedEventArgs e);
}

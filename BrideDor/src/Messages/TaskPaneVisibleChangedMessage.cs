/*
 * Message reporting that the task pane was shown or hidden.
 */
namespace BrideDor.Messages
{
    public class TaskPaneVisibleChangedMessage
    {
        public bool IsVisible { get; set; }
    }
}

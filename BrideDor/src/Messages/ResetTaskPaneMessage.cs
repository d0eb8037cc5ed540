/*
 * Message asking the task pane of the document with the given token to go back to its first state.
 */
namespace BrideDor.Messages
{
    public class ResetTaskPaneMessage
    {
        public string Token { get; set; }
    }
}

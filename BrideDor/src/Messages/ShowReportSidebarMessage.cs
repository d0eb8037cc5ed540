/*
 * Message with no data; sent with a document token to show that document's report sidebar.
 */
namespace BrideDor.Messages
{
    public class ShowReportSidebarMessage
    {
    }
}

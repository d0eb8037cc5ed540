/*
 * Message reporting how a report run for the document with the given token ended.
 */
namespace BrideDor.Messages
{
    public enum RunReportStatus
    {
        Success,
        Finish
    }

    public class RunReportMessage
    {
        public RunReportStatus Status { get; set; }

        public bool Refresh { get; set; }

        public string Token { get; set; }
    }
}

// Stand-in for the vendor SDK: models of the stored-report archive and of the long-running
// manuscript report that lands in it.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelroRia.SDK.Model
{
    public enum ReportHistoryItemStatus { InProgress, Ready, Completed, Viewed }

    public class ReportHistoryItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string ReportName { get; set; }
        public string ReportSubName { get; set; }
        public string BlobName { get; set; }
        public ReportHistoryItemStatus Status { get; set; }
        public bool IsViewed { get; set; }
        public bool IsUserNotified { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime ReportRunDateTime { get; set; }
    }

    public class ReportHistoryNotificationItem
    {
        public string BlobName { get; set; }
        public string ReportName { get; set; }
        public ReportHistoryItemStatus? Status { get; set; }
        public bool IsViewed { get; set; }
        public bool IsUserNotified { get; set; }

        public override bool Equals(object obj) =>
            obj is ReportHistoryNotificationItem other && BlobName == other.BlobName && ReportName == other.ReportName
            && Status == other.Status && IsViewed == other.IsViewed && IsUserNotified == other.IsUserNotified;

        public override int GetHashCode() => (BlobName ?? "").GetHashCode();
    }

    public class ReportHistoryNotification
    {
        public List<ReportHistoryNotificationItem> Items { get; set; }
    }

    public class ReportHistoryItemRequest
    {
        public string BlobName { get; set; }
    }

    public class ReportHistoryItemContents
    {
        public string Html { get; set; }
    }

    public class MarkAsViewedRequest
    {
        public string BlobName { get; set; }
    }

    /// <summary>No blob names marks every report of the user as notified.</summary>
    public class MarkAsNotifiedRequest
    {
        public string[] BlobNames { get; set; }
    }

    public class DeleteByIdModel
    {
        public long Id { get; set; }
    }

    public class DocumentMetadataRequest
    {
    }

    public class ManuscriptAnalysisRequest
    {
        public string Text { get; set; }
        public DocumentMetadataRequest Document { get; set; }
        // Style and Language take the caller's writing-style and language enums, sent by name.
        [JsonConverter(typeof(StringEnumConverter))]
        public Enum Style { get; set; }
        public long? DocumentType { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public Enum Language { get; set; }
    }
}

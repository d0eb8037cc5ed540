// Stand-in for the vendor SDK: the archive of stored reports.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class ReportHistoryApi : ApiBase
    {
        public ReportHistoryApi(Configuration configuration = null) : base(configuration)
        {
        }

        public ReportHistoryApi(string basePath) : base(basePath)
        {
        }

        public Task<List<ReportHistoryItem>> GetReportHistoryItemsAsync() => CallAsync<List<ReportHistoryItem>>(Method.GET, "/v1/reporthistory");

        public Task RenameItemsAsync(List<ReportHistoryItem> items) => CallAsync<object>(Method.POST, "/v1/reporthistory/rename", items);

        public Task DeleteAsync(List<DeleteByIdModel> items) => CallAsync<object>(Method.POST, "/v1/reporthistory/delete", items);

        public Task MarkAsViewedAsync(MarkAsViewedRequest request) => CallAsync<object>(Method.POST, "/v1/reporthistory/viewed", request);

        public Task MarkAsNotifiedAsync(MarkAsNotifiedRequest request) => CallAsync<object>(Method.POST, "/v1/reporthistory/notified", request);

        public Task<ReportHistoryNotification> GetReportHistoryNotificationAsync() =>
            CallAsync<ReportHistoryNotification>(Method.GET, "/v1/reporthistory/notification");

        public Task<ApiResponse<ReportHistoryItemContents>> GetReportHistoryItemContentsAsyncWithHttpInfo(ReportHistoryItemRequest request) =>
            CallWithHttpInfoAsync<ReportHistoryItemContents>(Method.POST, "/v1/reporthistory/contents", request);
    }
}

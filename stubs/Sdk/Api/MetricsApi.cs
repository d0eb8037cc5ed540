// Stand-in for the vendor SDK: daily usage metrics.
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api
{
    public class MetricsApi : ApiBase
    {
        public MetricsApi(Configuration configuration = null) : base(configuration)
        {
        }

        public MetricsApi(string basePath) : base(basePath)
        {
        }

        public Task PostAsync(DailyMetricRequest request) => CallAsync<object>(Method.POST, "/v1/metrics/daily", request);
    }
}

// Stand-in for the vendor SDK: a long analysis is posted as a job, then polled until it is done.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;

namespace TelroRia.SDK.Api.Async
{
    public abstract class PollingApi<TRequest, TResponse, TAsyncResponse> : ApiBase
        where TAsyncResponse : AsyncResponse<TResponse>
    {
        public const string InProgress = "InProgress", Completed = "Completed", Failed = "Failed";

        private readonly string _path;

        protected PollingApi(Configuration configuration, int pollIntervalMs, string path) : base(configuration)
        {
            PollIntervalMs = pollIntervalMs;
            _path = path;
        }

        public int PollIntervalMs { get; }

        public TResponse Post(TRequest request)
        {
            var job = Call<TAsyncResponse>(Method.POST, _path, request);
            while (job.Status == InProgress)
            {
                Thread.Sleep(PollIntervalMs);
                job = Call<TAsyncResponse>(Method.GET, _path + "/{id}", pathParams: IdOf(job));
            }
            return ResultOf(job);
        }

        public async Task<TResponse> PostAsync(TRequest request)
        {
            var job = await CallAsync<TAsyncResponse>(Method.POST, _path, request).ConfigureAwait(false);
            while (job.Status == InProgress)
            {
                await Task.Delay(PollIntervalMs).ConfigureAwait(false);
                job = await CallAsync<TAsyncResponse>(Method.GET, _path + "/{id}", pathParams: IdOf(job)).ConfigureAwait(false);
            }
            return ResultOf(job);
        }

        private static Dictionary<string, string> IdOf(TAsyncResponse job) => new Dictionary<string, string> { { "id", job.Id } };

        private static TResponse ResultOf(TAsyncResponse job)
        {
            if (job.Status != Completed)
                throw new ApiException(500, "Analysis failed: " + job.Error, job.Error);
            return job.Result;
        }
    }
}

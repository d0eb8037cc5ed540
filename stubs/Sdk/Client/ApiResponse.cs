// Stand-in for the vendor SDK client: a result with its HTTP status and headers.
using System.Collections.Generic;

namespace TelroRia.SDK.Client
{
    public class ApiResponse<T>
    {
        public ApiResponse(int statusCode, IDictionary<string, string> headers, T data)
        {
            StatusCode = statusCode;
            Headers = headers;
            Data = data;
        }

        public int StatusCode { get; }
        public IDictionary<string, string> Headers { get; }
        public T Data { get; }
    }
}

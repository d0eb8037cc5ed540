// Stand-in for the vendor SDK client: error of a call; ErrorCode is the HTTP status (0 = no answer).
using System;

namespace TelroRia.SDK.Client
{
    public class ApiException : Exception
    {
        public ApiException()
        {
        }

        public ApiException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ApiException(int errorCode, string message, string errorContent) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }

        public int ErrorCode { get; set; }
        public string ErrorContent { get; set; }
    }
}

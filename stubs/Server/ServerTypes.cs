// Stand-in for the vendor's web API server: request, result, error and per-session state types.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using TelroRia.SDK.Client;

namespace SdkServer
{
    public class ServerSession
    {
        public ServerSession(long id, string name)
        {
            Id = id;
            Name = name;
        }

        public long Id { get; }
        public string Name { get; }

        /// <summary>In-memory state of this session, one entry per key.</summary>
        public ConcurrentDictionary<string, object> Items { get; } = new ConcurrentDictionary<string, object>();

        public T Get<T>(string key) where T : new() => (T)Items.GetOrAdd(key, _ => new T());
    }

    public class ServerRequest
    {
        public ServerRequest(HttpListenerRequest raw, string body, Dictionary<string, string> pathParams)
        {
            Raw = raw;
            Body = body;
            PathParams = pathParams;
        }

        public HttpListenerRequest Raw { get; }
        public string Body { get; }
        public Dictionary<string, string> PathParams { get; }
        public NameValueCollection Query => Raw.QueryString;
        public NameValueCollection Headers => Raw.Headers;

        /// <summary>The caller's session, or null when it came with a licence code or no credentials.</summary>
        public ServerSession Session { get; set; }

        public T BodyAs<T>()
        {
            var value = JsonConvert.DeserializeObject<T>(Body, ApiClient.SerializerSettings);
            if (value == null)
                throw new HttpError(400, "Missing request body");
            return value;
        }
    }

    public class HttpResult
    {
        public HttpResult(int status, byte[] body, string contentType)
        {
            Status = status;
            Body = body;
            ContentType = contentType;
        }

        public int Status { get; }
        public byte[] Body { get; }
        public string ContentType { get; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        /// <summary>Set-Cookie values, one header each.</summary>
        public List<string> Cookies { get; } = new List<string>();

        public static HttpResult Json(object value, int status = 200) =>
            new HttpResult(status, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, ApiClient.SerializerSettings)), "application/json; charset=utf-8");

        public static HttpResult Text(int status, string text) =>
            new HttpResult(status, Encoding.UTF8.GetBytes(text ?? ""), "text/plain; charset=utf-8");
    }

    public class HttpError : Exception
    {
        public HttpError(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }
}

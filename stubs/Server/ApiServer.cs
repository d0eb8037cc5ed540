// Stand-in for the vendor's web API server: a small HTTP server on 127.0.0.1 that checks the
// credentials the SDK client sends and hands each request to the route registered for it. Routes
// are added per area in other files of this partial class, by methods marked [Routes].
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelroRia.SDK.Client;

namespace SdkServer
{
    public enum Access
    {
        /// <summary>Needs a session the server issued (session id and name headers).</summary>
        Session,
        /// <summary>Needs an X-SIG header: Base64 HMAC-SHA256 of the body.</summary>
        Signed,
        Anonymous
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RoutesAttribute : Attribute
    {
    }

    public partial class ApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Route> _routes = new List<Route>();
        private long _nextSessionId = 1000;

        public ApiServer(int port = 0)
        {
            Port = port != 0 ? port : FreePort();
            BaseUrl = $"http://127.0.0.1:{Port}/";
            _listener.Prefixes.Add(BaseUrl);
            foreach (var m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                         .Where(m => m.GetCustomAttribute<RoutesAttribute>() != null))
                m.Invoke(this, null);
        }

        public int Port { get; }
        public string BaseUrl { get; }

        /// <summary>Key of the X-SIG signature; the client signs with the same placeholder key.</summary>
        public string HmacKey { get; set; } = "YOUR_HMAC_KEY";

        public ConcurrentDictionary<long, ServerSession> Sessions { get; } = new ConcurrentDictionary<long, ServerSession>();

        public ServerSession AddSession(string name)
        {
            var session = new ServerSession(Interlocked.Increment(ref _nextSessionId), name);
            Sessions[session.Id] = session;
            return session;
        }

        /// <summary>The licence server stand-in refuses every licence code.</summary>
        private bool LicenceAccepted(string licenceCode) => false;

        public void Map(string method, string pattern, Func<ServerRequest, object> handler, Access access = Access.Session)
        {
            _routes.Add(new Route(method, pattern, handler, access));
        }

        public ApiServer Start()
        {
            _listener.Start();
            Task.Run(ListenLoop);
            return this;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task ListenLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpResult result;
            try
            {
                result = Dispatch(context.Request);
            }
            catch (HttpError e)
            {
                result = HttpResult.Text(e.Status, e.Message);
            }
            catch (JsonException e)
            {
                result = HttpResult.Text(400, e.Message);
            }
            catch (Exception e)
            {
                result = HttpResult.Text(500, e.Message);
            }
            try
            {
                var response = context.Response;
                response.StatusCode = result.Status;
                foreach (var h in result.Headers)
                    response.Headers[h.Key] = h.Value;
                foreach (var cookie in result.Cookies)
                    response.Headers.Add("Set-Cookie", cookie);
                response.ContentType = result.ContentType;
                response.ContentLength64 = result.Body.Length;
                response.OutputStream.Write(result.Body, 0, result.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // client went away
            }
        }

        private HttpResult Dispatch(HttpListenerRequest raw)
        {
            string body;
            using (var reader = new System.IO.StreamReader(raw.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var path = raw.Url.AbsolutePath;
            Dictionary<string, string> pathParams = null;
            var route = _routes.FirstOrDefault(r => r.Method.Equals(raw.HttpMethod, StringComparison.OrdinalIgnoreCase)
                                                    && (pathParams = r.Match(path)) != null);
            if (route == null)
                return HttpResult.Text(404, "No route for " + raw.HttpMethod + " " + path);
            var request = new ServerRequest(raw, body, pathParams);
            switch (route.Access)
            {
                case Access.Session:
                    request.Session = FindSession(raw);
                    if (request.Session == null)
                    {
                        var licence = raw.Headers[CredentialHeaders.LicenseCode];
                        if (string.IsNullOrEmpty(licence) || !LicenceAccepted(licence))
                            return HttpResult.Text(401, "Unauthorized: no valid session or licence");
                    }
                    break;
                case Access.Signed:
                    if (raw.Headers[CredentialHeaders.Signature] != Sign(body))
                        return HttpResult.Text(401, "Unauthorized: bad or missing signature");
                    request.Session = FindSession(raw);
                    break;
                default:
                    request.Session = FindSession(raw);
                    break;
            }
            var answer = route.Handler(request);
            return answer as HttpResult ?? (answer == null ? new HttpResult(204, new byte[0], "text/plain") : HttpResult.Json(answer));
        }

        public string Sign(string body)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(HmacKey)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(body ?? "")));
        }

        private ServerSession FindSession(HttpListenerRequest raw)
        {
            return long.TryParse(raw.Headers[CredentialHeaders.SessionId], out var id)
                   && Sessions.TryGetValue(id, out var session)
                   && session.Name == raw.Headers[CredentialHeaders.SessionName]
                ? session
                : null;
        }

        private class Route
        {
            private readonly string[] _segments;

            public Route(string method, string pattern, Func<ServerRequest, object> handler, Access access)
            {
                Method = method;
                Handler = handler;
                Access = access;
                _segments = pattern.Trim('/').Split('/');
            }

            public string Method { get; }
            public Func<ServerRequest, object> Handler { get; }
            public Access Access { get; }

            public Dictionary<string, string> Match(string path)
            {
                var parts = path.Trim('/').Split('/');
                if (parts.Length != _segments.Length)
                    return null;
                var values = new Dictionary<string, string>();
                for (var i = 0; i < parts.Length; i++)
                {
                    var segment = _segments[i];
                    if (segment.StartsWith("{") && segment.EndsWith("}"))
                        values[segment.Substring(1, segment.Length - 2)] = Uri.UnescapeDataString(parts[i]);
                    else if (!segment.Equals(parts[i], StringComparison.OrdinalIgnoreCase))
                        return null;
                }
                return values;
            }
        }
    }
}

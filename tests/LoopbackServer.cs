// Test helper: an HTTP server on 127.0.0.1 that serves given bodies by path and records requests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CyveNor.Tests
{
    internal sealed class LoopbackServer : IDisposable
    {
        /// <summary>
        /// Routes are keyed by absolute path and hold the answer function and content type. The
        /// background loop reads them while tests add to them, so every access is locked.
        /// </summary>
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Tuple<Func<string, byte[]>, string>> routes = new Dictionary<string, Tuple<Func<string, byte[]>, string>>();

        public LoopbackServer()
        {
            // Binding to port 0 lets the system choose a free port; the probe is stopped so that
            // HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            // The request loop runs in the background, so the constructor returns without waiting.
            Task.Run(Serve);
        }

        public int Port { get; private set; }

        /// <summary>Requests received: method, path and query, headers, body.</summary>
        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public string Url(string path) { return "http://127.0.0.1:" + Port + path; }

        public void Serve(string path, string body, string contentType = "text/xml")
        {
            Serve(path, Encoding.UTF8.GetBytes(body), contentType);
        }

        public void Serve(string path, byte[] body, string contentType)
        {
            // The same bytes are returned for every request, whatever its body.
            Serve(path, request => body, contentType);
        }

        /// <summary>Answers each request to the path with what the function makes of its body.</summary>
        public void Serve(string path, Func<string, byte[]> answer, string contentType)
        {
            // Serving a path again replaces its earlier answer.
            lock (routes) routes[path] = Tuple.Create(answer, contentType);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, the pending wait fails and the loop ends.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string body;
                // The body is read in full before anything else, so it can be both recorded and
                // handed to the answer function.
                using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
                // Every request is recorded, including those later answered with 404.
                Requests.Enqueue(new Request
                {
                    Method = context.Request.HttpMethod,
                    PathAndQuery = context.Request.Url.PathAndQuery,
                    Headers = context.Request.Headers,
                    Body = body
                });
                Tuple<Func<string, byte[]>, string> route;
                // Routing uses the path without the query, so "/feed?q=x" is answered by "/feed".
                lock (routes) routes.TryGetValue(context.Request.Url.AbsolutePath, out route);
                if (route == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    context.Response.ContentType = route.Item2;
                    var answer = route.Item1(body);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                }
                // Closing the response sends it; a 404 goes out with an empty body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        internal sealed class Request
        {
            public string Method;
            public string PathAndQuery;
            public System.Collections.Specialized.NameValueCollection Headers;
            public string Body;
        }
    }
}

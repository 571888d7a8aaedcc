// Stand-in for the game's servers, written for this project: a small HTTP server on 127.0.0.1
// (HttpListener) that routes POSTed JSON bodies by path and answers 200 with JSON or a plain word.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    public sealed class HttpRequestData
    {
        public string Path = string.Empty;
        public string Text = string.Empty;
        /// <summary>The parsed body; null when it is not JSON.</summary>
        public JsonNode Body;
        public string RemoteIp = string.Empty;
    }

    public sealed class HttpReply
    {
        public string Text;
        public string ContentType;

        public static HttpReply Json(JsonNode node)
        {
            return new HttpReply { Text = GameServer.Json.Print(node), ContentType = "application/json" };
        }

        /// <summary>A plain word the client compares whole ("ok", "error", "param error", "none", ...).</summary>
        public static HttpReply Word(string word)
        {
            return new HttpReply { Text = word, ContentType = "text/plain" };
        }

        public static readonly HttpReply Ok = Word("ok");
        public static readonly HttpReply Error = Word("error");
        public static readonly HttpReply ParamError = Word("param error");
    }

    public abstract class HttpServerBase : IDisposable
    {
        readonly Dictionary<string, Func<HttpRequestData, HttpReply>> routes = new Dictionary<string, Func<HttpRequestData, HttpReply>>();
        HttpListener listener;
        Thread thread;
        volatile bool stopping;

        public int Port { get; private set; }

        protected void Route(string path, Func<HttpRequestData, HttpReply> handler)
        {
            routes[path] = handler;
        }

        public IEnumerable<string> Paths
        {
            get { return routes.Keys; }
        }

        /// <summary>
        /// The reply for one request, run one at a time (the store is not shared between threads).
        /// </summary>
        protected abstract HttpReply Dispatch(HttpRequestData request, Func<HttpRequestData, HttpReply> handler);

        /// <summary>
        /// Listens on 127.0.0.1:port; port 0 picks a free one.
        /// </summary>
        public void Start(int port)
        {
            Exception last = null;
            for (int attempt = 0; attempt < 20; ++attempt)
            {
                int tryPort = port != 0 ? port : FreePort();
                HttpListener candidate = new HttpListener();
                candidate.Prefixes.Add("http://127.0.0.1:" + tryPort + "/");
                candidate.Prefixes.Add("http://localhost:" + tryPort + "/");
                try
                {
                    candidate.Start();
                }
                catch (HttpListenerException e)
                {
                    last = e;
                    candidate.Close();
                    if (port != 0)
                    {
                        break;
                    }
                    continue;
                }
                listener = candidate;
                Port = tryPort;
                thread = new Thread(Loop) { IsBackground = true, Name = GetType().Name };
                thread.Start();
                return;
            }
            throw new InvalidOperationException("cannot listen on 127.0.0.1:" + port, last);
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Loop()
        {
            while (!stopping)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    if (stopping)
                    {
                        return;
                    }
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            try
            {
                HttpRequestData request = new HttpRequestData();
                request.Path = context.Request.Url.AbsolutePath;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request.Text = reader.ReadToEnd();
                }
                request.Body = Json.Parse(request.Text);
                request.RemoteIp = context.Request.RemoteEndPoint == null ? string.Empty : context.Request.RemoteEndPoint.Address.ToString();

                Func<HttpRequestData, HttpReply> handler;
                HttpReply reply;
                if (!routes.TryGetValue(request.Path, out handler))
                {
                    context.Response.StatusCode = 404;
                    reply = HttpReply.Word("not found");
                }
                else if (request.Body == null)
                {
                    reply = HttpReply.ParamError;
                }
                else
                {
                    reply = Dispatch(request, handler);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Text);
                Console.Out.WriteLine(GetType().Name + " " + request.Path + " -> " + context.Response.StatusCode + ", " + bytes.Length + " bytes");
                context.Response.ContentType = reply.ContentType + "; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.OutputStream.Close();
            }
            catch (Exception e)
            {
                try
                {
                    Console.Error.WriteLine(GetType().Name + ": " + e);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            stopping = true;
            if (listener != null)
            {
                try
                {
                    listener.Stop();
                    listener.Close();
                }
                catch (Exception)
                {
                }
            }
            if (thread != null)
            {
                thread.Join(2000);
            }
        }
    }
}

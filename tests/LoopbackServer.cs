/*
 * Runs an HttpListener on a loopback port and answers each request with whatever the handler
 * returns. The constructor picks a port, starts the listener and launches the accept loop on the
 * thread pool. Each request is served on its own task: it is recorded under a lock, passed to the
 * handler, optionally held back, and then written out. Requests hands back a snapshot of what has
 * been recorded. Dispose stops the listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// A tiny HTTP server on 127.0.0.1 (a free port) for the tests: each request is answered by
    /// the handler, and its method, path, content type and body are kept in Requests.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        public sealed class Request
        {
            public string Method;
            public string Path;
            public string ContentType;
            public string Body;
        }

        /// <summary>
        /// Status defaults to 200 and the body to empty. A positive DelayMs holds the reply back
        /// before it is written, so a client's time-out can be exercised.
        /// </summary>
        public sealed class Reply
        {
            public int Status = 200;
            public string Body = string.Empty;
            public int DelayMs;
        }

        private readonly HttpListener _Listener = new HttpListener();
        /// <summary>
        /// Called from pool threads, and possibly for several requests at once.
        /// </summary>
        private readonly Func<Request, Reply> _Handler;
        /// <summary>
        /// Guarded by locking on the list itself, because Serve tasks add to it while tests read
        /// it.
        /// </summary>
        private readonly List<Request> _Requests = new List<Request>();

        public string Url { get; private set; }

        public LoopbackServer(Func<Request, Reply> handler)
        {
            _Handler = handler;
            // Url carries no trailing slash; the listener prefix below needs one.
            Url = "http://127.0.0.1:" + FreePort();
            _Listener.Prefixes.Add(Url + "/");
            _Listener.Start();
            Task.Run(Loop);
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free port. The probe is stopped before
            // returning so that the HttpListener can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public List<Request> Requests
        {
            get
            {
                lock (_Requests)
                {
                    // Returns a copy, so callers can enumerate it while requests are still being
                    // added.
                    return new List<Request>(_Requests);
                }
            }
        }

        private async Task Loop()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Once the listener is stopped or closed this await throws, and the catch ends
                    // the loop.
                    context = await _Listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Not awaited, so a slow or delayed reply never holds up the next accept.
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                Request request = new Request();
                request.Method = context.Request.HttpMethod;
                request.Path = context.Request.Url.AbsolutePath;
                request.ContentType = context.Request.ContentType;
                // The body is always decoded as UTF-8, whatever charset the request declares.
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request.Body = reader.ReadToEnd();
                }
                // The request is recorded before the handler runs, so it is visible even if its
                // reply is delayed or never sent.
                lock (_Requests)
                {
                    _Requests.Add(request);
                }
                Reply reply = _Handler(request);
                if (reply.DelayMs > 0)
                {
                    Thread.Sleep(reply.DelayMs);
                }
                // A null body is sent as zero bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body ?? string.Empty);
                context.Response.StatusCode = reply.Status;
                // The length is set before writing, so the response is sent with a fixed
                // Content-Length.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away (a time-out) or the server was stopped
            }
        }

        public void Dispose()
        {
            try
            {
                // Exceptions from Stop or Close are swallowed, so Dispose can run after the
                // listener has already failed.
                _Listener.Stop();
                _Listener.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}

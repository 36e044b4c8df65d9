/*
 * Loopback helpers for tests that need local endpoints: FreePort asks the OS for an unused port,
 * and LoopbackFileServer answers HTTP requests on a background thread from a table of path to
 * bytes, counting the hits for each path.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DranoTia.Tests
{
    internal static class Loopback
    {
        /// <summary>
        /// A port on 127.0.0.1 that was free a moment ago.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the OS pick a port. The port is released on Stop, so another process can
            // take it before the caller binds to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Serves on an HTTP prefix the bytes set for a path (404 for any other path) and counts the
    /// requests for each path.
    /// </summary>
    internal sealed class LoopbackFileServer : IDisposable
    {
        /// <summary>
        /// Keyed by the absolute URL path, such as /testca.crl; tests add or clear entries while
        /// the server runs.
        /// </summary>
        public readonly ConcurrentDictionary<string, byte[]> Served = new ConcurrentDictionary<string, byte[]>();
        public readonly ConcurrentDictionary<string, int> Hits = new ConcurrentDictionary<string, int>();
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackFileServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            // The background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request comes; the Close in Dispose makes it
                    // throw, which ends the loop.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var path = context.Request.Url.AbsolutePath;
                Hits.AddOrUpdate(path, 1, (k, n) => n + 1);
                byte[] body;
                // A missing path leaves body null, so a 404 goes out with an empty body.
                context.Response.StatusCode = Served.TryGetValue(path, out body) ? 200 : 404;
                if (body != null)
                    context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}

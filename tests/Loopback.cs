/*
 * Starts an HttpListener on a free loopback port and serves requests one at a time on a background
 * task. Each request body is read as UTF-8 and passed with the request and response to the
 * handler, and the handler's string is written back as UTF-8. Dispose closes the listener, which
 * makes the waiting GetContext throw and ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UtilityLibrary.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers each request with what the test's handler returns.
    /// </summary>
    sealed class Loopback : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string Url { get; }

        public Loopback(Func<HttpListenerRequest, string, HttpListenerResponse, string> handle)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    // The handler runs before anything is written, so it can still set the status
                    // code and headers.
                    byte[] reply = Encoding.UTF8.GetBytes(handle(context.Request, body, context.Response));
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; stopping the listener releases it for the
            // caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

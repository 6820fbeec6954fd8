/*
 * Runs a small HTTP listener on a free loopback port that returns the same HTML page for every
 * request, so client code can be pointed at an address that answers, but not with the JSON it
 * expects. The constructor starts a background serving loop, and Dispose closes the listener,
 * which ends that loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace EasyVideoWin.Tests
{
    /// <summary>
    /// A web server that is no conference server, on 127.0.0.1: it answers every request with a
    /// web page.
    /// </summary>
    public sealed class PageServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public int Port { get; }

        public PageServer()
        {
            // Port 0 makes the system choose a free port. The probe is stopped at once so that
            // HttpListener can take the port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            byte[] page = Encoding.UTF8.GetBytes("<html><body>Welcome</body></html>");
            while (_listener.IsListening)
            {
                try
                {
                    // Close makes a pending GetContextAsync throw. The catch swallows that, and
                    // IsListening, now false, ends the loop.
                    HttpListenerContext context = await _listener.GetContextAsync();
                    context.Response.ContentType = "text/html";
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // Closed.
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

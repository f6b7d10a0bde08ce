// Stand-in for the vendor's update server, which these machines cannot reach. It listens on
// 127.0.0.1 on a free port and serves the newest version number it was given as /current.txt;
// point UpdateService at it with the environment variable SPTT_UPDATE_URL set to CurrentUrl.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SimplePunchTimeTracker.Stubs
{
    public sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _latestVersion;

        public UpdateServer(string latestVersion)
        {
            _latestVersion = latestVersion;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var prefix = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            CurrentUrl = prefix + "current.txt";
            _ = Task.Run(ServeAsync);
        }

        public string CurrentUrl { get; }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                if (context.Request.Url?.AbsolutePath == "/current.txt")
                {
                    var body = Encoding.UTF8.GetBytes(_latestVersion);
                    context.Response.ContentType = "text/plain";
                    await context.Response.OutputStream.WriteAsync(body);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}

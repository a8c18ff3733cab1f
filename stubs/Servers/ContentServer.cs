// Stand-in for the content server that the module's settings name as its content root: serves the
// files under a folder over HTTP on 127.0.0.1 only, in the background, until disposed.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace StandInServers
{
    public class ContentServer : IDisposable
    {
        private readonly string _rootFolder;
        private HttpListener _listener;
        private Thread _acceptThread;

        // "http://127.0.0.1:<port>", no trailing slash; null until Start.
        public string url { get; private set; }

        public ContentServer(string rootFolder)
        {
            _rootFolder = Path.GetFullPath(rootFolder) + Path.DirectorySeparatorChar;
        }

        public ContentServer Start()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            url = "http://127.0.0.1:" + port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(url + "/");
            _listener.Start();
            _acceptThread = new Thread(AcceptLoop);
            _acceptThread.IsBackground = true;
            _acceptThread.Start();
            return this;
        }

        public void Dispose()
        {
            _listener.Close();
            _acceptThread.Join();
        }

        // Called before anything is served; false answers 403.
        protected virtual bool Authorize(HttpListenerRequest request)
        {
            return true;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string path = MapToFile(context.Request.RawUrl);
            if (!Authorize(context.Request))
            {
                response.StatusCode = 403;
            }
            else if (path == null || !File.Exists(path))
            {
                response.StatusCode = 404;
            }
            else
            {
                byte[] data = File.ReadAllBytes(path);
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }
            response.Close();
        }

        // The file that a request's path names under the root folder, or null for a path that leaves it.
        private string MapToFile(string rawUrl)
        {
            int end = rawUrl.IndexOf('?');
            string relative = Uri.UnescapeDataString(end < 0 ? rawUrl : rawUrl.Substring(0, end)).TrimStart('/');
            string full = Path.GetFullPath(Path.Combine(_rootFolder, relative));
            return full.StartsWith(_rootFolder, StringComparison.Ordinal) ? full : null;
        }
    }
}

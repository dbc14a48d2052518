// Stand-in for the HTTP server of a media server: serves the files of the stand-in server's shared folder
// with System.Net.HttpListener on http://localhost:<a free port>/ (a "localhost" prefix above port 1024
// needs no administrator rights on Windows). The URL path is the file's path relative to the shared folder,
// escaped; a request for anything that is not a file under the shared folder gets 404.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UPNPAVTOOLKITlib
{
    internal sealed class FileServer
    {
        private readonly string _folder;
        private readonly string _baseUri;
        private readonly HttpListener _listener = new HttpListener();

        public FileServer(string folder)
        {
            _folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _baseUri = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(_baseUri);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        // The URI of a file given by its object id: its path relative to the shared folder, with '/' separators.
        public string UriOf(string objectId)
        {
            return _baseUri + string.Join("/", objectId.Split('/').Select(Uri.EscapeDataString));
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context = _listener.GetContext();
                Task.Run(() => Respond(context));
            }
        }

        private void Respond(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                string relative = Uri.UnescapeDataString(context.Request.RawUrl.Split('?')[0]).TrimStart('/');
                string path = Path.GetFullPath(Path.Combine(_folder, relative.Replace('/', Path.DirectorySeparatorChar)));
                if (!path.StartsWith(_folder, StringComparison.Ordinal) || !File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }
                response.ContentType = ContentDirectoryClass.MimeType(path) ?? "application/octet-stream";
                using (FileStream file = File.OpenRead(path))
                {
                    response.ContentLength64 = file.Length;
                    file.CopyTo(response.OutputStream);
                }
            }
        }
    }
}

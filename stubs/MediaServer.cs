// Stand-in for the media server, which is outside this library: it authorizes uploads with new
// FileIDs, keeps the uploaded bytes in memory and serves them back over HTTP as GET /{FileID}
// on the loopback prefix its caller gives (404 for anything else).
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using WebServiceProxies;
using WebServiceProxies.TransferService;

namespace Stubs
{
    public sealed class MediaServer : ITransferService, IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<Guid, byte[]> _files = new ConcurrentDictionary<Guid, byte[]>();

        /// <summary>
        /// Starts serving on a prefix such as http://127.0.0.1:8765/.
        /// </summary>
        public MediaServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// When set, every authorization is refused.
        /// </summary>
        public bool RefuseAuthorizations { get; set; }

        public AuthorizationInfo AuthorizeUpload(Destination destination, string mimeType)
        {
            if (RefuseAuthorizations)
            {
                return null;
            }
            var fileID = Guid.NewGuid();
            _files[fileID] = null;
            return new AuthorizationInfo { FileID = fileID };
        }

        public bool UploadFile(Guid fileID, byte[] data)
        {
            return _files.TryUpdate(fileID, data, null);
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
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Guid fileID;
                byte[] data = null;
                if (context.Request.HttpMethod == "GET" && Guid.TryParse(context.Request.Url.AbsolutePath.Trim('/'), out fileID))
                {
                    _files.TryGetValue(fileID, out data);
                }
                if (data == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                context.Response.Close();
            }
        }
    }
}

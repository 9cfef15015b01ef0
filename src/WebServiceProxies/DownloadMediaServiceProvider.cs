using System;
using System.IO;
using System.Net;

namespace WebServiceProxies
{
    /// <summary>
    /// Fetches media from a URL for a download helper.
    /// </summary>
    public interface DownloadMediaServiceProvider
    {
        void FetchMediaAtURL(string url, Action<HttpWebResponse, Stream> action);
    }
}

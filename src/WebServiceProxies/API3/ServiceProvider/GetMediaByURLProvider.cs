using System;
using System.IO;
using System.Net;

namespace WebServiceProxies.API3.ServiceProvider
{
    /// <summary>
    /// Fetches media by URL over HTTP.
    /// </summary>
    public class GetMediaByURLProvider
    {
        private readonly string url;

        public GetMediaByURLProvider(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Sends a GET and hands the response and its stream to the action; an HTTP error status
        /// throws a WebException.
        /// </summary>
        public void FetchMediaWithAction(Action<HttpWebResponse, Stream> action)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                action(response, stream);
            }
        }
    }
}

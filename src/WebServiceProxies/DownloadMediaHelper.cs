using System.IO;
using System.Threading;

namespace WebServiceProxies
{
    /// <summary>
    /// Downloads media into local files through a service provider.
    /// </summary>
    public class DownloadMediaHelper
    {
        public DownloadMediaServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Writes the body fetched from the URL to localFilename and returns that name. The token is
        /// checked between reads; cancelling throws OperationCanceledException.
        /// </summary>
        public string DownloadImage(string url, string localFilename, CancellationToken cancellationToken)
        {
            ServiceProvider.FetchMediaAtURL(url, (response, stream) =>
            {
                using (var file = File.Create(localFilename))
                {
                    var buffer = new byte[81920];
                    int read;
                    cancellationToken.ThrowIfCancellationRequested();
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, read);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            });
            return localFilename;
        }
    }
}

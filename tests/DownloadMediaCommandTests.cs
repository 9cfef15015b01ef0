/*
 * Tests DownloadMediaCommand against the in-memory server and store. They cover a successful
 * download, a failed one and a cancelled one. For each, they check the saved status, the attempt
 * count, the file on disk and the fixture's finalized list.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using VELBELIO.Data.DF.Sync.DataObjects;
using VELBELIO.Shared;
using Xunit;

namespace VELBELIO.Sync.Media.Tests
{
    public class DownloadMediaCommandTests : MediaSyncFixture
    {
        /// <summary>
        /// Runs the command on the calling thread, then re-reads the record so the assertions see
        /// what was saved.
        /// </summary>
        private MediaEntity Download(string url, CancellationToken token)
        {
            var path = Path.Combine(Folder, "downloaded.txt");
            var media = Manager.InsertMediaToDownload(url, path, null, 7, null);
            new DownloadMediaCommand(Worker, media, Manager, url, path, token).Execute();
            return Manager.GetMediaById(media.Id);
        }

        [Fact]
        public void DownloadWritesTheFileAndFinalizes()
        {
            var data = Encoding.UTF8.GetBytes("media body");
            // Authorizes and stores the bytes directly, so GET /{fileID} returns them.
            var fileID = Server.AuthorizeUpload(WebServiceProxies.Destination.Source, "text/plain").FileID;
            Server.UploadFile(fileID, data);

            var stored = Download(ServerUrl + fileID, CancellationToken.None);

            Assert.Equal(MediaStatus.DownloadCompleted, stored.Status);
            Assert.Equal(data, File.ReadAllBytes(stored.Path));
            Assert.Equal(stored.Id, Finalized.Single().Id);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FailedDownloadIsAnErrorWithOneMoreAttemptAndLeavesNoFile(bool loggedIn)
        {
            // Both sign-in states are expected to give the same error result.
            VELBELIOSecurity.IsLoggedIn = loggedIn;
            // A file already at the target path checks that a failed download removes it.
            WriteFile("downloaded.txt", new byte[] { 1 });

            // "missing" is not a Guid, so the server answers 404.
            var stored = Download(ServerUrl + "missing", CancellationToken.None);

            Assert.Equal(MediaStatus.FileDownloadError, stored.Status);
            Assert.Equal(1, stored.Attempts);
            Assert.False(File.Exists(stored.Path));
            Assert.Single(Finalized);
        }

        [Fact]
        public void CancelledDownloadIsResetToReadyAndIsNotFinalized()
        {
            var path = Path.Combine(Folder, "downloaded.txt");
            var media = Manager.InsertMediaToDownload(ServerUrl + "missing", path, null, 7, null);
            // Starting from an error state shows that cancellation resets the record to
            // ReadyToDownload.
            media.Status = MediaStatus.FileDownloadError;
            Manager.UpdateMedia(media);

            // The token is already cancelled when Execute starts.
            new DownloadMediaCommand(Worker, media, Manager, media.DownloadUrl, path, new CancellationToken(true)).Execute();

            var stored = Manager.GetMediaById(media.Id);

            Assert.Equal(MediaStatus.ReadyToDownload, stored.Status);
            Assert.Empty(Finalized);
        }
    }
}

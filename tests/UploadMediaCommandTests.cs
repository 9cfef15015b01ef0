using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using VELBELIO.Data.DF.Sync.DataObjects;
using VELBELIO.Shared;
using VELBELIO.Sync.Shared;
using Xunit;

namespace VELBELIO.Sync.Media.Tests
{
    public class UploadMediaCommandTests : MediaSyncFixture
    {
        private MediaEntity Upload(string path)
        {
            var media = Manager.InsertMediaToUpload(path, null, 7);
            new UploadMediaCommand(Worker, media, Manager, null).Execute();
            // Single fails if finalize was not called or was called more than once. Finalized is
            // never emptied here, which is why the file-error test dequeues between its uploads.
            Assert.Equal(media.Id, Finalized.Single().Id);
            return Manager.GetMediaById(media.Id);
        }

        private byte[] Fetch(Guid? fileID)
        {
            using (var client = new WebClient())
            {
                return client.DownloadData(ServerUrl + fileID);
            }
        }

        [Fact]
        public void UploadSendsAFileAsIsAndRecordsTheServersFileID()
        {
            var data = Encoding.UTF8.GetBytes("notes");
            // A download record with the same VelbelioMediaId 7 is expected to receive the AMTId
            // of the upload.
            var sameArtifact = Manager.InsertMediaToDownload("", "other.txt", null, 7, null);

            var stored = Upload(WriteFile("notes.txt", data));

            Assert.Equal(MediaStatus.Completed, stored.Status);
            Assert.Equal(data, Fetch(stored.AMTId));
            Assert.Equal(stored.AMTId, Manager.GetMediaById(sameArtifact.Id).AMTId);
        }

        [Fact]
        public void UploadSendsALargeImageScaledDown()
        {
            var path = Path.Combine(Folder, "large.jpg");
            // A 3000×1500 image is expected back as 2000×1000: the longer side drops to 2000 and
            // the 2:1 ratio is kept. The local file must survive the upload.
            using (var bitmap = new Bitmap(3000, 1500))
            {
                bitmap.Save(path, ImageFormat.Jpeg);
            }

            var stored = Upload(path);

            Assert.Equal(MediaStatus.Completed, stored.Status);
            using (var image = Image.FromStream(new MemoryStream(Fetch(stored.AMTId))))
            {
                Assert.Equal(new Size(2000, 1000), image.Size);
            }
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void UploadRecordsFileErrors()
        {
            Assert.Equal(MediaStatus.FileNotFoundError, Upload(Path.Combine(Folder, "missing.txt")).Status);
            Finalized.TryDequeue(out _);
            Assert.Equal(MediaStatus.FileSizeError, Upload(WriteFile("empty.txt", new byte[0])).Status);
            Finalized.TryDequeue(out _);
            // 15728640 bytes is 15 × 1024 × 1024. A file that large is rejected as a size error
            // after a single attempt.
            var tooBig = Upload(WriteFile("big.bin", new byte[15728640]));
            Assert.Equal(MediaStatus.FileSizeError, tooBig.Status);
            Assert.Equal(1, tooBig.Attempts);
        }

        [Fact]
        public void EmptyImageIsRemoved()
        {
            // An empty .png is removed from the store, whereas the empty .txt above is kept with
            // FileSizeError.
            Assert.Null(Upload(WriteFile("empty.png", new byte[0])));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RefusedOrSignedOutUploadIsAnError(bool loggedIn)
        {
            // With true the user is signed in but the server refuses; with false the user is
            // signed out. Both cases must end in one failed attempt and no AMTId.
            VELBELIOSecurity.IsLoggedIn = loggedIn;
            Server.RefuseAuthorizations = loggedIn;

            var stored = Upload(WriteFile("notes.txt", new byte[] { 1 }));

            Assert.Equal(MediaStatus.FileUploadError, stored.Status);
            Assert.Equal(1, stored.Attempts);
            Assert.Null(stored.AMTId);
        }

        [Fact]
        public void InvalidSyncLeavesTheItemUntouched()
        {
            // With the sync marked invalid, the item keeps ReadyToUpload and zero attempts, though
            // Upload still expects one finalize callback.
            Settings.Default.SyncIsValid = false;

            var stored = Upload(WriteFile("notes.txt", new byte[] { 1 }));

            Assert.Equal(MediaStatus.ReadyToUpload, stored.Status);
            Assert.Equal(0, stored.Attempts);
        }
    }
}

/*
 * Tests MediaManager against a store supplied as DataProvider.SyncMediaProvider, and against a
 * DataProvider that has no store. The first test follows three records through status changes and
 * checks each count and query the manager offers. The second covers bulk inserts, the different
 * ways of removing records, and clearing the store. The third expects every call on a manager
 * without a store to do nothing or to return null, empty or zero rather than throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DF.Sync.DataObjects;
using VELBELIO.Services;
using VELBELIO.Sync.Mapping;
using Xunit;

namespace VELBELIO.Sync.Media.Tests
{
    public class MediaManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each fact, so every test gets its own
        /// manager and provider; that is why the first test can expect ids 1, 2 and 3.
        /// </summary>
        private readonly MediaManager manager = new MediaManager(new DataProvider { SyncMediaProvider = new SyncMediaProvider() });

        /// <summary>
        /// Sets the status on the same object and returns it, so the call can be passed straight to
        /// UpdateMedia.
        /// </summary>
        private static MediaEntity WithStatus(MediaEntity media, MediaStatus status)
        {
            media.Status = status;
            return media;
        }

        [Fact]
        public void StoreKeepsRecordsByTheirState()
        {
            var upload = manager.InsertMediaToUpload("a.jpg", null, 1);
            var download = manager.InsertMediaToDownload("http://localhost/x", "b.jpg", Guid.NewGuid(), 2, null);
            var failed = manager.InsertMediaToUpload("c.jpg", null, 3);
            // This changes only the returned object: the store keeps ReadyToUpload until
            // UpdateMedia(upload) pushes the change further down.
            upload.Status = MediaStatus.Completed;
            Assert.Equal(MediaStatus.ReadyToUpload, manager.GetMediaById(upload.Id).Status);

            manager.UpdateMedia(WithStatus(failed, MediaStatus.FileUploadError));

            // Ids follow insertion order across upload and download inserts.
            Assert.Equal(new long[] { 1, 2, 3 }, new[] { upload.Id, download.Id, failed.Id });
            // Stored states are now ReadyToUpload, ReadyToDownload and FileUploadError, all in
            // process; the two upload records count as uploading and neither has an AMTId yet.
            Assert.Equal(3, manager.CountMediaItemsInProcess());
            Assert.Equal(1, manager.CountDownloadingMedia());
            Assert.Equal(2, manager.CountUploadingMedia());
            Assert.Equal(2, manager.CountUploadingMediaWithoutAMTId());
            Assert.Equal(3, manager.GetMediaItemsToRetry().Count);
            // Passing true narrows the three retryable records to two.
            Assert.Equal(2, manager.GetMediaItemsToRetry(true).Count);
            Assert.Equal(failed.Id, manager.GetMediaItemsToRetry(failed.Id).Id);
            Assert.Equal(MediaStatus.FileUploadError, manager.GetMediaItemsWithErrors().Single().Status);

            // This stores the Completed status set earlier, so the upload record leaves the retry
            // set and becomes the single uploaded item.
            manager.UpdateMedia(upload);
            manager.UpdateMedia(WithStatus(download, MediaStatus.DownloadCompleted));

            Assert.Null(manager.GetMediaItemsToRetry(upload.Id));
            Assert.Equal(upload.Id, manager.GetMediaItemsThatAreUploaded().Single().Id);
            Assert.Equal(download.Id, manager.GetMediaItemsToFinalize().Single().Id);
        }

        [Fact]
        public void BulkInsertsAndRemovals()
        {
            var uploads = manager.BulkInsertMediaToUpload(new[] { new LiteUploadEntity { Path = "a", VelbelioMediaId = 1 }, new LiteUploadEntity { Path = "b", VelbelioMediaId = 2 } }, false);
            // With true, the entry matching the existing a/1 record is skipped and only c is
            // returned; with false the first call returned both.
            var again = manager.BulkInsertMediaToUpload(new[] { new LiteUploadEntity { Path = "a", VelbelioMediaId = 1 }, new LiteUploadEntity { Path = "c", VelbelioMediaId = 3 } }, true);
            var downloads = manager.BulkInsertMediaToDownload(new[] { new LiteDownloadEntity { DownloadUrl = "u", Path = "d", VelbelioMediaId = 3 } });

            Assert.Equal("c", again.Single().Path);
            Assert.Equal(MediaStatus.ReadyToDownload, downloads.Single().Status);
            // The four records in process are a, b, c and d.
            Assert.Equal(4, manager.CountMediaItemsInProcess());

            // One record is removed by entity and one by id, leaving b as the only retryable item.
            manager.RemoveMediaItem(uploads[0]);
            manager.RemoveMediaItem(3);
            Assert.Equal(uploads[1].Id, manager.GetMediaItemsToRetry().Single().Id);

            manager.InsertMediaToUpload("e", null, 4);
            manager.BulkRemoveMedia(new List<MediaEntity> { uploads[1] }, new VelbelioSyncProject());
            Assert.Equal(1, manager.CountMediaItemsInProcess());

            // Clearing empties the store, so the count drops from 1 to 0.
            manager.ClearMediaStates();
            Assert.Equal(0, manager.CountMediaItemsInProcess());
        }

        [Fact]
        public void AbsentStoreReturnsNothingAndDoesNothing()
        {
            // No SyncMediaProvider is set, so this manager has no store behind it.
            var absent = new MediaManager(new DataProvider());

            absent.UpdateMedia(new MediaEntity());
            absent.RemoveMediaItem(1);
            absent.ClearMediaStates();

            Assert.Null(absent.InsertMediaToUpload("a", null, 1));
            Assert.Null(absent.GetMediaById(1));
            Assert.Empty(absent.GetMediaItemsToRetry());
            Assert.Empty(absent.GetMediaItemsToFinalize());
            Assert.Empty(absent.BulkInsertMediaToUpload(new LiteUploadEntity[0], false));
            Assert.Equal(0, absent.CountMediaItemsInProcess());
        }
    }
}

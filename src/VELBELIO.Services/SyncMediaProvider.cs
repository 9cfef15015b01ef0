/*
 * Keeps media sync records in a list under one lock. Every public method takes that lock, and Find
 * is the shared read path. Callers only ever get copies: inserts and queries hand back new
 * entities. Changes reach the store through UpdateMedia, or through UpdateArtifact, which edits
 * stored records in place. The upload and download state sets each include their error status, so
 * failed items still count as in process and come back for retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DF.Sync.DataObjects;
using VELBELIO.Sync.Mapping;

namespace VELBELIO.Services
{
    /// <summary>
    /// In-memory sync media store, safe for concurrent callers. It keeps its own copies of the
    /// records, so a change to an entity reaches it only through UpdateMedia.
    /// </summary>
    public class SyncMediaProvider
    {
        /// <summary>
        /// Guards both _records and _lastId. Monitor locks are reentrant, so bulk inserts can call
        /// InsertMedia while holding it.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<MediaEntity> _records = new List<MediaEntity>();
        /// <summary>
        /// Ids start at 1 and are never reused, even after removes or ClearMediaStates.
        /// </summary>
        private long _lastId = 0;

        #region Public Methods

        /// <summary>
        /// Returns a copy, so editing the result changes nothing until UpdateMedia is called.
        /// </summary>
        public MediaEntity InsertMedia(string path, MediaStatus state, string downloadUrl, Guid? amtId, long? velbelioMediaId, Guid? userDocStoreFileId, Endpoint endpoint)
        {
            lock (_lock)
            {
                var record = new MediaEntity
                {
                    Id = ++_lastId,
                    Path = path,
                    Status = state,
                    DownloadUrl = downloadUrl,
                    AMTId = amtId,
                    VelbelioMediaId = velbelioMediaId,
                    UserDocStoreFileId = userDocStoreFileId,
                    Endpoint = endpoint
                };
                _records.Add(record);
                return Copy(record);
            }
        }

        /// <summary>
        /// With isIncrementalSync, an item whose VelbelioMediaId is already stored is skipped. This
        /// includes one inserted earlier in the same batch, so two items with id 5 give one record.
        /// Items without that id are always inserted.
        /// </summary>
        public List<MediaEntity> BulkInsertMediaToUpload(IList<LiteUploadEntity> liteUploadEntities, bool isIncrementalSync)
        {
            lock (_lock)
            {
                var inserted = new List<MediaEntity>();
                foreach (var item in liteUploadEntities)
                {
                    if (isIncrementalSync && item.VelbelioMediaId.HasValue && _records.Any(r => r.VelbelioMediaId == item.VelbelioMediaId))
                    {
                        continue;
                    }
                    inserted.Add(InsertMedia(item.Path, MediaStatus.ReadyToUpload, String.Empty, item.AMTId, item.VelbelioMediaId, null, null));
                }
                return inserted;
            }
        }

        /// <summary>
        /// ToList runs the lazy Select inside the lock, so all inserts finish before it is
        /// released.
        /// </summary>
        public List<MediaEntity> BulkInsertMediaToDownload(IList<LiteDownloadEntity> liteDownloadEntities)
        {
            lock (_lock)
            {
                return liteDownloadEntities.Select(item => InsertMedia(item.Path, MediaStatus.ReadyToDownload, item.DownloadUrl, item.AMTId, item.VelbelioMediaId, null, item.Endpoint)).ToList();
            }
        }

        public MediaEntity GetMediaById(long id)
        {
            return Find(r => r.Id == id).FirstOrDefault();
        }

        public IList<MediaEntity> GetMediaItemsToRetry(bool checkOnlyUpload)
        {
            return Find(r => IsUploading(r) || (!checkOnlyUpload && IsDownloading(r)));
        }

        /// <summary>
        /// Null both for an unknown id and for a record in a completed or size/not-found error
        /// state.
        /// </summary>
        public MediaEntity GetMediaItemsToRetry(long mediaID)
        {
            return Find(r => r.Id == mediaID && (IsUploading(r) || IsDownloading(r))).FirstOrDefault();
        }

        public IList<MediaEntity> GetMediaItemsToFinalize()
        {
            return Find(r => r.Status == MediaStatus.DownloadCompleted);
        }

        public List<MediaEntity> GetMediaItemsThatAreUploaded()
        {
            return Find(r => r.Status == MediaStatus.Completed);
        }

        public List<MediaEntity> GetMediaItemsWithErrors()
        {
            return Find(r => r.Status == MediaStatus.FileUploadError || r.Status == MediaStatus.FileDownloadError
                || r.Status == MediaStatus.FileSizeError || r.Status == MediaStatus.FileNotFoundError);
        }

        /// <summary>
        /// Records that are Completed or DownloadCompleted are not counted, and neither is
        /// FileSizeError or FileNotFoundError.
        /// </summary>
        public long CountMediaItemsInProcess()
        {
            return Find(r => IsUploading(r) || IsDownloading(r)).Count;
        }

        public long CountDownloadingMedia()
        {
            return Find(IsDownloading).Count;
        }

        public long CountUploadingMedia()
        {
            return Find(IsUploading).Count;
        }

        public long CountUploadingMediaWithoutAMTId()
        {
            return Find(r => IsUploading(r) && r.AMTId == null).Count;
        }

        /// <summary>
        /// Replaces the stored record that has the same Id.
        /// </summary>
        public void UpdateMedia(MediaEntity mediaEntity)
        {
            // An unknown Id is ignored. The stored copy is detached from the caller's entity.
            lock (_lock)
            {
                var index = _records.FindIndex(r => r.Id == mediaEntity.Id);
                if (index >= 0)
                {
                    _records[index] = Copy(mediaEntity);
                }
            }
        }

        /// <summary>
        /// Links the uploaded file to every record of the artifact.
        /// </summary>
        public void UpdateArtifact(long? velbelioID, Guid? amtID)
        {
            // Lifted nullable equality makes a null velbelioID match every record whose
            // VelbelioMediaId is null.
            lock (_lock)
            {
                foreach (var record in _records.Where(r => r.VelbelioMediaId == velbelioID))
                {
                    record.AMTId = amtID;
                }
            }
        }

        public void RemoveMediaItem(MediaEntity mediaItem)
        {
            lock (_lock)
            {
                _records.RemoveAll(r => r.Id == mediaItem.Id);
            }
        }

        public void RemoveMediaItem(int mediaItemVelbelioId)
        {
            lock (_lock)
            {
                _records.RemoveAll(r => r.VelbelioMediaId == mediaItemVelbelioId);
            }
        }

        public void BulkRemoveMedia(IList<MediaEntity> toRemove, VelbelioSyncProject velbelioProject)
        {
            lock (_lock)
            {
                // A HashSet makes duplicate entries in toRemove harmless.
                var ids = new HashSet<long>(toRemove.Select(r => r.Id));
                _records.RemoveAll(r => ids.Contains(r.Id));
            }
        }

        /// <summary>
        /// _lastId is kept, so later ids continue from before.
        /// </summary>
        public void ClearMediaStates()
        {
            lock (_lock)
            {
                _records.Clear();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// FileUploadError counts as uploading, so failed uploads stay due for retry.
        /// </summary>
        private static bool IsUploading(MediaEntity record)
        {
            return record.Status == MediaStatus.ReadyToUpload || record.Status == MediaStatus.FileUploadError;
        }

        private static bool IsDownloading(MediaEntity record)
        {
            return record.Status == MediaStatus.ReadyToDownload || record.Status == MediaStatus.FileDownloadError;
        }

        /// <summary>
        /// Copies are made inside the lock, so the list is a snapshot.
        /// </summary>
        private List<MediaEntity> Find(Func<MediaEntity, bool> predicate)
        {
            lock (_lock)
            {
                return _records.Where(predicate).Select(Copy).ToList();
            }
        }

        /// <summary>
        /// Shallow: the Endpoint object is shared, so changing its Location also changes the stored
        /// record.
        /// </summary>
        private static MediaEntity Copy(MediaEntity record)
        {
            return new MediaEntity
            {
                Id = record.Id,
                Path = record.Path,
                DownloadUrl = record.DownloadUrl,
                Status = record.Status,
                Attempts = record.Attempts,
                LastAttemptDate = record.LastAttemptDate,
                AMTId = record.AMTId,
                VelbelioMediaId = record.VelbelioMediaId,
                UserDocStoreFileId = record.UserDocStoreFileId,
                Endpoint = record.Endpoint
            };
        }

        #endregion
    }
}

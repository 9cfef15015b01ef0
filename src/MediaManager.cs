/*
 * Wraps the data provider's SyncMediaProvider so the sync code can query, insert, update and
 * remove media records without handling a missing store. When SyncMediaProvider is null, the
 * null-conditional calls do nothing: list queries return a new empty list, counts return 0, and
 * single-record lookups and inserts return null. FinalizeMedia is the one method that does not go
 * to the store. It runs the callback given to the two-argument constructor, and does nothing on
 * instances built with the one-argument constructor, such as those MediaWorker creates.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.Sync.DataObjects;
using VELBELIO.Sync.Mapping;
using VELBELIO.Shared;
using VELBELIO.Services;

namespace VELBELIO.Sync.Media
{
    public sealed class MediaManager
    {
        /// <summary>
        /// Left null by the one-argument constructor, which makes FinalizeMedia a no-op on that
        /// instance.
        /// </summary>
        private readonly Action<MediaEntity, string> finalizeAction;

        private readonly DataProvider _dataProvider;

        public MediaManager(DataProvider dataProvider)
        {
            // The constructor guarantees a non-null provider, so the other members only guard
            // SyncMediaProvider. The two-argument constructor chains here and gets the same check.
            if (dataProvider == null) { throw new ArgumentNullException("dataProvider"); }

            _dataProvider = dataProvider;
        }

        public MediaManager(DataProvider dataProvider, Action<MediaEntity, string> finalizeMediaItem)
            : this(dataProvider)
        {
            this.finalizeAction = finalizeMediaItem;
        }

        #region Public Methods
        public IList<MediaEntity> GetMediaItemsToRetry(bool checkOnlyUpload = false)
        {
            // checkOnlyUpload is passed straight to the store. The ?? means callers get an empty
            // list rather than null, both when the store is absent and when it returns null.
            return _dataProvider.SyncMediaProvider?.GetMediaItemsToRetry(checkOnlyUpload) ?? new List<MediaEntity>();
        }

        public IList<MediaEntity> GetMediaItemsToFinalize() 
        {
            return _dataProvider?.SyncMediaProvider?.GetMediaItemsToFinalize() ?? new List<MediaEntity>();
        }

   		/// <summary>
   		/// Returns null when the media store is absent.
   		/// </summary>
   		public MediaEntity GetMediaItemsToRetry(long mediaID)
        {
            return _dataProvider.SyncMediaProvider?.GetMediaItemsToRetry(mediaID);
        }

        public void UpdateMedia(MediaEntity mediaEntity)
        {
            // A null entity is ignored rather than passed on to the store.
            if (mediaEntity != null)
              _dataProvider.SyncMediaProvider?.UpdateMedia(mediaEntity);
        }

        internal void UpdateArtifact(long? velbelioID, Guid? amtID)
        {
            // Updates only when both IDs are present, velbelioID is positive and amtID is not
            // Guid.Empty. For example, a record with velbelioID 0, or with no amtID, is skipped
            // without any error.
            if (velbelioID.HasValue && velbelioID > 0 && amtID.HasValue)
            {
                if (amtID.Value != Guid.Empty)
                {
                    _dataProvider.SyncMediaProvider?.UpdateArtifact(velbelioID, amtID);
                }
            }
        }

        public MediaEntity GetMediaById(long Id)
        {
            return _dataProvider.SyncMediaProvider?.GetMediaById(Id);
        }

        /// <summary>
        /// Shared by the two single-record inserts, which differ only in status, download URL and
        /// endpoint. Both pass null for userDocStoreFileId.
        /// </summary>
        private MediaEntity InsertMedia(string path, MediaStatus state, string downloadUrl, Guid? amtId, long? velbelioMediaId, Guid? userDocStoreFileId, Endpoint endpoint)
        {
            return _dataProvider.SyncMediaProvider?.InsertMedia(path, state, downloadUrl, amtId, velbelioMediaId, userDocStoreFileId, endpoint);
        }

        public long CountMediaItemsInProcess()
        {
            return _dataProvider.SyncMediaProvider?.CountMediaItemsInProcess() ?? 0;
        }

        public MediaEntity InsertMediaToUpload(string path, Guid? amtId, long? velbelioMediaId)
        {
               // Uploads start as ReadyToUpload, with an empty download URL and no endpoint.
               return InsertMedia(path, MediaStatus.ReadyToUpload, String.Empty, amtId, velbelioMediaId, null, null);
        }

        public List<MediaEntity> BulkInsertMediaToUpload(IList<LiteUploadEntity> liteUploadEntities, bool isIncrementalSync)
        {
               return _dataProvider.SyncMediaProvider?.BulkInsertMediaToUpload(liteUploadEntities, isIncrementalSync) ?? new List<MediaEntity>();
        }

        public List<MediaEntity> BulkInsertMediaToDownload(IList<LiteDownloadEntity> liteDownloadEntities)
        {
                return _dataProvider.SyncMediaProvider?.BulkInsertMediaToDownload(liteDownloadEntities) ?? new List<MediaEntity>();
        }
        public MediaEntity InsertMediaToDownload(string downloadUrl, string path, Guid? amtId, long? velbelioMediaId, Endpoint endpoint)
        {
                // Downloads start as ReadyToDownload and keep the URL and endpoint they will later
                // be fetched from.
                return InsertMedia(path, MediaStatus.ReadyToDownload, downloadUrl, amtId, velbelioMediaId, null, endpoint);
        }

        public void FinalizeMedia(MediaEntity mediaEntity)
        {
            if (finalizeAction != null)
            {
                // The callback's second argument is an empty string on every call made from here.
                finalizeAction(mediaEntity, String.Empty);
            }
        }

        public List<MediaEntity> GetMediaItemsThatAreUploaded()
        {
            return _dataProvider.SyncMediaProvider?.GetMediaItemsThatAreUploaded() ?? new List<MediaEntity>();
        }

        public void RemoveMediaItem(MediaEntity mediaItem)
        {
            // A null item is ignored. The integer-ID overload below passes its ID through without
            // any check.
            if (mediaItem != null)
            {
                _dataProvider.SyncMediaProvider?.RemoveMediaItem(mediaItem);
            }
        }

        public void RemoveMediaItem(int mediaItemVelbelioId)
        {
            _dataProvider.SyncMediaProvider?.RemoveMediaItem(mediaItemVelbelioId);
        }

		public void BulkRemoveMedia(IList<MediaEntity> toRemove, VelbelioSyncProject velbelioProject)
		{
			_dataProvider.SyncMediaProvider?.BulkRemoveMedia(toRemove, velbelioProject);
		}

		public void ClearMediaStates()
        {
            _dataProvider.SyncMediaProvider?.ClearMediaStates();
        }

        public List<MediaEntity> GetMediaItemsWithErrors()
        {
            return _dataProvider.SyncMediaProvider?.GetMediaItemsWithErrors() ?? new List<MediaEntity>();
        }

        public long CountDownloadingMedia()
        {
            return _dataProvider.SyncMediaProvider?.CountDownloadingMedia() ?? 0;
        }
        public long CountUploadingMedia()
        {
            return _dataProvider.SyncMediaProvider?.CountUploadingMedia() ?? 0;
        }

        public long CountUploadingMediaWithoutAMTId()
        {
            return _dataProvider.SyncMediaProvider?.CountUploadingMediaWithoutAMTId() ?? 0;
        }

        #endregion
    }
}

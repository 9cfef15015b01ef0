/*
 * Carries out the transfer of a single media record and writes the outcome back to the store.
 * Downloads go through DownloadMediaHelper with this worker as its service provider; whether a
 * file exists at the returned path decides between DownloadCompleted and FileDownloadError.
 * Uploads split into two kinds. Images are first optimized to the configured size, dimensions and
 * quality; other files must be non-empty and under a size limit. Both kinds need upload
 * authorization and end as Completed with an AMT GUID, or as FileUploadError. Missing, empty or
 * oversized files get their own statuses. Authorization failures are thrown so the calling command
 * records them.
 */
using System;
using VELBELIO.Data.DF.Sync.DataObjects;
using WebServiceProxies;
using WebServiceProxies.TransferService;
using VELBELIO.Sync.Shared;
using VELBELIO.Shared;
using System.IO;
using System.Threading;
using VELBELIO.Services;
using System.Net;
using VELBELIO.Sync.Mapping;
using System.Configuration;

namespace VELBELIO.Sync.Media
{
    /// <summary>
    /// Download and Upload media
    /// </summary>
    public sealed class MediaWorker : DownloadMediaServiceProvider 
    {
        private readonly DataProvider _dataProvider;
        private readonly ITransferService transferService;
        private readonly ILocatorService locatorService;
        /// <summary>
        /// Checked at the start of each transfer. When it returns false, the method returns without
        /// changing or saving the record.
        /// </summary>
        private readonly Func<bool> IsSyncAvailable;

        /// <summary>
        /// Defaults used when the matching app setting is empty or absent. 15728640 bytes is 15 ×
        /// 1024 × 1024.
        /// </summary>
        private long maxMediaFilesize = 15728640;
        private long maxNonimageFilesize = 15728640;
        private int maxWidth = 2000;
        private int maxHeight = 2000;
        private int imageQuality = 90;

        public MediaWorker(ITransferService transferService,ILocatorService locatorService, Func<bool> isSyncAvailable, DataProvider dataProvider)
        {
            // Each setting overrides its default only when it is present and non-empty. A
            // non-numeric value makes Convert throw, and the constructor then fails.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MaxMediaFilesize"]))
            {
                this.maxMediaFilesize = Convert.ToInt64(ConfigurationManager.AppSettings["MaxMediaFilesize"]);
            }
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MaxNonimageFilesize"]))
            {
                this.maxNonimageFilesize = Convert.ToInt64(ConfigurationManager.AppSettings["MaxNonimageFilesize"]);
            }
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ResizedImageUploadHeight"]))
            {
                this.maxHeight = Convert.ToInt32(ConfigurationManager.AppSettings["ResizedImageUploadHeight"]);
            }
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ResizedImageUploadWidth"]))
            {
                this.maxWidth = Convert.ToInt32(ConfigurationManager.AppSettings["ResizedImageUploadWidth"]);
            }
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UploadImageQuality"]))
            {
                this.imageQuality = Convert.ToInt32(ConfigurationManager.AppSettings["UploadImageQuality"]);
            }
            this.transferService = transferService;
            this.locatorService = locatorService;
            this.IsSyncAvailable = isSyncAvailable;
            _dataProvider = dataProvider;
        }

        #region DownloadMediaServiceProvider Members

        /// <summary>
        /// An explicit interface member, so it is reachable only through a
        /// DownloadMediaServiceProvider reference, such as the one handed to DownloadMediaHelper.
        /// It passes the URL and the response callback to a GetMediaByURLProvider.
        /// </summary>
        void DownloadMediaServiceProvider.FetchMediaAtURL(string url, Action<HttpWebResponse, Stream> action)
        {
            WebServiceProxies.API3.ServiceProvider.GetMediaByURLProvider provider = new WebServiceProxies.API3.ServiceProvider.GetMediaByURLProvider(url);
            provider.FetchMediaWithAction(action);
        }

        #endregion

        #region Public Methods
         public void DownloadMedia(MediaEntity mediaEntity, String downloadUrl, string localFilename, CancellationToken cancellationToken)
        {
            if (!IsSyncAvailable()) return;
            // The log shows the endpoint location when downloadUrl is blank, and an empty string
            // when there is no endpoint either.
            MediaSyncLog.AddLogEntry(string.Format("Downloading Media ID: {0} from URL: {1} to Local: {2}....", mediaEntity.VelbelioMediaId, (!string.IsNullOrWhiteSpace(downloadUrl)) ? downloadUrl : mediaEntity.Endpoint?.Location ?? string.Empty, localFilename));
            DownloadMediaHelper helper = new DownloadMediaHelper();
			helper.ServiceProvider = this;
			// Path is overwritten with whatever the helper returns, so a failed download can leave
			// it null or empty.
			mediaEntity.Path = helper.DownloadImage(downloadUrl, localFilename, cancellationToken);

            // Success is judged only by a file existing at the returned path.
            if (!String.IsNullOrEmpty(mediaEntity.Path) && (File.Exists(mediaEntity.Path)))
            {
              mediaEntity.Status = MediaStatus.DownloadCompleted;
            }
            else
            {
              mediaEntity.Status = MediaStatus.FileDownloadError;
            }
            // Attempts is incremented on success too. Uploads differ: they reset it to 0 when they
            // complete.
            mediaEntity.Attempts++;
            mediaEntity.LastAttemptDate = DateTime.UtcNow;

            // The record is not saved when the token is cancelled. DownloadMediaCommand.Cancel
            // then stores the ReadyToDownload status instead.
            if (!cancellationToken.IsCancellationRequested)
            {
                MediaManager mediaManager = new MediaManager(_dataProvider);
                mediaManager.UpdateMedia(mediaEntity);
            }
		}

        public void UploadMedia(MediaEntity mediaEntity, IWatermarkOptions watermarkOptions)
        {
            // Returns without touching the record when the sync settings are invalid or sync is
            // unavailable.
            if (!Settings.Default.SyncIsValid || !IsSyncAvailable()) return;
            MediaSyncLog.AddLogEntry(string.Format("Uploading Media ID: {0}, FilePath: {1}....", mediaEntity.VelbelioMediaId, mediaEntity.Path));
            if (File.Exists(mediaEntity.Path))
            {
                FileInfo imageFile = new FileInfo(mediaEntity.Path);
                if (ImageUtils.IsImage(imageFile))
                {
                    // We have an image here, possibly we need to auto-resize it
                    if (imageFile.Length > 0)
                    {
                        // Declared outside the try so the finally block can delete the optimized
                        // copy.
                        FileInfo optimizedFileToUpload = null;
                        try
                        {
                            // Fits the image within maxMediaFilesize and a maxWidth by maxHeight
                            // box at imageQuality; with the defaults that is 15728640 bytes and
                            // 2000 by 2000 at 90. A null result is treated as a corrupt file and
                            // thrown.
                            optimizedFileToUpload = VELBELIO.Shared.Controls.ImageProcessing.ImageUtils.GetOptimizedImageFile(imageFile, maxMediaFilesize, new System.Drawing.Size(maxWidth, maxHeight), imageQuality, false);
                            if (optimizedFileToUpload == null)
                            {
                                throw new InvalidDataException("Media file \"" + mediaEntity.Path + "\" is invalid or corrupted");
                            }
                            FileTransferUploadAPI3 uploader = new FileTransferUploadAPI3();
                            uploader.MimeType = MimeUtil.Instance.LookupMimeType(optimizedFileToUpload.Extension);
                            uploader.LocalFilePath = optimizedFileToUpload.FullName;
                            MediaSyncLog.AddLogEntry("Get upload authorization");
                            // The result is checked only after authorization succeeds. A refusal
                            // throws, and UploadMediaCommand then records it as a FileUploadError
                            // attempt.
                            if (uploader.GetAuthorization(Destination.Source, transferService))
                            {
                                MediaSyncLog.AddLogEntry(string.Format("Uploading to DocFileID: {0}", uploader.ImageAMTGuid));
								MediaManager mediaManager = new MediaManager(_dataProvider);

                                // A non-empty ImageAMTGuid means success. The GUID string is
                                // parsed into AMTId, the artifact is linked before the record is
                                // saved, and Attempts restarts at 0.
                                if (!string.IsNullOrEmpty(uploader.ImageAMTGuid))
                                {
                                    mediaEntity.Status = MediaStatus.Completed;
                                    mediaEntity.Attempts = 0;
                                    mediaEntity.LastAttemptDate = DateTime.UtcNow;
                                    mediaEntity.AMTId = new Guid(uploader.ImageAMTGuid);
                                    mediaManager.UpdateArtifact(mediaEntity.VelbelioMediaId, mediaEntity.AMTId);
                                    mediaManager.UpdateMedia(mediaEntity);
                                }
                                else
                                {
                                    mediaEntity.Status = MediaStatus.FileUploadError;
                                    mediaEntity.Attempts++;
                                    mediaEntity.LastAttemptDate = DateTime.UtcNow;
                                    mediaManager.UpdateMedia(mediaEntity);
                                }
                            }
                            else
                            {
                                throw new Exception("Unable to authorize upload!");
                            }
                        }
                        finally
                        {
                            // delete only if it's different!!!
                            if ((optimizedFileToUpload != null) && (optimizedFileToUpload != imageFile))
                            {
                                optimizedFileToUpload.Delete();
                            }
                        }
                    }
                    else
                    {
						// A zero-length image is removed from the store instead of being marked as
						// an error.
						MediaManager mediaManager = new MediaManager(_dataProvider);
						mediaManager.RemoveMediaItem(mediaEntity);
                    }
                }
                else
                {
                    MediaSyncLog.AddLogEntry("Non-image file detected");
                    // Both bounds are strict. With the default limit, a file of exactly 15728640
                    // bytes is rejected, and so is an empty one.
                    if (imageFile.Length < maxNonimageFilesize && imageFile.Length > 0)
                    {
                        FileTransferUploadAPI3 uploader = new FileTransferUploadAPI3();
                        // Non-image files are sent as they are, with no optimized copy to clean up
                        // afterwards.
                        uploader.LocalFilePath = mediaEntity.Path;
                        uploader.MimeType = MimeUtil.Instance.LookupMimeType(imageFile.Extension);
                        MediaSyncLog.AddLogEntry("Get upload authorization");
                        if (uploader.GetAuthorization(Destination.Source, transferService))
                        {
                            MediaSyncLog.AddLogEntry(string.Format("Uploading to DocFileID: {0}", uploader.AuthorizationInfo.FileID));
							MediaManager mediaManager = new MediaManager(_dataProvider);

                            if (!string.IsNullOrEmpty(uploader.ImageAMTGuid))
                            {
                                mediaEntity.Status = MediaStatus.Completed;
                                mediaEntity.Attempts = 0;
                                mediaEntity.LastAttemptDate = DateTime.UtcNow;
                                mediaEntity.AMTId = new Guid(uploader.ImageAMTGuid);
                                mediaManager.UpdateArtifact(mediaEntity.VelbelioMediaId, mediaEntity.AMTId);
                                mediaManager.UpdateMedia(mediaEntity);
                            }
                            else
                            {
                                mediaEntity.Status = MediaStatus.FileUploadError;
                                mediaEntity.Attempts++;
                                mediaEntity.LastAttemptDate = DateTime.UtcNow;
                                mediaManager.UpdateMedia(mediaEntity);
                            }
                        }
                        else
                        {
                            throw new Exception("Unable to authorize upload!");
                        }
                    }
                    else
                    {
                        if (imageFile.Length > 0)
                        {
                            MediaSyncLog.AddLogEntry(string.Format("File is too big to upload: {0} > {1}", imageFile.Length, maxNonimageFilesize));
                        }
                        else 
                        {
                            MediaSyncLog.AddLogEntry(string.Format("File has no data"));
                        }
                        // Too-big and empty files share FileSizeError; only the log entry tells
                        // them apart.
                        mediaEntity.Status = MediaStatus.FileSizeError;
                        mediaEntity.Attempts++;
                        mediaEntity.LastAttemptDate = DateTime.UtcNow;
                        MediaManager mediaManager = new MediaManager(_dataProvider);
                        mediaManager.UpdateMedia(mediaEntity);
                    }
                }
            }
            else
            {
                MediaSyncLog.AddLogEntry(string.Format("Failed. FilePath: {0} does not exist", mediaEntity.Path));
                // A missing file is recorded as FileNotFoundError with a counted attempt, without
                // contacting the service.
                mediaEntity.Status = MediaStatus.FileNotFoundError;
                mediaEntity.Attempts++;
                mediaEntity.LastAttemptDate = DateTime.UtcNow;
                MediaManager mediaManager = new MediaManager(_dataProvider);
                mediaManager.UpdateMedia(mediaEntity);
            }

        }

        #endregion
    }
}

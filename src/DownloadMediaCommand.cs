/*
 * Runs one queued download of a media record. It checks the login and the cancellation token, lets
 * MediaWorker fetch the file and set the record's Path and Status, then hands the record to
 * MediaManager.FinalizeMedia. Any exception, including the one thrown when no user is logged in,
 * is logged and saved on the record as a FileDownloadError attempt. When the token is cancelled,
 * Cancel resets the record to ReadyToDownload, and the file at Path is deleted unless the status
 * ended as DownloadCompleted.
 */
using System;
using Microsoft.Practices.SmartClient.Library.Commands;
using VELBELIO.Data.DF.Sync.DataObjects;
using WebServiceProxies;
using System.Threading;
using VELBELIO.Sync.Shared;
using System.IO;
using VELBELIO.Shared;

namespace VELBELIO.Sync.Media
{
	/// <summary>
	/// Download media command.
	/// </summary>
	public class DownloadMediaCommand : ICommand,
        ICancelable
	{
        private readonly MediaEntity mediaEntityToDownload;
        private readonly string localFilename;
        private readonly string downloadUrl;

        private readonly MediaWorker worker;
        private readonly MediaManager mediaManager;
        private readonly CancellationToken _cancellationToken;

        public DownloadMediaCommand(MediaWorker worker, MediaEntity mediaEntity, MediaManager mediaManager, string downloadUrl, string localFilename, CancellationToken cancellationToken)
        {
            mediaEntityToDownload = mediaEntity;
            this.localFilename = localFilename;
            this.downloadUrl = downloadUrl;
            this.worker = worker;
            this.mediaManager = mediaManager;
            _cancellationToken = cancellationToken;
        }

        #region ICommand Members

        public void Execute()
        {
            // Stays false unless the worker leaves the status at DownloadCompleted, and the
            // finally block uses it to decide whether the local file is kept.
            bool downloadComplete = false;
            try
            {
                try
                {
                    if (VELBELIOSecurity.IsLoggedIn)
                    {
                        if (!_cancellationToken.IsCancellationRequested)
                        {
                            worker.DownloadMedia(mediaEntityToDownload, downloadUrl, localFilename, _cancellationToken);
                            downloadComplete = mediaEntityToDownload.Status == MediaStatus.DownloadCompleted;
                        }
                        else
                        {
                            Cancel();
                        }
                    }
                    else {
                        throw new Exception("Not logged in");
                    }
                }
                catch (Exception ex)
                {
                    MediaSyncLog.AddLogEntry(ex, "Download threw an exception");
                    mediaEntityToDownload.Attempts++;
                    mediaEntityToDownload.LastAttemptDate = DateTime.UtcNow;
                    mediaEntityToDownload.Status = MediaStatus.FileDownloadError;
                    mediaManager.UpdateMedia(mediaEntityToDownload);
                }

                // The token is checked again after the download because it may be cancelled while
                // the download runs. A cancelled run is not finalized; Cancel resets it instead
                // and overwrites any FileDownloadError set above.
                if (!_cancellationToken.IsCancellationRequested)
                {
                    mediaManager.FinalizeMedia(mediaEntityToDownload);
                }
                else 
                {
                    Cancel();
                }
            }
            finally
            {
                // Runs on every path, including errors and cancellation, so a failed or partial
                // file at Path is removed. A record with a null or empty Path is left alone.
                if (!downloadComplete && !String.IsNullOrEmpty(mediaEntityToDownload.Path))
                {
                    FileUtils.Delete(mediaEntityToDownload.Path); 
                }
            }
        }

        #endregion

        #region ICancelable Members

        /// <summary>
        /// Puts the record back to ReadyToDownload and persists it. Execute calls it itself
        /// whenever it sees the token cancelled.
        /// </summary>
        public void Cancel()
        {
            mediaEntityToDownload.Status = MediaStatus.ReadyToDownload;
            mediaManager.UpdateMedia(mediaEntityToDownload);
        }

        #endregion
    }
}

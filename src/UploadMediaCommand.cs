/*
 * Runs one queued upload. When a user is logged in, MediaWorker uploads the record; any exception
 * is saved as a FileUploadError attempt, and the record is then passed to
 * MediaManager.FinalizeMedia.
 */
using System;
using Microsoft.Practices.SmartClient.Library.Commands;
using VELBELIO.Data.DF.Sync.DataObjects;
using WebServiceProxies;
using VELBELIO.Sync.Shared;
using VELBELIO.Shared;

namespace VELBELIO.Sync.Media
{
	/// <summary>
	/// Upload media command.
	/// </summary>
	public class UploadMediaCommand : ICommand
    {
        private readonly MediaEntity _mediaEntityToTransfer;
        private readonly MediaWorker _worker;
        private readonly MediaManager _mediaManager;
        private readonly IWatermarkOptions _watermarkOptions;

        public UploadMediaCommand(MediaWorker worker, MediaEntity mediaEntity, MediaManager mediaManager, IWatermarkOptions watermarkOptions)
        {
            _mediaManager = mediaManager;
             _mediaEntityToTransfer = mediaEntity;
             _worker = worker;
             _watermarkOptions = watermarkOptions;
        }
        #region ICommand Members

        public void Execute()
        {
            // Catches everything the worker throws, such as a refused authorization or an invalid
            // image, and also the not-logged-in case. Each is saved on the record as one failed
            // attempt.
            try
            {
                if (VELBELIOSecurity.IsLoggedIn)
                {
                    _worker.UploadMedia(_mediaEntityToTransfer, _watermarkOptions);
                }
                else
                {
                    throw new Exception("Not logged in");
                }
            }
            catch (Exception ex)
            {
                MediaSyncLog.AddLogEntry(ex, "Upload threw an exception");
                _mediaEntityToTransfer.Status = MediaStatus.FileUploadError;
                _mediaEntityToTransfer.Attempts++;
                _mediaEntityToTransfer.LastAttemptDate = DateTime.UtcNow;
				_mediaManager.UpdateMedia(_mediaEntityToTransfer);
            }
            // There is no cancellation check here, unlike in the download command, so finalizing
            // runs after success and failure alike.
            _mediaManager.FinalizeMedia(_mediaEntityToTransfer);
        }

        #endregion
    }
}

namespace VELBELIO.Data.DF.Sync.DataObjects
{
    /// <summary>
    /// State of a media item in the sync store.
    /// </summary>
    public enum MediaStatus
    {
        ReadyToUpload,
        ReadyToDownload,
        Completed,
        DownloadCompleted,
        FileUploadError,
        FileDownloadError,
        FileSizeError,
        FileNotFoundError
    }
}

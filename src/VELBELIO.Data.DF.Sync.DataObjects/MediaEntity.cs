using System;

namespace VELBELIO.Data.DF.Sync.DataObjects
{
    /// <summary>
    /// A media item to upload or download, with its sync state.
    /// </summary>
    public class MediaEntity
    {
        public long Id { get; set; }
        public string Path { get; set; }
        public string DownloadUrl { get; set; }
        public MediaStatus Status { get; set; }
        public int Attempts { get; set; }
        public DateTime? LastAttemptDate { get; set; }
        public Guid? AMTId { get; set; }
        public long? VelbelioMediaId { get; set; }
        public Guid? UserDocStoreFileId { get; set; }
        public Endpoint Endpoint { get; set; }
    }
}

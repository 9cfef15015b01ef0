using System;

namespace VELBELIO.Sync.Mapping
{
    /// <summary>
    /// A media item to record for upload.
    /// </summary>
    public class LiteUploadEntity
    {
        public string Path { get; set; }
        public Guid? AMTId { get; set; }
        public long? VelbelioMediaId { get; set; }
    }
}

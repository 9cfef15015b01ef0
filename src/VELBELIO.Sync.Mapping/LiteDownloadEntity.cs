using System;
using VELBELIO.Data.DF.Sync.DataObjects;

namespace VELBELIO.Sync.Mapping
{
    /// <summary>
    /// A media item to record for download.
    /// </summary>
    public class LiteDownloadEntity
    {
        public string DownloadUrl { get; set; }
        public string Path { get; set; }
        public Guid? AMTId { get; set; }
        public long? VelbelioMediaId { get; set; }
        public Endpoint Endpoint { get; set; }
    }
}

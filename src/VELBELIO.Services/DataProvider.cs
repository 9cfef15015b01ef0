namespace VELBELIO.Services
{
    /// <summary>
    /// Gives access to the client's stores; a provider without a sync media store leaves media
    /// sync with nothing to record.
    /// </summary>
    public class DataProvider
    {
        public SyncMediaProvider SyncMediaProvider { get; set; }
    }
}

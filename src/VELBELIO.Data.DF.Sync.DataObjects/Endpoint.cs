namespace VELBELIO.Data.DF.Sync.DataObjects
{
    /// <summary>
    /// Where a media item can be fetched from.
    /// </summary>
    public class Endpoint
    {
        public string Location { get; set; }
    }
}

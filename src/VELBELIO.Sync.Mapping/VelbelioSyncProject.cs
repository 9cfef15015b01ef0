namespace VELBELIO.Sync.Mapping
{
    /// <summary>
    /// The project a sync belongs to.
    /// </summary>
    public class VelbelioSyncProject
    {
    }
}

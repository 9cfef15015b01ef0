namespace VELBELIO.Shared
{
    /// <summary>
    /// Watermark options handed to an upload.
    /// </summary>
    public interface IWatermarkOptions
    {
    }
}

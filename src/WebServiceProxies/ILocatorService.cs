namespace WebServiceProxies
{
    /// <summary>
    /// Locates the client's services.
    /// </summary>
    public interface ILocatorService
    {
    }
}

namespace WebServiceProxies
{
    /// <summary>
    /// Where an upload goes.
    /// </summary>
    public enum Destination
    {
        Source
    }
}

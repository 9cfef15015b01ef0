using System;

namespace WebServiceProxies.TransferService
{
    /// <summary>
    /// The server's leave to upload one file.
    /// </summary>
    public class AuthorizationInfo
    {
        public Guid FileID { get; set; }
    }
}

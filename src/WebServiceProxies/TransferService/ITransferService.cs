using System;

namespace WebServiceProxies.TransferService
{
    /// <summary>
    /// The upload service's contract, handed in by the library's caller.
    /// </summary>
    public interface ITransferService
    {
        /// <summary>
        /// Authorizes an upload of the given MIME type; null when refused.
        /// </summary>
        AuthorizationInfo AuthorizeUpload(Destination destination, string mimeType);

        /// <summary>
        /// Sends the file's bytes under an authorized FileID; true when they are accepted.
        /// </summary>
        bool UploadFile(Guid fileID, byte[] data);
    }
}

using System.IO;
using WebServiceProxies.TransferService;

namespace WebServiceProxies
{
    /// <summary>
    /// Uploads one local file through the transfer service.
    /// </summary>
    public class FileTransferUploadAPI3
    {
        public string MimeType { get; set; }
        public string LocalFilePath { get; set; }
        public AuthorizationInfo AuthorizationInfo { get; private set; }

        /// <summary>
        /// The server's FileID of the uploaded file; empty until the file is accepted.
        /// </summary>
        public string ImageAMTGuid { get; private set; }

        /// <summary>
        /// Asks for authorization and, when given, sends LocalFilePath's bytes under its FileID.
        /// Returns false when the authorization is refused.
        /// </summary>
        public bool GetAuthorization(Destination destination, ITransferService transferService)
        {
            AuthorizationInfo = transferService.AuthorizeUpload(destination, MimeType);
            if (AuthorizationInfo == null)
            {
                return false;
            }
            if (transferService.UploadFile(AuthorizationInfo.FileID, File.ReadAllBytes(LocalFilePath)))
            {
                ImageAMTGuid = AuthorizationInfo.FileID.ToString();
            }
            return true;
        }
    }
}

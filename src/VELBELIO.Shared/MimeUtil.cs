using System.Web;

namespace VELBELIO.Shared
{
    /// <summary>
    /// MIME type look-ups.
    /// </summary>
    public sealed class MimeUtil
    {
        public static readonly MimeUtil Instance = new MimeUtil();

        private MimeUtil()
        {
        }

        /// <summary>
        /// The MIME type of a file extension such as ".jpg".
        /// </summary>
        public string LookupMimeType(string extension)
        {
            return MimeMapping.GetMimeMapping(extension);
        }
    }
}

using System;
using System.IO;
using System.Linq;

namespace VELBELIO.Shared
{
    /// <summary>
    /// Image file helpers.
    /// </summary>
    public static class ImageUtils
    {
        private static readonly string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff" };

        /// <summary>
        /// Tells an image by its file extension, in any case.
        /// </summary>
        public static bool IsImage(FileInfo file)
        {
            return imageExtensions.Contains(file.Extension, StringComparer.OrdinalIgnoreCase);
        }
    }
}

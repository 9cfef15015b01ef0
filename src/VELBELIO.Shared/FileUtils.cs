using System.IO;

namespace VELBELIO.Shared
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Deletes the file if it exists.
        /// </summary>
        public static void Delete(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}

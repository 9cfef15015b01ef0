using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace VELBELIO.Shared.Controls.ImageProcessing
{
    /// <summary>
    /// Image resizing and recompression.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// Returns the same file when it is within both the size and the dimension limits (unless
        /// forceRecompress is set); otherwise scales it down to fit maxSize, keeping its aspect, and
        /// saves it as JPEG at the given quality into a new temp file, which is returned.
        /// </summary>
        public static FileInfo GetOptimizedImageFile(FileInfo imageFile, long maxFileSize, Size maxSize, int quality, bool forceRecompress)
        {
            using (var image = Image.FromFile(imageFile.FullName))
            {
                if (!forceRecompress && imageFile.Length <= maxFileSize && image.Width <= maxSize.Width && image.Height <= maxSize.Height)
                {
                    return imageFile;
                }

                var scale = Math.Min(1.0, Math.Min((double)maxSize.Width / image.Width, (double)maxSize.Height / image.Height));
                var width = Math.Max(1, (int)(image.Width * scale));
                var height = Math.Max(1, (int)(image.Height * scale));
                var optimizedPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
                using (var resized = new Bitmap(image, width, height))
                using (var parameters = new EncoderParameters(1))
                {
                    parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                    var jpegCodec = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                    resized.Save(optimizedPath, jpegCodec, parameters);
                }
                return new FileInfo(optimizedPath);
            }
        }
    }
}

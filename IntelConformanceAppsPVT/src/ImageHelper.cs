/*
 * Reads image files for StringNameToImageConverter, which decodes the bytes itself.
 */
using System.IO;

namespace Intel.ConformanceApps.PVT
{
    public static class ImageHelper
    {
        /// <summary>
        /// The bytes of the file at path.
        /// </summary>
        public static byte[] BufferFromUri(string path)
        {
            return File.ReadAllBytes(path);
        }
    }
}

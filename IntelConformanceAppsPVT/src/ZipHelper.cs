/*
 * Zips a folder into one archive with DotNetZip (Ionic.Zip), for the Export Debug Files action.
 */
using System.IO;
using Ionic.Zip;

namespace Intel.ConformanceApps.PVT
{
    public static class ZipHelper
    {
        /// <summary>
        /// Writes the folder's files and subfolders, at the archive's root, into destZip,
        /// replacing it.
        /// </summary>
        public static void ZipDirectory(DirectoryInfo sourceFolder, FileInfo destZip)
        {
            using (var zip = new ZipFile())
            {
                zip.AddDirectory(sourceFolder.FullName);
                zip.Save(destZip.FullName);
            }
        }
    }
}

/*
 * The application configuration section Intel.PVT.FileAttachmentManifest: the files, named
 * relative to the program data directory, that are copied into the attachments directory before
 * the portal results are made. In the configuration file:
 *   <configSections>
 *     <section name="Intel.PVT.FileAttachmentManifest" type="Intel.PVT.Common.FileAttachmentManifest, Intel.PVT.Common"/>
 *   </configSections>
 *   <Intel.PVT.FileAttachmentManifest>
 *     <AttachmentManifest>
 *       <add FileName="PlatformDump.xml"/>
 *     </AttachmentManifest>
 *   </Intel.PVT.FileAttachmentManifest>
 */
using System.Configuration;

namespace Intel.PVT.Common
{
    public class FileAttachmentManifest : ConfigurationSection
    {
        [ConfigurationProperty("AttachmentManifest", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(FileAttachmentManifestEntry))]
        public FileAttachmentManifestCollection AttachmentManifest
        {
            get { return (FileAttachmentManifestCollection)this["AttachmentManifest"]; }
        }
    }

    /// <summary>
    /// The entries of the manifest, keyed by file name.
    /// </summary>
    public class FileAttachmentManifestCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new FileAttachmentManifestEntry();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((FileAttachmentManifestEntry)element).FileName;
        }
    }

    /// <summary>
    /// One file of the manifest.
    /// </summary>
    public class FileAttachmentManifestEntry : ConfigurationElement
    {
        [ConfigurationProperty("FileName", IsRequired = true, IsKey = true)]
        public string FileName
        {
            get { return (string)this["FileName"]; }
        }
    }
}

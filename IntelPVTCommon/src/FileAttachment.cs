/*
 * Files attached to the portal results. A FileAttachment is one <Attachment> of the results'
 * <Attachments> list: the file's path relative to the attachments directory and its content,
 * written as base64. FileAttachmentList.Create reads every file of a directory into such a list,
 * in the order the directory lists them, including the files of its subdirectories when asked.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Intel.PVT.Common
{
    public class FileAttachment
    {
        /// <summary>
        /// Path of the file relative to the attachments directory, for example logs\a.txt.
        /// </summary>
        [XmlAttribute(AttributeName = "FileName")]
        public string FileName { get; set; }

        /// <summary>
        /// The file's bytes.
        /// </summary>
        [XmlElement(ElementName = "Content", DataType = "base64Binary")]
        public byte[] Content { get; set; }
    }

    public static class FileAttachmentList
    {
        /// <summary>
        /// Reads the files of a directory, and of its subdirectories when includeSubdirectories is
        /// true, into attachments named relative to that directory.
        /// </summary>
        public static List<FileAttachment> Create(DirectoryInfo directory, bool includeSubdirectories)
        {
            var attachments = new List<FileAttachment>();
            string root = directory.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            SearchOption option = includeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (FileInfo file in directory.GetFiles("*", option))
            {
                attachments.Add(new FileAttachment
                    {
                        FileName = file.FullName.Substring(root.Length),
                        Content = File.ReadAllBytes(file.FullName)
                    });
            }
            return attachments;
        }
    }
}

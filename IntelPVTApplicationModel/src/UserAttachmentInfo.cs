/*
 * One file attached to a form answer: the file the user chose, the copy the tool keeps of it in
 * the attachments folder, the form it belongs to, and the dates and size the attachments window
 * shows.
 */
using System;

namespace Intel.PVT.ApplicationModel
{
    public class UserAttachmentInfo
    {
        /// <summary>
        /// The path the user attached the file from.
        /// </summary>
        public string SourceFilePath { get; set; }

        /// <summary>
        /// The copy in the attachments folder.
        /// </summary>
        public string DestinationFileFullName { get; set; }

        public string OwnerFormName { get; set; }

        /// <summary>
        /// When the copy was made.
        /// </summary>
        public DateTime AttachDate { get; set; }

        /// <summary>
        /// Dates and size of the attached file: of the source while it exists, otherwise of the
        /// copy (which keeps the source's content and last write time).
        /// </summary>
        public DateTime SourceCreationDate { get; set; }

        public DateTime SourceModifiedDate { get; set; }

        public long SourceFileSize { get; set; }
    }
}

/*
 * An answer that is the path of a file the user attaches. CommitDb copies the file into the
 * Attachments folder beside the forms database. The wizard's "no file" placeholder texts are
 * stored as no answer.
 */
using System;
using System.Xml.Serialization;

namespace Intel.PVT.Forms
{
    public class FileAttachmentFormField : FormField
    {
        /// <summary>
        /// The Browse button's Browse dialog filter, such as "PDF files (*.pdf)|*.pdf".
        /// </summary>
        [XmlAttribute("FileFilter")]
        public string FileFilter { get; set; }

        public override FormFieldType FieldType
        {
            get { return FormFieldType.FileAttachment; }
        }

        protected override string ToStoredValue(string value)
        {
            // FormButton shows "No Files Selected" and the form window "No File Selected" when no
            // file is attached; either one saved back means no file.
            if (string.Equals(value, "No Files Selected", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "No File Selected", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }
            return value;
        }
    }
}

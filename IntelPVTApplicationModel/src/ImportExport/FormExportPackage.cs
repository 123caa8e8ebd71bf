/*
 * The file a form export writes and a form import reads: the export's description, the form's
 * answers as the forms database holds them, and the files attached to its answers. The answers
 * are a Form element as in the forms database, so the form stylesheet shows either.
 *
 *   <FormExportPackage>
 *     <ExportInfo> ... </ExportInfo>
 *     <Form Name="BatteryForm"><Field Name="Capacity" Value="45.50" /> ...</Form>
 *     <Attachments><Attachment FileName="BatteryForm_Report_battery.pdf"><Content>...</Content></Attachment></Attachments>
 *   </FormExportPackage>
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Intel.PVT.Common;
using Intel.PVT.Forms;

namespace Intel.PVT.ApplicationModel.ImportExport
{
    [XmlRoot("FormExportPackage")]
    public class FormExportPackage : Serializeable
    {
        public FormExportPackage()
        {
            Attachments = new List<FileAttachment>();
        }

        public FormExportInfo ExportInfo { get; set; }

        [XmlElement("Form")]
        public FormData ExportedForm { get; set; }

        /// <summary>
        /// The copies of the attached files, by the name they have in the attachments folder.
        /// </summary>
        [XmlArrayItem("Attachment")]
        public List<FileAttachment> Attachments { get; set; }
    }
}

/*
 * The forms spec of a platform (the Resources file named by the platform's TestFormsSpec, such as
 * "XSpec.xml"): its forms, their groups and their fields, read as plain XML. Each field element
 * names its type:
 *
 *   <FormsSpec Version="1.0">
 *     <Form Name="BatteryForm" Label="Battery">
 *       <Group Label="Capacity">
 *         <TextField Name="Chemistry" Label="Cell chemistry">
 *           <AllowedValue>Li-ion</AllowedValue>
 *           <AllowedValue>None</AllowedValue>
 *           <Dependency><DisabledWhen>None</DisabledWhen><Field>Capacity</Field></Dependency>
 *         </TextField>
 *         <DecimalField Name="Capacity" Label="Capacity (Wh)" Precision="2" Min="0" Max="200" />
 *         <UlongField Name="Cells" Label="Cells" Min="1" Max="8" />
 *         <FileAttachmentField Name="Report" Label="Test report" FileFilter="PDF (*.pdf)|*.pdf" />
 *       </Group>
 *     </Form>
 *   </FormsSpec>
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Intel.PVT.Common;

namespace Intel.PVT.Forms
{
    [XmlRoot("FormsSpec")]
    public class BvtFormsSpec : Serializeable
    {
        /// <summary>
        /// Version of the spec; CommitDb records it in the database as the database version.
        /// </summary>
        [XmlAttribute("Version")]
        public string Version { get; set; }

        [XmlElement("Form")]
        public List<BvtForm> Forms { get; set; }

        public BvtFormsSpec()
        {
            Forms = new List<BvtForm>();
        }

        /// <summary>
        /// Links each dependency to the fields it names, looked up by name within its own form.
        /// Must run once after the spec is read.
        /// </summary>
        internal void ResolveDependencies()
        {
            foreach (var form in Forms)
            {
                var byName = form.AllFields.ToDictionary(f => f.Name);
                foreach (var dependency in form.AllFields.SelectMany(f => f.Dependents))
                {
                    dependency.Fields = dependency.FieldNames.Select(n => (IFormField)byName[n]).ToList();
                }
            }
        }
    }

    /// <summary>
    /// One form of the spec.
    /// </summary>
    public class BvtForm : IForm
    {
        /// <summary>
        /// Name that test lists, the database and the forms engine know the form by.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Label")]
        public string Label { get; set; }

        [XmlElement("Group")]
        public List<FormGroup> Groups { get; set; }

        public BvtForm()
        {
            Groups = new List<FormGroup>();
        }

        public IEnumerable<FormGroup> GetGroups()
        {
            return Groups;
        }

        /// <summary>
        /// Every field of the form, group after group.
        /// </summary>
        internal IEnumerable<FormField> AllFields
        {
            get { return Groups.SelectMany(g => g.Fields); }
        }
    }

    /// <summary>
    /// A titled group of fields within a form.
    /// </summary>
    public class FormGroup
    {
        [XmlAttribute("Label")]
        public string Label { get; set; }

        [XmlElement("TextField", typeof(TextFormField))]
        [XmlElement("UlongField", typeof(UlongFormField))]
        [XmlElement("DecimalField", typeof(DecimalFormField))]
        [XmlElement("FileAttachmentField", typeof(FileAttachmentFormField))]
        public List<FormField> Fields { get; set; }

        public FormGroup()
        {
            Fields = new List<FormField>();
        }

        public IEnumerable<IFormField> GetFields()
        {
            return Fields;
        }
    }
}

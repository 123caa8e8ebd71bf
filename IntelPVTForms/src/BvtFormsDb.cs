/*
 * The forms database: the answers given to a platform's forms, kept in program data as the file
 * named after the spec ("XSpec.xml" gives "XDB.xml") and carried into result files as the
 * BvtFormDb element. Answers are text keyed by form name and field name:
 *
 *   <BvtFormDb Version="1.0">
 *     <Form Name="BatteryForm">
 *       <Field Name="Capacity" Value="45.50" />
 *       <Field Name="Report" Value="C:\Reports\battery.pdf" StoredFile="BatteryForm_Report_battery.pdf" />
 *     </Form>
 *   </BvtFormDb>
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Intel.PVT.Common;

namespace Intel.PVT.Forms
{
    [XmlRoot("BvtFormDb")]
    public class BvtFormsDb : Serializeable
    {
        /// <summary>
        /// Version of the spec the answers were last written against.
        /// </summary>
        [XmlAttribute("Version")]
        public string Version { get; set; }

        [XmlElement("Form")]
        public List<FormData> Forms { get; set; }

        public BvtFormsDb()
        {
            Forms = new List<FormData>();
        }

        /// <summary>
        /// Drops the answers of every form whose name is not in the list.
        /// </summary>
        public void FormsToKeep(List<string> formNames)
        {
            Forms.RemoveAll(f => !formNames.Contains(f.Name));
        }

        /// <summary>
        /// Returns the stored answer of one field of one form, "" when it is unanswered, or null
        /// when the database holds no such form or field.
        /// </summary>
        public string GetFieldValue(string formName, string fieldName)
        {
            var form = GetForm(formName, false);
            var field = form == null ? null : form.GetField(fieldName, false);
            return field == null ? null : field.Value ?? string.Empty;
        }

        /// <summary>
        /// Returns the answers of the named form, adding an empty entry when asked to create it.
        /// </summary>
        internal FormData GetForm(string formName, bool create)
        {
            var form = Forms.FirstOrDefault(f => f.Name == formName);
            if (form == null && create)
            {
                form = new FormData { Name = formName };
                Forms.Add(form);
            }
            return form;
        }
    }

    /// <summary>
    /// The answers of one form.
    /// </summary>
    public class FormData
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("Field")]
        public List<FieldData> Fields { get; set; }

        public FormData()
        {
            Fields = new List<FieldData>();
        }

        internal FieldData GetField(string fieldName, bool create)
        {
            var field = Fields.FirstOrDefault(f => f.Name == fieldName);
            if (field == null && create)
            {
                field = new FieldData { Name = fieldName, Value = string.Empty };
                Fields.Add(field);
            }
            return field;
        }
    }

    /// <summary>
    /// The answer of one field.
    /// </summary>
    public class FieldData
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }

        /// <summary>
        /// For a file attachment, the name of the copy kept in the Attachments folder beside the
        /// database; Value keeps the path the user chose.
        /// </summary>
        [XmlAttribute("StoredFile")]
        public string StoredFile { get; set; }
    }
}

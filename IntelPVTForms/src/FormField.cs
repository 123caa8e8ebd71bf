/*
 * What every field of the spec shares: its question, its limits and its answer. The answer lives
 * in a FieldData record; BvtFormsApi binds that record to the forms database, so an answer set
 * here is what CommitDb writes. Each field type converts an accepted answer to its stored text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.PVT.Forms
{
    public abstract class FormField : IFormField
    {
        private FieldData _answer = new FieldData();

        /// <summary>
        /// Key of the answer in the forms database, unique within its form.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Label")]
        public string Label { get; set; }

        [XmlAttribute("Description")]
        public string Description { get; set; }

        [XmlAttribute("MaxLength")]
        public int MaxLength { get; set; }

        [XmlElement("AllowedValue")]
        public List<string> AllowedValues { get; set; }

        [XmlAttribute("DefaultValue")]
        public string DefaultValue { get; set; }

        [XmlElement("Dependency")]
        public List<FormDependency> Dependents { get; set; }

        [XmlIgnore]
        public abstract FormFieldType FieldType { get; }

        protected FormField()
        {
            AllowedValues = new List<string>();
            DefaultValue = string.Empty;
            Dependents = new List<FormDependency>();
        }

        public string GetValue()
        {
            return _answer.Value ?? string.Empty;
        }

        public bool SetValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                _answer.Value = string.Empty;
                return true;
            }
            if ((MaxLength != 0 && value.Length > MaxLength) ||
                (AllowedValues.Count != 0 && !AllowedValues.Contains(value)))
            {
                return false;
            }
            var stored = ToStoredValue(value);
            if (stored == null)
            {
                return false;
            }
            _answer.Value = stored;
            return true;
        }

        /// <summary>
        /// Returns the text to store for a non-empty answer, or null when the field's type or
        /// range refuses it.
        /// </summary>
        protected abstract string ToStoredValue(string value);

        /// <summary>
        /// The answer record; after Bind it is the database's record for this field.
        /// </summary>
        internal FieldData Answer
        {
            get { return _answer; }
        }

        internal void Bind(FieldData answer)
        {
            _answer = answer;
        }
    }

    /// <summary>
    /// A text answer; with allowed values the wizard shows it as a drop-down.
    /// </summary>
    public class TextFormField : FormField
    {
        public override FormFieldType FieldType
        {
            get { return FormFieldType.Text; }
        }

        protected override string ToStoredValue(string value)
        {
            return value;
        }
    }
}

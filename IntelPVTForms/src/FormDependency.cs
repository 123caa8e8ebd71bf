/*
 * A dependency of one field on another's answer: while the owning field's answer is one of the
 * disabling values, the listed fields (and, in the wizard, the fields that depend on them) are
 * greyed out, take their default values and are not required.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.PVT.Forms
{
    public class FormDependency
    {
        /// <summary>
        /// Answers of the owning field that disable the fields; an empty element stands for
        /// "unanswered".
        /// </summary>
        [XmlElement("DisabledWhen")]
        public List<string> DisablingValues { get; set; }

        /// <summary>
        /// Names of the fields, in the same form, that the answer disables.
        /// </summary>
        [XmlElement("Field")]
        public List<string> FieldNames { get; set; }

        /// <summary>
        /// The fields named by FieldNames, linked when the spec is read.
        /// </summary>
        [XmlIgnore]
        public List<IFormField> Fields { get; internal set; }

        public FormDependency()
        {
            DisablingValues = new List<string>();
            FieldNames = new List<string>();
            Fields = new List<IFormField>();
        }

        /// <summary>
        /// True when this answer of the owning field disables the fields (exact comparison).
        /// </summary>
        public bool IsDisabled(string input)
        {
            return DisablingValues.Contains(input ?? string.Empty);
        }
    }
}

/*
 * A whole-number answer between Min and Max (both included), stored in US English digits, so
 * "007" is stored as "7".
 */
using System.Globalization;
using System.Xml.Serialization;

namespace Intel.PVT.Forms
{
    public class UlongFormField : FormField
    {
        [XmlAttribute("Min")]
        public ulong Min { get; set; }

        [XmlAttribute("Max")]
        public ulong Max { get; set; }

        public UlongFormField()
        {
            // Min keeps its default of 0, so a spec without Min or Max accepts every ulong.
            Max = ulong.MaxValue;
        }

        public override FormFieldType FieldType
        {
            get { return FormFieldType.Integer; }
        }

        protected override string ToStoredValue(string value)
        {
            var culture = BvtFormsApi.GetUsEnglishCultureInfo();
            ulong number;
            // Text that fails to parse or falls outside Min..Max returns null, which makes
            // SetValue refuse the answer and keep the previous one; with Max 8, "9" is refused.
            if (!ulong.TryParse(value, NumberStyles.Integer, culture, out number) || number < Min || number > Max)
            {
                return null;
            }
            // Surrounding spaces also disappear: " 12 " is stored as "12".
            return number.ToString(culture);
        }
    }
}

/*
 * A decimal answer between Min and Max (both included), read with US English separators and
 * stored with exactly Precision decimal places, so "3.5" with precision 2 is stored as "3.50".
 */
using System.Globalization;
using System.Xml.Serialization;

namespace Intel.PVT.Forms
{
    public class DecimalFormField : FormField
    {
        /// <summary>
        /// Decimal places of the answer; two unless the spec says otherwise.
        /// </summary>
        [XmlAttribute("Precision")]
        public int Precision { get; set; }

        [XmlAttribute("Min")]
        public decimal Min { get; set; }

        [XmlAttribute("Max")]
        public decimal Max { get; set; }

        public DecimalFormField()
        {
            Precision = 2;
            Min = decimal.MinValue;
            Max = decimal.MaxValue;
        }

        public override FormFieldType FieldType
        {
            get { return FormFieldType.Decimal; }
        }

        protected override string ToStoredValue(string value)
        {
            var culture = BvtFormsApi.GetUsEnglishCultureInfo();
            decimal number;
            if (!decimal.TryParse(value, NumberStyles.Number, culture, out number) || number < Min || number > Max)
            {
                return null;
            }
            return number.ToString("F" + Precision.ToString(culture), culture);
        }
    }
}

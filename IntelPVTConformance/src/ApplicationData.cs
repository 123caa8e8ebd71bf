/*
 * Holds one pair of text values, a name and a value, that XML serialization writes as the Name and
 * Value attributes. The empty constructor lets the serializer create an instance before it fills
 * in the properties.
 */
namespace Intel.PVT.Conformance
{
    public class ApplicationData : Intel.PVT.Common.Serializeable
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Name")]
        public string Name
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Value")]
        public string Value
        {
            get;
            set;
        }

        public ApplicationData(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public ApplicationData()
        {
        }
    }
}

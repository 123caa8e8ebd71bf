/*
 * Represents the RSDT as an AcpiTable whose only addition is its TableName.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    /// <summary>
    /// Class responsible to represent Table RSDT
    /// </summary>
    [XmlRoot("AcpiTable")]
    public class RsdtTable : AcpiTable
    {
        /// <summary>
        /// Both constructors call this, so the name is set on an empty instance, such as one made
        /// by XML deserialization, and on one built from raw bytes.
        /// </summary>
        private void Init()
        {
            TableName = "RSDT";
        }

        public RsdtTable()
        {
            Init();
        }

        public RsdtTable(byte[] rawData)
            : base(rawData)
        {
           Init();
        }
    }
}

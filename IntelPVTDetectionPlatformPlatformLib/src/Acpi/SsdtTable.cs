/*
 * Represents the SSDT as an AcpiTable whose only addition is its TableName.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    /// <summary>
    /// Class responsible to represent Table SSDT
    /// </summary>
    [XmlRoot("AcpiTable")]
    public class SsdtTable : AcpiTable
    {
        public SsdtTable()
        { 
            Init();
        }

        private void Init()
        {
            TableName = "SSDT";          
        }

        /// <summary>
        /// The base constructor runs with rawData first, and then Init sets the name.
        /// </summary>
        public SsdtTable(byte[] rawData)
            : base(rawData)
        {
            Init();
        }
    }
}

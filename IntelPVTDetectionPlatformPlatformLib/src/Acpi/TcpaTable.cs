/*
 * Represents the TCPA table as an AcpiTable whose only addition is its TableName.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    /// <summary>
    /// Class responsible to represent Table TCPA
    /// </summary>
    [XmlRoot("AcpiTable")]
    public class TcpaTable : AcpiTable
    {
        /// <summary>
        /// Both constructors call this, so the name is set whether the instance starts empty or is
        /// built from raw bytes.
        /// </summary>
        private void Init()
        {
            TableName = "TCPA";
        }

        public TcpaTable()
        {
            Init();
        }

        public TcpaTable(byte[] rawData)
            : base(rawData)
        {
           Init();
        }
    }
}

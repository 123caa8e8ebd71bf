/*
 * Tags a raw ACPI table as DSDT without decoding anything. Both constructors set the name through
 * Init; the one that takes bytes first lets the base constructor store them.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("AcpiTable")]
    public class DsdtTable : AcpiTable
    {
        private void Init()
        {
            TableName = "DSDT";
        }

        public DsdtTable()
        {
            Init();
        }

        public DsdtTable(byte[] rawData)
            : base(rawData)
        {
            Init();
        }
    }
}

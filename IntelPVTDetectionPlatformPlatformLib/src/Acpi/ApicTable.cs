/*
 * Names a raw table "APIC" in both constructors; the parameterless one lets XmlSerializer create
 * it.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("AcpiTable")]
    public class ApicTable : AcpiTable
    {
        private void Init()
        {
            TableName = "APIC";
        }

        public ApicTable()
        {
            Init();
        }

        public ApicTable(byte[] rawData) : base(rawData)
        {
            Init();
        }
    }
}

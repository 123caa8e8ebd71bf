/*
 * Names a raw table "ASF!" in both constructors; the parameterless one lets XmlSerializer create
 * it.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("AcpiTable")]
    public class AsfTable : AcpiTable
    {
        private void Init()
        {
            TableName = "ASF!";
        }

        public AsfTable()
        {
            Init();
        }

        public AsfTable(byte[] rawData) : base(rawData)
        {
            Init();
        }
    }
}

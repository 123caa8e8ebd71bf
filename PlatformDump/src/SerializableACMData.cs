/*
 * Collects the authenticated code module's date, header start address, revision, chipset table
 * version, header dump and chipset table dump into AcmDataClass, then writes them as XML.
 * Serialisation only goes one way: reading XML throws NotSupportedException. WriteXml wraps the
 * data in ACMDataInfo and ACMData elements and marks simulated sources; AcmDataClass.WriteXml then
 * writes the date attribute and, when present, the header and table elements.
 */
using System;
using System.Xml;
using Intel.PVT.Detection;
using System.Xml.Serialization;

namespace PlatformDump
{
    public class SerializableACMData : IXmlSerializable
    {
        public AcmDataClass AcmDataAccessor { get; set; }

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer; it reads no hardware.
        /// </summary>
        public SerializableACMData()
        {
            this.AcmDataAccessor = new AcmDataClass();
        }

        /// <summary>
        /// Only the date read is guarded. If it throws, every field is zero or empty, so WriteXml
        /// later writes ACMDate as "Not Found". If one of the later reads throws, the exception
        /// reaches the caller.
        /// </summary>
        public SerializableACMData(bool readFromHardware)
        {
            ulong acmDate;
            try
            {
                acmDate = DetectionEngine.AcmData.GetAcmDate();
            }
            catch (Exception)
            {
                this.AcmDataAccessor = new AcmDataClass(0UL, 0UL, null, 0UL, 0UL, null);
                return;
            }

            ulong acmRevision = DetectionEngine.AcmData.GetAcmRevision();
            ulong acmTableVersion = DetectionEngine.AcmData.GetAcmChipsetTableVersion();
            TableData acmHeaderDump = DetectionEngine.AcmData.GetAcmHeaderDump();
            TableData acmChipsetTable = DetectionEngine.AcmData.GetAcmChipsetTableDump();
            this.AcmDataAccessor = new AcmDataClass(acmDate, DetectionEngine.AcmData.GetAcmStartAddress(),
                acmHeaderDump, acmRevision, acmTableVersion, acmChipsetTable);
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotSupportedException();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ACMDataInfo");
            // The attribute is written only when the source is ACMDataSim.
            if (DetectionEngine.AcmData is ACMDataSim)
                writer.WriteAttributeString("Simulated", "true");

            writer.WriteStartElement("ACMData");
            // AcmDataClass.WriteXml starts with an attribute, so it must run straight after
            // ACMData opens and before any child element is written.
            this.AcmDataAccessor.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public class AcmDataClass: IXmlSerializable, IEquatable<AcmDataClass>
        {
            public ulong AcmDate          { get; set; }
            public ulong AcmHeaderStartAddress { get; set; }
            public TableData AcmHeaderDump				{ get; set; }
            public ulong AcmRevision      { get; set; }
            public ulong AcmChipsetTableVersion      { get; set; }
            public TableData AcmChipsetTableDump			{ get; set; }

            public AcmDataClass()
            {
                this.AcmHeaderDump = new TableData();
            }

            public AcmDataClass(ulong acmDate, ulong acmHeaderStartAddress, TableData acmHeaderDump, ulong acmRevision, ulong acmTableVersion, TableData acmChipsetTable)
            {
                this.AcmDate = acmDate;
                this.AcmHeaderStartAddress = acmHeaderStartAddress;
                this.AcmHeaderDump = acmHeaderDump != null ? new TableData(acmHeaderDump.Bytes) : new TableData();    //检查为null时防止报错
                this.AcmRevision = acmRevision;
                this.AcmChipsetTableVersion = acmTableVersion;
                // A null table is replaced by an empty TableData. A non-null table is kept as the
                // same object, while the header is copied from its Bytes.
                this.AcmChipsetTableDump = acmChipsetTable ?? new TableData();

                // Both dumps get the same Tabs string before they are written.
                this.AcmHeaderDump.Tabs = "\t\t\t\t\t";
                this.AcmChipsetTableDump.Tabs = "\t\t\t\t\t";
            }

            public System.Xml.Schema.XmlSchema GetSchema()
            {
                return null;
            }

            public void ReadXml(System.Xml.XmlReader reader)
            {
                throw new NotSupportedException();
            }

            public void WriteXml(XmlWriter writer)
            {
                // A zero date means no data was found, so nothing else is written.
                if (this.AcmDate == 0UL)
                {
                    writer.WriteAttributeString("ACMDate", "Not Found");
                    return;               
                }

                writer.WriteAttributeString("ACMDate", this.AcmDate.ToString("X"));
                // With a zero start address, only the ACMDate attribute is written. Values are
                // uppercase hex without a prefix; for example 0x1A2B is written as 1A2B.
                if (this.AcmHeaderStartAddress != 0uL)
                {
                    writer.WriteStartElement("ACMHeader");

                    writer.WriteAttributeString("StartAddress", this.AcmHeaderStartAddress.ToString("X"));
                    writer.WriteStartElement("Header");
                    this.AcmHeaderDump.WriteXml(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("ACMChipsetTable");
                    writer.WriteAttributeString("Revision", this.AcmRevision.ToString("X"));
                    writer.WriteAttributeString("ChipsetTableVersion", this.AcmChipsetTableVersion.ToString("X"));

                    writer.WriteStartElement("Table");
                    this.AcmChipsetTableDump.WriteXml(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }

            public bool Equals(AcmDataClass other)
            {
                // Two instances are equal when their dates match, whatever their other fields
                // hold, and GetHashCode also uses only the date.
                return AcmDate == other.AcmDate;
            }

            public override bool Equals(Object obj)
            {
                // Returns false for null or any other type.
                return obj is AcmDataClass ? this.Equals(obj as AcmDataClass) : false;
            }

            public override int GetHashCode()
            {
                return AcmDate.GetHashCode();
            }
        }
    }
}

/*
 * Holds one recorded model-specific register value with the processor package, core and thread it
 * was read on, and converts it to and from a simulation XML element. A core or thread of
 * uint.MaxValue marks a package-level record: ReadXml sets it when those attributes are absent,
 * and WriteXml then leaves them out. CompareTo orders records for sorting and keeps package-level
 * records apart from per-core ones.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    public class MSR : IXmlSerializable, IComparable<MSR>
    {
        /// <summary>
        /// Because the class implements IXmlSerializable, XmlSerializer uses ReadXml and WriteXml
        /// instead of these attribute mappings; both use the same attribute names.
        /// </summary>
        [XmlAttribute(AttributeName = "Address")]
        public uint Address { get; set; }

        [XmlAttribute(AttributeName = "MSR_Name")]
        public string MsrName { get; set; }

        [XmlAttribute(AttributeName = "Value")]
        public ulong Value { get; set; }

        [XmlAttribute(AttributeName = "CpuPackage")]
        public uint CpuPackageId { get; set; }

        [XmlAttribute(AttributeName = "Core")]
        public uint CpuCoreId { get; set; }

        [XmlAttribute(AttributeName = "Thread")]
        public uint CpuHyperThreadId { get; set; }

        public MSR(uint address, string name, ulong value, uint packageId, uint coreId, uint threadId)
        {
            Address = address;
            MsrName = name;
            Value = value;
            CpuPackageId = packageId;
            CpuCoreId = coreId;
            CpuHyperThreadId = threadId;
        }

        /// <summary>
        /// A package-level record: core and thread are uint.MaxValue, so WriteXml leaves them out.
        /// </summary>
        public MSR(uint address, string name, ulong value, uint packageId)
            : this(address, name, value, packageId, uint.MaxValue, uint.MaxValue)
        {
        }

        public MSR()
        {

        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("CpuPackage", CpuPackageId.ToString());
            // Package-level records, with core and thread at uint.MaxValue, are written with only
            // CpuPackage, Address, Value and MSR_Name, which is the four-attribute shape ReadXml
            // expects.
            if (CpuCoreId != uint.MaxValue)
            {
                writer.WriteAttributeString("Core", CpuCoreId.ToString());
            }
            if (CpuHyperThreadId != uint.MaxValue)
            {
                writer.WriteAttributeString("Thread", CpuHyperThreadId.ToString());
            }

            writer.WriteAttributeString("Address", Address.ToString("X"));
            writer.WriteAttributeString("Value", Value.ToString("X"));
            writer.WriteAttributeString("MSR_Name", MsrName);
        }

        public XmlSchema GetSchema()
        {
            throw new NotSupportedException();
        }

        public void ReadXml(XmlReader reader)
        {
            CpuPackageId = Convert.ToUInt32(reader["CpuPackage"]);
            // Address and Value are hex text without a prefix, matching WriteXml's "X" format;
            // CpuPackage, Core and Thread are decimal.
            Address = Convert.ToUInt32(reader["Address"], 16);
            Value = Convert.ToUInt64(reader["Value"], 16);
            MsrName = reader["MSR_Name"];
            // Core and Thread are read only when the element has exactly six attributes; an
            // element with four, or with any extra or missing attribute, is treated as
            // package-level.
            if (reader.AttributeCount == 6)
            {
                CpuCoreId = Convert.ToUInt32(reader["Core"]);
                CpuHyperThreadId = Convert.ToUInt32(reader["Thread"]);
            }
            else
            {  
                CpuCoreId = uint.MaxValue;
                CpuHyperThreadId = uint.MaxValue;
            }
        }

        public int CompareTo(MSR other)
        {

            var coreIdComparison = this.CpuCoreId.CompareTo(other.CpuCoreId) * -1;
            if (coreIdComparison != 0)
            {
                //because core can be uint.MaxValue, an MSR without a core sorts ahead of one with a core;
                //if both MSRs have a core, continue on and compare the other attributes (address, package, thread)
                if(this.CpuCoreId == uint.MaxValue || other.CpuCoreId == uint.MaxValue)
                {
                    return coreIdComparison;
                }
            }

            // When core ids differ but both are real cores, the order falls through to address, so
            // a real core id only decides among records with equal address and package, in
            // ascending order.
            var addressComparison = this.Address.CompareTo(other.Address);
            if ( addressComparison != 0)
            {
                return addressComparison;
            }

            var packageIdComparison = this.CpuPackageId.CompareTo(other.CpuPackageId);
            if (packageIdComparison != 0)
            {
                return packageIdComparison;
            }

            

            var cpuCoreIdComparison = this.CpuCoreId.CompareTo(other.CpuCoreId);
            if (cpuCoreIdComparison != 0)
            {
                return cpuCoreIdComparison;
            }

            return this.CpuHyperThreadId.CompareTo(other.CpuHyperThreadId);
  
        }

    }
}

/*
 * Models one recorded memory-mapped register, or (in MmioRange) a block of bytes, as the platform
 * dump writes it and the simulator reads it back. The element name gives the width: Mmio_8,
 * Mmio_16, Mmio_32 and Mmio_64 hold a Value, Mmio_Range holds Data. A register element carries
 * only attributes: Address and Value in hex without a prefix, Name, and PackageNumber (decimal) and
 * ErrorMessage when they are set, for example
 *   <Mmio_32 Address="FED30278" Value="100000" Name="SINIT.Size" />
 * The dump writes each record through XmlSerializer on its runtime type, which opens the element
 * named by XmlRoot; the simulator picks the type from the element name with MmioTypeFactory and
 * calls ReadXml, which leaves the reader on the element.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Base of the recorded MMIO registers and ranges
    /// </summary>
    public abstract partial class Mmio : IXmlSerializable
    {
        /// <summary>
        /// physical address of the register or of the first byte of the range
        /// </summary>
        public ulong Address { get; set; }

        /// <summary>
        /// register value; the width comes from the subclass
        /// </summary>
        public ulong Value { get; set; }

        public string RegisterName { get; set; }

        /// <summary>
        /// package (or VT-d region index) the register was read for; null when it has none
        /// </summary>
        public uint? PackageNum { get; set; }

        /// <summary>
        /// why the value could not be read; null when it was read
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// bytes of a range; null for registers
        /// </summary>
        public TableData Data { get; set; }

        protected Mmio()
        {
        }

        protected Mmio(ulong address, ulong value, string name, uint? packageNumber, string errorMessage)
        {
            Address = address;
            Value = value;
            RegisterName = name;
            PackageNum = packageNumber;
            ErrorMessage = errorMessage;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the attributes of the register element the reader is on. The name is taken from
        /// Name, RegisterName or TXT_DataName, as MmioRange does.
        /// </summary>
        /// <param name="reader">Reader</param>
        public virtual void ReadXml(XmlReader reader)
        {
            Address = Convert.ToUInt64(reader["Address"], 16);
            Value = Convert.ToUInt64(reader["Value"], 16);
            RegisterName = reader["Name"] ?? reader["RegisterName"] ?? reader["TXT_DataName"];

            var packageNumber = reader["PackageNumber"];
            PackageNum = packageNumber == null ? (uint?)null : Convert.ToUInt32(packageNumber, 10);
            ErrorMessage = reader["ErrorMessage"];
        }

        /// <summary>
        /// Writes the attributes of a register element, in the order MmioRange uses.
        /// </summary>
        /// <param name="writer">Writer</param>
        public virtual void WriteXml(XmlWriter writer)
        {
            if (PackageNum != null)
                writer.WriteAttributeString("PackageNumber", PackageNum.ToString());

            writer.WriteAttributeString("Address", Address.ToString("X"));
            writer.WriteAttributeString("Value", Value.ToString("X"));
            writer.WriteAttributeString("Name", RegisterName);

            if (ErrorMessage != null)
            {
                writer.WriteAttributeString("ErrorMessage", ErrorMessage);
            }
        }
    }

    /// <summary>
    /// 8-bit register
    /// </summary>
    [XmlRoot("Mmio_8")]
    public class Mmio8 : Mmio
    {
        /// <summary>
        /// Default constructor required by XML serialization
        /// </summary>
        public Mmio8()
        {
        }
    }

    /// <summary>
    /// 16-bit register
    /// </summary>
    [XmlRoot("Mmio_16")]
    public class Mmio16 : Mmio
    {
        /// <summary>
        /// Default constructor required by XML serialization
        /// </summary>
        public Mmio16()
        {
        }
    }

    /// <summary>
    /// 32-bit register
    /// </summary>
    [XmlRoot("Mmio_32")]
    public class Mmio32 : Mmio
    {
        /// <summary>
        /// Default constructor required by XML serialization
        /// </summary>
        public Mmio32()
        {
        }

        /// <summary>
        /// Custom constructor used by chucker
        /// </summary>
        /// <param name="address">register address</param>
        /// <param name="value">value read</param>
        /// <param name="name">register name</param>
        /// <param name="packageNumber">optional package number</param>
        /// <param name="errorMessage">optional error message</param>
        public Mmio32(ulong address, uint value, string name, uint? packageNumber = null, string errorMessage = null)
            : base(address, value, name, packageNumber, errorMessage)
        {
        }
    }

    /// <summary>
    /// 64-bit register
    /// </summary>
    [XmlRoot("Mmio_64")]
    public class Mmio64 : Mmio
    {
        /// <summary>
        /// Default constructor required by XML serialization
        /// </summary>
        public Mmio64()
        {
        }

        /// <summary>
        /// Custom constructor used by chucker
        /// </summary>
        /// <param name="address">register address</param>
        /// <param name="value">value read</param>
        /// <param name="name">register name</param>
        /// <param name="packageNumber">optional package number (or VT-d region index)</param>
        /// <param name="errorMessage">optional error message</param>
        public Mmio64(ulong address, ulong value, string name, uint? packageNumber = null, string errorMessage = null)
            : base(address, value, name, packageNumber, errorMessage)
        {
        }
    }
}

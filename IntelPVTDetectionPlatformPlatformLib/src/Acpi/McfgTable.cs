/*
 * Models the MCFG table, whose base-address allocation structures start at byte 44 and are 16
 * bytes each, and turns them into AddressAllocationStruct objects. AllocStructsRaw copies the
 * region from byte 44 up to the length in the header. NumAllocStrucs divides that region by 16,
 * and GetAllocStructs slices each 16-byte entry out of RawBytes. AddSimulatedAttribute decides
 * whether the XML writer adds a notSimulated attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("AcpiTable")]
    public class McfgTable : AcpiTable
    {
        private const string THIS_MODULE = "McfgTable";

        protected const int ACPI_STRUCT_OFFSET_BASEADDRALLOCSTRUCTS = 44;

        protected const int ACPI_STRUCT_OFFSET_RESERVED = 36;

        /// <summary>
        /// Both the simulated flag and the table name are set here, so every constructor ends in
        /// the same state apart from the flag.
        /// </summary>
        private void Init(bool simulated)
        {
            AddSimulatedAttribute = simulated;
            TableName = "MCFG";
        }

        public McfgTable()
        {
            Init(false);
        }

        public McfgTable(byte[] raw) : base(raw)
        {
            Init(false);
        }

        /// <summary>
        /// Lets a caller mark bytes that were not read from hardware, which suppresses the
        /// notSimulated attribute.
        /// </summary>
        public McfgTable(byte[] raw, bool simulated) : base(raw)
        {
            Init(simulated);
        }

        /// <summary>
        /// Gets the raw allocation structs.
        /// </summary>
        /// <value>The raw alloc structs.</value>
        public byte[] AllocStructsRaw
        {
            get
            {
                // Calculate the number of bytes used by the allocation structs using the offset of the first one
                // and the length of the entire table.
                int allocStructBytes = (int)Length - ACPI_STRUCT_OFFSET_BASEADDRALLOCSTRUCTS;
                var raw = new byte[allocStructBytes];

                Array.ConstrainedCopy(RawBytes, ACPI_STRUCT_OFFSET_BASEADDRALLOCSTRUCTS, raw, 0, allocStructBytes);
                return raw;
            }
        }

        /// <summary>
        /// Gets the alloc structs.
        /// </summary>
        public IList<AddressAllocationStruct> GetAllocStructs()
        {
            IList<AddressAllocationStruct> structs =
            new List<AddressAllocationStruct>(NumAllocStrucs);
            // NumAllocStrucs is re-evaluated on each loop test, and each evaluation copies the raw
            // region again. With Length 76 the loop runs twice, reading bytes 44–59 and then
            // 60–75.
            for (int index = 0; index < NumAllocStrucs; ++index)
            {
                var rawStructData = new byte[16];
                Array.ConstrainedCopy(RawBytes, (index * 16) + ACPI_STRUCT_OFFSET_BASEADDRALLOCSTRUCTS,
                                      rawStructData, 0, 16);
                var addrAllocStruct = new AddressAllocationStruct(rawStructData);
                structs.Add(addrAllocStruct);
            }
            return structs;
        }

        /// <summary>
        /// Gets the NumAllocStrucs.
        /// </summary>
        /// <value>The num alloc strucs.</value>
        public int NumAllocStrucs
        {
            get
            {
                // Less than one full 16-byte entry is logged and thrown as
                // ArgumentOutOfRangeException. Trailing bytes beyond a multiple of 16 are dropped
                // by the integer division, so 40 bytes give 2 structures.
                if (AllocStructsRaw.Length < 16)
                {
                    string errMsg =
                        string.Format("Size of Allocation Structs ({0})is less than the required size ({1}).",
                                      AllocStructsRaw.Length, 16);
                    Logger.Write(errMsg, THIS_MODULE, 1);
                    throw new ArgumentOutOfRangeException(errMsg);
                }
                return AllocStructsRaw.Length / 16;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [add simulated attribute].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [add simulated attribute]; otherwise, <c>false</c>.
        /// </value>
        public bool AddSimulatedAttribute { get; set; }
        
        /// <summary>
        /// Writes the custom attributes.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void WriteCustomAttributes(XmlWriter writer)
        {
            // The attribute is written only for tables not marked as simulated; simulated tables
            // get no extra attribute.
            if (!AddSimulatedAttribute)
                writer.WriteAttributeString("notSimulated", "Read from hardware, needed for PCI Config");
        }

        public UInt64 Reserved
        {
            get
            {
                // Reads the 8 bytes at 36–43, between the standard header and the first allocation
                // structure; the guard asks for 45 bytes.
                if (RawBytes == null || RawBytes.Length < ACPI_STRUCT_OFFSET_BASEADDRALLOCSTRUCTS + 1)
                {
                    return 0;
                }

                return BitConverter.ToUInt64(RawBytes, ACPI_STRUCT_OFFSET_RESERVED);
            }
        }
    }
}

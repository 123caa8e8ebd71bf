/*
 * Declares the nested enums and structs that mirror the firmware tables and the registry resource
 * lists parsed elsewhere in VTd. Fixed-region structs are filled by Marshal.PtrToStructure, so
 * their field order and sizes must match the table bytes. Container structs pair those headers
 * with raw bytes, parsed device scopes and, for DRHDs, register values. ANDD types are classes
 * filled by hand, because their layout varies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;

namespace Intel.PVT.Detection
{
    public partial class VTd
    {
        /// <summary>
        /// Interrupt-controller entry types found in the MADT. GetMADT keeps only IOAPIC (1)
        /// entries and steps over the rest by length.
        /// </summary>
        public enum APICType : byte
        {
            ProcessorLocalAPIC = 0,
            IOAPIC = 1,
            InterruptSourceOverride = 2,
            NMI = 3,
            LocalAPICNMI = 4,
            LocalAPICAddressOverride = 5,
            IOSAPIC = 6,
            LocalSAPIC = 7,
            PlatformInterruptSources = 8,
            ProcessorLocalx2APIC = 9,
            Localx2APICNMI = 10
        }

        // Device Scope Types
        public enum DeviceType : byte
        {
            /// <summary>
            /// Device scope types read from the first byte of each scope entry. Values outside 1 to
            /// 5 are still cast and stored.
            /// </summary>
            PCIEndPoint = 1,
            PCISubHierachy = 2,
            IOAPIC = 3,
            MSIcapableHPET = 4,
            ANDD = 5
        }

        /// <summary>
        /// Offsets from a DRHD register base. GetDrhdRegisters reads the 64-bit capability register
        /// at base + 8 and never reads the version register.
        /// </summary>
        public enum DRHD_REGISTER_OFFSET : uint
        {
            VersionRegister = 0x00,
            CapabilitiesRegister = 0x08
        }
        
        // All members were derived from the documents:
        // Intel® Virtualization Technology for Directed I/O (Intel® VT-D) , Revision: 2.2  May 2013
        // iPVT12-Low Level DES Support for VT-d (8_18)
        // All members are the names from the documents converted to camelCase from underscore
        
        /*
         typedef struct _DMAR_Fixed_Region {
            byte Signature[4];
            uint Length;
            byte Revision;
            byte Checksum;
            byte OEMId[6];
            byte OEM_Table_ID[8];
            uint OEM_Revision;
            uint Creator_ID;
            uint Creator_Revision;
            byte Host_Address_Width;
            byte Flags;
            byte Reserved[10];
            _DMAR_Remapping_Struct DMARRemappingStruct[1];
        } DMAR, *PDMAR;*/

        // The offset of each field can be read from the table values supplied by 
        // spec.  Below are the values.
        /*
            
            Bytes  Field                       Add Value       Notes
            0-3     Signature                   FFFFE000
            4-7     Length
            8       Revision
            9       Checksum
            10-15   OEMID                                       Not used
            16-23   OEM TableID                                 Not used
            24-27   OEM Revision                                Not used
            28-31   Creator ID                                  Not used
            32-35   Creator Revision                            Not used
            36      Host Address Width          FFFFE124
            37      Flag                        FFFFE125
            38-47   Reserved                    FFFFE126
            48      DRHD                        FFFFE130        Offset to first DRHD
                                                                Others are dynamic.
        */

        public struct DMAR
        {
            /// <summary>
            /// Because DMAR is a struct, copies share these list objects. VTd keeps one copy in
            /// _dmar and fills and clears the lists in place.
            /// </summary>
            internal byte[] RawData;
            internal DMAR_FIXED_REGION Header;
            internal List<DRHD> DRHDs;
            internal List<RMRR> RMRRs;
            internal List<ATSR> ATSRs;
            internal List<RHSA> RHSAs;
            internal List<ANDD> ANDDs;
        };

        //Use .net enum, problem with not being able to have negaitve value in C code
        public enum RESOURCE_INTERFACE_TYPE
        {
            /// <summary>
            /// Starting at -1 makes the following members 0, 1, 2 and so on in order.
            /// BuildPapiResourceList casts the raw 32-bit value directly, so unknown values are
            /// kept as plain numbers.
            /// </summary>
            InterfaceTypeUndefined = -1,
            Internal,
            Isa,
            Eisa,
            MicroChannel,
            TurboChannel,
            PCIBus,
            VMEBus,
            NuBus,
            PCMCIABus,
            CBus,
            MPIBus,
            MPSABus,
            ProcessorInternal,
            InternalPowerBus,
            PNPISABus,
            PNPBus,
            Vmcs,
            MaximumInterfaceType
        }

        public struct RESOURCE_LIST
        {
            /// <summary>
            /// Count is the 32-bit count read from the registry bytes, and Resources holds that
            /// many decoded descriptors. Both are empty when decoding failed.
            /// </summary>
            public uint Count;
            //KAsserts if pointer to array, odd bug, used list to work around this issue.
            public List<FULL_RESOURCE_DESCRIPTOR> Resources;
        }

        public struct FULL_RESOURCE_DESCRIPTOR
        {
            public RESOURCE_INTERFACE_TYPE InterfaceType;
            public uint BusNumber;
            public PARTIAL_RESOURCE_LIST PartialResources;
        }

        public struct PARTIAL_RESOURCE_LIST
        {
            public ushort Version;
            public ushort Revision;
            /// <summary>
            /// Number of partial descriptors that follow, as read from the data.
            /// BuildPapiResourceList reads exactly this many.
            /// </summary>
            public uint Count;
            public List<PARTIAL_RESOURCE_DESCRIPTOR> PartialDescriptors;
        }

        public struct PARTIAL_RESOURCE_DESCRIPTOR
        {
            /// <summary>
            /// Every partial descriptor takes 16 bytes: type, share disposition, 16-bit flags, then
            /// the raw payload.
            /// </summary>
            public byte Type;
            public byte ShareDisposition;
            public ushort Flags;

            //Since everything is beyond 2 uints, going to just move a chunk today anyway

            public byte[] Descriptor;
        }

        public struct DMAR_FIXED_REGION
        {
            /// <summary>
            /// There is no explicit StructLayout, yet default sequential layout still gives 48
            /// bytes, because every field already falls on its natural boundary.
            /// </summary>
            public readonly uint Signature;
            public readonly uint Length;
            public readonly byte Revision;
            public readonly byte CheckSum;

            /// <summary>
            /// Six bytes, so OemTableId starts at offset 16.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] OemId;

            public readonly ulong OemTableId;
            public readonly uint OemRevision;
            public readonly uint CreatorId;
            public readonly uint CreatorRevision;
            /// <summary>
            /// The stored width is one less than the real width; DmarHostAddressWidth adds the one
            /// back.
            /// </summary>
            public byte HostAddressWidth;
            public byte Flags;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] Reserved;
        }

        // Size and Layout of the APIC HEADER Nodes
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct MADT_HEADER
        {
            /// <summary>
            /// Pack = 1 makes this 44 bytes, which is where GetMADT starts reading entries.
            /// </summary>
            public uint Signature;
            public uint Length;
            public Byte Revision;
            public Byte CheckSum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            private readonly Byte[] OemId;
            public readonly UInt64 OemTableId;
            public readonly uint OemRevision;
            public readonly uint CreatorId;
            public readonly uint CreatorRevision;
            public readonly uint LocalAPICAddress;
            public readonly uint Flags;
        }

        /*
         *
         * Layout and size of the APIC Entries Found in the MADT_HEADER
         * All members were accurately described in the ACPI Specification Release version: 5.0 Revision B
         * Table 5-40 Interrupt Controller Structure Types  and Table 5-42. I/O APIC Structure 
         */

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MADT_IOAPIC
        {
            /// <summary>
            /// Twelve bytes with Pack = 1, matching the offsets GetMADT reads. GetMADT fills it
            /// field by field rather than marshalling it.
            /// </summary>
            public APICType Type;
            public byte Length;
            public byte IOAPIC_ID;
            public byte Reserved;
            public uint IOAPICAddress;
            public uint GlobalSystemInterruptBase;
        }

        public struct MADT
        {
            // Table 5-39 System Descriptor Table Header
            internal MADT_HEADER Header;
            // This includes only the APIC Entries
            // To access the MADT_IOAPIC, read the Type (sys APICType) so this array can be cast to the proper structure
            // Offset the pointer by the length
            internal byte[] rawAPICStructure;
            /// <summary>
            /// Keyed by IOAPIC ID. GetMADT throws on a duplicate ID instead of overwriting the
            /// entry.
            /// </summary>
            internal IDictionary<byte, MADT_IOAPIC> IOAPICs;
        }

        /*
         * Layout of the DRHD_Fixed_Region from page 114 Table 12 Table 12 DMA Remapping Hardware Unit Definition Structure
         * All fields in the DRHD_Fixed_Region were described in Intel® Virtualization Technology for Directed I/O (Intel® VT-D), Rev:2.2
         */

        public struct DRHD_FIXED_REGION
        {
            /// <summary>
            /// Sixteen bytes: two 16-bit fields, two bytes, a 16-bit segment, then the 64-bit
            /// register base at offset 8. Device scopes follow.
            /// </summary>
            private readonly ushort Type;
            private readonly ushort Length;
            public byte Flags;
            public byte Reserved;
            public readonly ushort SegmentNumber;
            public UInt64 RegisterBaseAddress;
        };

        public struct DEVICE_SCOPE
        {
            public DeviceType Type;
            /// <summary>
            /// Length covers the 6-byte entry header plus the path, so Path holds Length - 6 bytes.
            /// </summary>
            public byte Length;
            public ushort Reserved;
            public byte EnumerationID;
            public byte StartBusNumber;
            public byte[] Path;
            /// <summary>
            /// One BDF for each path hop, as built by GetPathBDFs; the last one is the device
            /// itself.
            /// </summary>
            public List<BdfEx> PathBDFs;
            /// <summary>
            /// Null when the enumerator has no device at the last BDF.
            /// </summary>
            public PciExDevice PciDevice;
        }

        public struct DRHD
        {
            public byte[] RawData;
            public DRHD_FIXED_REGION Header;
            public List<DEVICE_SCOPE> DeviceScopes;
            /// <summary>
            /// Holds the version entry, always 0, and the capability value read during parsing.
            /// </summary>
            public Dictionary<DRHD_REGISTER_OFFSET, UInt64> Registers;
        };

        /*** RMRR structure ***/
        public struct RMRR_FIXED_REGION
        {
            /// <summary>
            /// Twenty-four bytes. The 64-bit base and limit addresses sit at offsets 8 and 16.
            /// </summary>
            private readonly ushort Type;
            public ushort Length;
            public ushort Reserved;
            public readonly ushort SegmentNumber;
            public ulong ReservedMemRegionBaseAddress;
            public ulong ReservedMemRegionLimitAddress;
        };

        public struct RMRR
        {
            public byte[] RawData;
            public RMRR_FIXED_REGION Header;
            public List<DEVICE_SCOPE> DeviceScopes;
        };

        /*** ATSR structure ***/
        public struct ATSR_FIXED_REGION
        {
            /// <summary>
            /// Eight bytes, so ATSR device scopes start at offset 8.
            /// </summary>
            private readonly ushort Type;
            private readonly ushort Length;
            public readonly byte Flags;
            public byte Reserved;
            public readonly ushort SegmentNumber;
        };

        public struct ATSR
        {
            public byte[] RawData;
            public ATSR_FIXED_REGION Header;
            public List<DEVICE_SCOPE> DeviceScopes;
        }

        /*** RHSA structure ***/

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RHSA_FIXED_REGION
        {
            /// <summary>
            /// Pack = 1 keeps this at 20 bytes, instead of padding the end to 24, so it fits the
            /// structure's bytes.
            /// </summary>
            private readonly ushort Type;
            private readonly ushort Length;
            public uint Reserved;
            private readonly UInt64 Register_address;
            private readonly uint Proximity_domain;
        };

        public struct RHSA
        {
            public byte[] RawData;
            public RHSA_FIXED_REGION Header;
        }

        /*** ANDD structure ***/

        public class ANDD_FIXED_REGION
        {
            /// <summary>
            /// Filled field by field by GetAnddStructure and never marshalled. In the shorter
            /// layout the three reserved bytes stay 0.
            /// </summary>
            public UInt16 Type;
            public UInt16 Length;
            public byte Reserved1;
            public byte Reserved2;
            public byte Reserved3;
            public byte DeviceNumber;

            /// <summary>
            /// Equal the offsets at which GetAnddStructure starts the object name in the two
            /// layouts.
            /// </summary>
            public const int SIZE_VERSION2_POINT2 = 8;
            public const int SIZE_VERSION2_POINT0 = 4;

        }

        public class ANDD
        {
            public byte[] RawData;
            public ANDD_FIXED_REGION Header;
            public byte[] ACPIObjectName;
            /// <summary>
            /// Set by GetAnddStructure: true for the layout with reserved bytes, false for the
            /// shorter one.
            /// </summary>
            public bool isVersion2Point2Compliant;
        }

    }

}

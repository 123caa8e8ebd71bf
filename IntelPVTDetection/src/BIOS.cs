/*
 * Reads a PC's firmware tables and UEFI variables and turns each reading into a named check for
 * the detection engine. The Instance property creates one shared object; an internal constructor
 * can build separate ones. Construction stores the driver, platform and PCI Express configuration
 * objects and picks, once, which SMBIOS type 131 structure every later type 131 read uses. Most
 * properties fetch structures through DetectionEngine.SmbiosApi, read a byte, word, dword or qword
 * at a fixed offset, then mask or compare it. The ASF! checks walk the raw ACPI table's records
 * instead. The type 17 memory checks share cached flags that one validation pass fills on first
 * use, and the RMT checks query WMI or the service manager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Linq;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Resources;
using static Intel.PVT.Detection.TPM;
using Intel.PVT.Detection.Platform;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Driver.DriverLib;
using Microsoft.Win32;
using System.Security.Principal;

using System.Xml.XPath;
using System.ServiceProcess;
using System.Management;
using System.Text.RegularExpressions;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Sealed, with a private constructor behind Instance and an internal constructor that takes
    /// its dependencies. Each object built either way has its own type 131 index and its own type
    /// 17 cache, so two objects can report differently if SMBIOS data differs between their first
    /// reads.
    /// </summary>
    public sealed class BIOS
    {
        /// <summary>
        /// Members are numbered from zero in the order of the SMBIOS chassis type codes, so
        /// ChassisTypeString can cast the masked type 3 byte straight to this enum. For example,
        /// code 3 maps to Desktop and code 0x0A to Notebook. A code above the last member still
        /// casts, and its ToString gives the bare number instead of a name.
        /// </summary>
        enum ChassisType: int
        {
            InvalidType,
            Other,
            Unknown,
            Desktop,
            LowProfileDesktop,
            PizzaBox,
            MiniTower,
            Tower,
            Portable,
            Laptop,
            Notebook,
            HandHeld,
            DockingStation,
            AllInOne,
            SubNotebook,
            SpaceSaving,
            LunchBox,
            MainServerChassis,
            ExpansionChassis,
            SubChassis,
            BusExpansionChassis,
            PeripheralChassis,
            RAIDChassis,
            RackMountChassis,
            SealedCasePC,
            MultiSystemChassis,
            CompactPCI,
            AdvancedTCA,
            Blade,
            BladeEnclosure,
            Tablet,
            Convertible,
            Detachable
        }

        /// <summary>
        /// Numbering starts at 1, so each member's value equals the SMBIOS type 17 memory type
        /// code. ROM is 8 and EPROM is 12, which is the range IsValidRAM rejects. Further codes
        /// follow in order, for example DDR3 at 24 (0x18) and DDR4 at 26 (0x1A); the three Reserved
        /// members only hold the numbers 21 to 23.
        /// </summary>
        enum MemoryType: int
        {
            Other = 0x01,
            Unknown,
            DRAM,
            EDRAM,
            VRAM,
            SRAM,
            RAM,
            ROM,
            FLASH,
            EEPROM,
            FEPROM,
            EPROM,
            CDRAM,
            ThreeDRAM,
            SDRAM,
            SGRAM,
            RDRAM,
            DDR,
            DDR2,
            DDR2_FB_DIMM,
            Reserved,
            Reserved2,
            Reserved3,
            DDR3,
            FBD2,
            DDR4,
            LPDDR,
            LPDDR2,
            LPDDR3,
            LPDDR4
        }

        /// <summary>
        /// Lock object used only by the double-checked creation in Instance; being static, it
        /// guards the single shared object across all threads.
        /// </summary>
        private static object syncRoot = new Object();
        private static BIOS _instance = null;
        private IPlatformLib _platformLib;
        private IDriverLibAPI _driverLib;
        private IPciExpressCfg _pciExCfg;
        /// <summary>
        /// Starts true, and ValidateSMBiosType17MemoryStruct sets it to true again at the start of
        /// every pass. It is cleared only when type 17 structures exist but none qualifies as RAM,
        /// so it stays true when there are no type 17 structures at all.
        /// </summary>
        private bool _type17RamDetected = true;
        /// <summary>
        /// Index into the list of type 131 structures that every type 131 property reads.
        /// Initialize sets it once through Get131Index, and it is not recomputed afterwards; 0 is
        /// both the default and a valid index.
        /// </summary>
        private int _vpro131Index;

        /// <summary>
        /// Category string passed to every Tracer and Logger.Write call in the class.
        /// </summary>
        private const string THIS_MODULE = "BIOS";

        // as defined in SMBios spec
        private const int TABLE0 = 0;
        private const int TABLE1 = 1;
        private const int TABLE2 = 2;
        private const int TABLE3 = 3;
        private const int TABLE4 = 4;
        private const int TABLE17 = 17;
        private const int TABLE22 = 22;
        private const int TABLE129 = 129;
        private const int TABLE130 = 130;
        private const int TABLE131 = 131;

        // Table 0 defines
        private const int TYPE0_BIOS_VERSION = 0x05;
        /// <summary>
        /// Major and minor sit at 0x14 and 0x15 and are read as raw bytes. Version (0x05), release
        /// (0x08) and vendor (0x04) instead hold one-based string numbers that GetTableString
        /// resolves against the strings that follow the structure.
        /// </summary>
        private const int TYPE0_BIOS_MAJOR = 0x14;
        private const int TYPE0_BIOS_MINOR = 0x15;
        private const int TYPE0_RELEASE = 0x08;

        //Type1 offset defines
        private const int TYPE1_UUID = 0x08;
        /// <summary>
        /// Grouped with the type 1 offsets but used only on type 0 structures; like
        /// TYPE1_MANUFACTURER it is offset 4, each within its own structure type.
        /// </summary>
        private const int TYPE0_BIOS_VENDOR = 0x4;
        private const int TYPE1_MANUFACTURER = 0x4;
        private const int TYPE1_PRODUCT_NAME = 0x5;
        private const int TYPE1_VERSION = 0x6;
        /// <summary>
        /// Offset 0x1A is the last byte of a 0x1B-byte type 1 structure, the length Type1Length
        /// expects from SMBIOS 2.4 on.
        /// </summary>
        private const int TYPE1_FAMILY = 0x1A;

        /// <summary>
        /// Offset of the length byte in every SMBIOS structure header. It has the same value as
        /// SMBIOS_TBL_LENGTH_OFFSET, and the getters use both names for the same byte.
        /// </summary>
        private const int TABLE_LENGTH = 0x01;

        // Table 2 defines
        private const int TYPE2_HANDLECOUNT = 0x0e;
        /// <summary>
        /// Type 2 string-number offsets, read by Type2Manufacturer and Type2Product from the first
        /// type 2 structure.
        /// </summary>
        private const int TYPE2_PROCESSOR_MANUFACTURER = 0x4;
        private const int TYPE2_PRODUCT = 0x5;

        // Table 3 defines
        private const int TYPE3_CHASSIS_TYPE = 0x5;

        // Table 4 defines
        private const int TYPE4_PROCESSOR_TYPE = 0x5;
        private const int TYPE4_FAMILY_STRUCTURE = 0x6;
        private const int TYPE4_PROCESSOR_MANUFACTURER = 0x07;
        /// <summary>
        /// Status byte checked by the type 4 tests. Bit 6 (TYPE4_SOCKET_POPULATED_BIT_OFFSET) must
        /// be set, and the low three bits (TYPE4_STATUS_BIT_FIELD_MASK) must equal 1. For example,
        /// 0x41 passes both tests, 0x40 fails the status test, 0x01 fails the socket test and 0x43
        /// fails on status 3.
        /// </summary>
        private const int TYPE4_PRESENT_AND_ENABLED = 0x18;
        private const int TYPE4_SOCKET_POPULATED_BIT_OFFSET = 6;
        private const int TYPE4_STATUS_BIT_FIELD_MASK = 0x07;
        /// <summary>
        /// Processor type value that Type4ProcessorType requires and that Type4SocketCount counts.
        /// </summary>
        private const byte TYPE4_CENTRAL_PROCESSOR_TYPE = 0x03;
        

        // Table 17 defines
        private const int TYPE17_PHYSICAL_ARRAY = 0x4;
        private const int TYPE17_MEMORY_ERROR = 0x6;
        private const int TYPE17_TOTAL_WIDTH = 0x8;
        private const int TYPE17_DATA_WIDTH = 0xa;
        /// <summary>
        /// The size at 0x0C is a two-byte word read with BitConverter.ToUInt16. The memory type at
        /// 0x12 is a code in MemoryType numbering. The serial number at 0x18 is a string number,
        /// where zero means the structure names no serial string.
        /// </summary>
        private const int TYPE17_OFFSET_MEMORY_SIZE = 0xc;
        private const int TYPE17_FORM_FACTOR = 0xe;
        private const int TYPE17_DEVICE_SET = 0xf;
        private const int TYPE17_DEVICE_LOCATOR = 0x10;
        private const int TYPE17_BANK_LOCATOR = 0x11;
        private const int TYPE17_MEMORY_TYPE = 0x12;
        private const int TYPE17_TYPE_DETAIL = 0x13;
        private const int TYPE17_SPEED = 0x15;
        private const int TYPE17_MANUFACTURER = 0x17;
        private const int TYPE17_SERIAL_NUMBER = 0x18;
        private const int TYPE17_ASSET_TAG = 0x19;
        private const int TYPE17_PART_NUMBER = 0x1a;
        private const int TYPE17_ATTRIBUTES = 0x1b;

        // Table 129 defines
        private const int TYPE129_DESCRIPTION_OFFSET = 0x04;
        /// <summary>
        /// The description and system ID bytes are string numbers that are passed back into
        /// GetTableString. Version and attributes are returned as raw bytes.
        /// </summary>
        private const int TYPE129_VERSION = 0x05;
        private const int TYPE129_SYSTEMID_OFFSET = 0x06;
        private const int TYPE129_ATTRIBUTES = 0x07;

        // Table 130 defines
        private const int TYPE130_AMTSIGNATURE = 0x04;
        /// <summary>
        /// Four signature characters occupy 0x04 to 0x07. Each flag after that is one byte, treated
        /// as set only when it equals exactly 1, while the extended data and OEM bytes get their
        /// own comparisons.
        /// </summary>
        private const int TYPE130_AMTSUPPORTED = 0x08;
        private const int TYPE130_AMTENABLED = 0x09;
        private const int TYPE130_IDERENABLED = 0x0A;
        private const int TYPE130_SOLENABLED = 0x0B;
        private const int TYPE130_NETWORKENABLED = 0x0C;
        private const int TYPE130_EXTENDEDDATA = 0x0D;
        private const int TYPE130_OEMCAPABILITIES1 = 0x0E;
        private const int TYPE130_OEMCAPABILITIES2 = 0x0F;
        private const int TYPE130_OEMCAPABILITIES3 = 0x10;
        private const int TYPE130_OEMCAPABILITIES4 = 0x11;

        // Table 131 defines
        private const int TYPE131_CPU_VPRO_CAP = 0x4;
        /// <summary>
        /// Several names share offsets: ICH and PCH both use 0x10, ME capability and ME SBA both
        /// use 0x18, and TPM and ME platform state both use 0x24. Properties that use either name
        /// of a pair therefore read the same bytes. The ME firmware words are laid out as minor at
        /// 0x1C, major at 0x1E, build at 0x20 and hotfix at 0x22.
        /// </summary>
        private const int TYPE131_MCH_VPRO_CAP = 0x8;
        private const int TYPE131_ICH_VPRO_CAP = 0x10;
        private const int TYPE131_ME_VPRO_CAP = 0x18;
        private const int TYPE131_ME_SBA_CAP = 0x18;
        private const int TYPE131_TPM_VPRO_CAP = 0x24;
        private const int TYPE131_NETWORK_VPRO = 0x28;
        private const int TYPE131_BIOS_VPRO_CAP = 0x34;
        private const int TYPE131_STRUCT_ID = 0x38;
        private const int TYPE131_PCH_VPRO_CAP = 0x10;
        private const int TYPE131_ME_PLATFORM_STATE_CAP = 0x24;
        private const int TYPE131_ME_FW_MAJOR_VERSION = 0x1E;
        private const int TYPE131_ME_FW_MINOR_VERSION = 0x1C;
        private const int TYPE131_ME_FW_BUILD_NUMBER = 0x20;
        private const int TYPE131_ME_FW_HOTFIX_NUMBER = 0x22;

        //CPU bit defines
        private const int CPU_VMX0_MASK = 0x00000001;
        /// <summary>
        /// Bits of the CPU capability dword at type 131 offset 0x04. Each CPU property tests one of
        /// these bits and reports true when the masked result is nonzero.
        /// </summary>
        private const int CPU_SMX_MASK = 0x00000002;
        private const int CPU_TXT_CAP_MASK = 0x00000004;
        private const int CPU_TXT_ENABLED_MASK = 0x00000008;
        private const int CPU_VMX_CAP_MASK = 0x00000010;
        private const int CPU_VMX1_MASK = 0x00000020;
        private const uint CPU_RESERVED_MASK = 0xFFFFFF00;

        /// <summary>
        /// Layout of a device-location qword in type 131: function in bits 0–2, device in bits 3–7,
        /// bus in bits 8–15 and PCI device ID in bits 16–31. For example, 0x123400FE gives function
        /// 6, device 31 (0xF8 &gt;&gt; 3), bus 0 and device ID 0x1234.
        /// </summary>
        private const ulong FUNC_MASK = 0x0000000000000007;
        private const ulong DEV_MASK = 0x00000000000000F8;
        private const ulong BUS_MASK = 0x000000000000FF00;
        private const ulong DEVID_MASK = 0x00000000FFFF0000;

        //MCH bit defines
        private const ulong MCH_VMX_CAP_MASK = 0x0000000000000010;
        private const ulong MCH_VMX1_MASK = 0x0000000000000020;
        /// <summary>
        /// The MCH VT-d and TXT bits occupy bits 32–35, above the 32-bit location and device ID
        /// fields. The MCH properties therefore read the whole qword at 0x08 rather than a dword.
        /// </summary>
        private const ulong MCH_VTD_CAP_MASK = 0x0000000100000000;
        private const ulong MCH_VTD_ENABLED_MASK = 0x0000000200000000;
        private const ulong MCH_TXT_CAP_MASK = 0x0000000400000000;
        private const ulong MCH_TXT_ENABLED_MASK = 0x0000000800000000;
        /// <summary>
        /// Masks applied to the ME qword at offset 0x18. ME_AT_ENROLLED_MASK is instead applied to
        /// the qword at 0x24 by Type131AntiTheftEnrolled, so it sharing bit 5 with
        /// ME_AMT_SBT_SUPPORT_MASK does not make the two properties read the same bit.
        /// </summary>
        private const ulong ME_ENABLED_MASK = 0x0000000000000001;
        private const ulong ME_AMT_PRO_SUPPORT_MASK = 0x0000000000000008;
        private const ulong ME_AMT_BASIC_SUPPORT_MASK = 0x0000000000000010;
        private const ulong ME_AMT_SBT_SUPPORT_MASK = 0x0000000000000020;
        private const ulong ME_AMT_L3_UPGRADE_SUPPORT_MASK = 0x0000000000000040;
        private const ulong ME_WOX_SUPPORT_MASK = 0x0000000000000400;
        private const ulong ME_AT_SUPPORT_MASK = 0x0000000000002000;
        private const ulong ME_KVM_SUPPORT_MASK = 0x0000000000004000;
        private const ulong ME_AT_ENROLLED_MASK = 0x0000000000000020;

        // BIOS bit defines
        private const ulong BIOS_VTX_MASK = 0x0000000000000001;
        /// <summary>
        /// Masks applied to the BIOS capability value at 0x34. Several names share a bit: 0x40
        /// serves SPI PDR, AT PBA and TDS measured boot, and 0x80 serves AT WWAN and TDS boot-setup
        /// lock. The properties using a shared bit give the same answer for a given table.
        /// </summary>
        private const ulong BIOS_VTD_MASK = 0x0000000000000002;
        private const ulong BIOS_TXT_MASK = 0x0000000000000004;
        private const ulong BIOS_TPM_MASK = 0x0000000000000008;
        private const ulong BIOS_ME_MASK = 0x0000000000000010;
        private const ulong BIOS_VTX2_MASK = 0x0000000000000020;
        private const ulong BIOS_SPI_PDR_MASK = 0x0000000000000040;
        private const ulong BIOS_AT_PBA_SUPPORT = 0x0000000000000040;
        private const ulong BIOS_AT_WWAN_SUPPORT = 0x0000000000000080;
        private const ulong BIOS_TDS_MEASUREDBOOT_SUPPORT = 0x0000000000000040;
        private const ulong BIOS_TDS_BOOTSETUPLOCK_SUPPORT = 0x0000000000000080;
        private const ulong BIOS_TDS_CHASSISINTRUSIONDETECTION_SUPPORT = 0x0000000000000100;

        // TPM bit defines
        private const ulong TPM_STATE_MASK = 0x0000000000000002;
        /// <summary>
        /// The version masks select bits 16–23 and 24–31 of the TPM dword at 0x24. The checks
        /// compare the masked value unshifted, so 0x10000 means major version 1 and 0x2000000 means
        /// minor version 2.
        /// </summary>
        private const ulong TPM_MAJOR_VER_MASK = 0x0000000000FF0000;
        private const ulong TPM_MINOR_VER_MASK = 0x00000000FF000000;
        private const ulong ME_AT_ENROLLMENT_RESERVE_MASK = 0x00000000000000DF;

        // defines for Table 3 - chassis types, 0x05 (use MASK to remove top bit)
        private const int BIOS_CHASSIS_TYPE_MASK = 0x7F;

        // Firmware Revision Data
        private const int BIOS_FW_MAJOR_VER_OFFSET = 0x06;
        private const int BIOS_FW_MINOR_VER_OFFSET = 0x04;
        private const int BIOS_FW_HOTFIX_VER_OFFSET = 0x0A;

        // AMT keydata defines
        private const int BIOS_KEY_BUFFER = 1054;

        // General defines
        private const int SMBIOS_TBL_LENGTH_OFFSET = 0x01;

        // PCI ExpressCfg defines
        private const int PCI_DEVID_OFFSET = 0x02;

        // ASF! ACPI table defines
        private const uint ASF_OFFSET_FIRST_RECORD = 0x24;
        /// <summary>
        /// Dword at offset 4 of the ACPI header holds the whole table length, which bounds the
        /// record walk. Records start at 0x24, immediately after the 36-byte standard ACPI header.
        /// </summary>
        private const int ASF_LENGTH_OFFSET = 0x04;

        /// <summary>
        /// Offsets counted from the start of one record. The record's length word is at 2, the
        /// entry count (or the remote-control byte of an RMCP record) is at 4, the per-entry length
        /// is at 5 and the first entry is at 8.
        /// </summary>
        private const uint ASF_INFO_RECORD_LENGTH_OFFSET = 0x02;
        private const uint ASF_INFO_RECORD_NUMBERALERTS_OFFSET = 0x04;
        private const uint ASF_INFO_RECORD_REMOTECONTROL_OFFSET = 0x04;
        private const uint ASF_INFO_RECORD_ELEMENT_LENGTH_OFFSET = 0x05;
        private const uint ASF_INFO_RECORD_FIRST_ELEMENT_OFFSET =  0x08;

        /// <summary>
        /// Within one remote-control entry, VerifyRctlValues pairs the function byte at 0 with the
        /// data value byte at 3.
        /// </summary>
        private const uint ASF_CONTROL_DATA_FUNCTION_OFFSET = 0x00;
        private const uint ASF_CONTROL_DATA_DATAVALUE_OFFSET = 0x03;

        /// <summary>
        /// The low seven bits of a record's first byte give its type, and bit 7 flags the table's
        /// last record. For example, 0x82 is an RCTL record that is also the last one, and 0x03 is
        /// an RMCP record with more records after it.
        /// </summary>
        private const uint RECORD_TYPE_RCTL = 0x02;
        private const uint RECORD_TYPE_RMCP = 0x03;
        private const uint RECORD_TYPE_MASK = 0x7F;
        private const uint RECORD_TYPE_LAST_RECORD = 0x80;

        /// <summary>
        /// Bit 5 of the byte at offset 4 of the RMCP record; VerifyKeyboardLock requires it to be
        /// set.
        /// </summary>
        private const uint KEYBOARD_LOCK_MASK = 0x0000000000000020;

        /// <summary>
        /// Results cached by ValidateSMBiosType17MemoryStruct. _type17StructValidityChecked is set
        /// at the very start of that pass, so the pass runs once per object and the four type 17
        /// properties return these stored values afterwards without rereading SMBIOS.
        /// </summary>
        private bool _type17StructValidityChecked, _type17SerialNumbersFound, _type17SerialNumbersUnique, _type17TablesPresent;

        #region Initializers
        /// <summary>
        /// Get singleton instance of this BIOS class.
        /// </summary>
        public static BIOS Instance
        {
            // Double-checked creation. The outer test skips the lock once the object exists, and
            // the inner test stops two threads that both saw null from each building an object.
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new BIOS();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Takes the driver and platform libraries from DetectionLibFactory and the PCI Express
        /// configuration from DetectionEngine. DetectionEngine.SmbiosApi must already be usable
        /// here, because Initialize reads the type 131 structures while the object is being built.
        /// </summary>
        private BIOS()
        {
            using (new Tracer(THIS_MODULE))
            {
                IDriverLibAPI driverlib = DetectionLibFactory.GetPvtDriverLib();
                IPciExpressCfg pciexcfg = DetectionEngine.PciExpressCfg;
                Initialize(driverlib, DetectionLibFactory.GetPlatformLib(), pciexcfg);
            }
        }

        /// <summary>
        /// Builds an object with caller-supplied dependencies, outside the shared Instance. SMBIOS,
        /// ACPI and PowerShell data still come from DetectionEngine and the static helpers, not
        /// from the arguments.
        /// </summary>
        internal BIOS(IDriverLibAPI driver, IPlatformLib platform, IPciExpressCfg cfg)
        {
            using (new Tracer(THIS_MODULE))
            {
                Initialize(driver, platform, cfg);
            }
        }

        /// <summary>
        /// Shared by both constructors. Get131Index reads only DetectionEngine.SmbiosApi, so
        /// setting _pciExCfg after it does not affect the chosen index; _pciExCfg must be set
        /// before any DevId property calls CheckDevId.
        /// </summary>
        private void Initialize(IDriverLibAPI driver, IPlatformLib platform, IPciExpressCfg cfg)
        {
            _driverLib = driver;
            _platformLib = platform;
            _vpro131Index = Get131Index();
            _pciExCfg = cfg;   
        }
        #endregion

        #region Properties

        [PvtAttribute("/BIOS/ASF/RCTLValid", "Verifies the values in the ASF! table")]
        public bool AsfRctl
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    byte[] asftable;
                    try
                    {
                        // Uses only the first ASF! entry returned. Any failure, including an empty
                        // result whose first element cannot be taken, is logged and rethrown as
                        // DetectionException, so the check reports a detection error instead of
                        // returning false.
                        asftable = DetectionEngine.AcpiRegistryApi.GetTable("ASF!")[0].RawBytes;
                    }
                    catch (Exception e)
                    {
                        Logger.Write(string.Format("ACPI table size not found - TableName = {0}, Error: {1}", "ASF!", e.Message), THIS_MODULE, 1);
                        throw new DetectionException("Failed to get ASF! ACPI table");
                    }
                    // Exceptions raised while parsing the bytes are outside the try block and
                    // propagate unchanged to the caller.
                    return VerifyRctlValues(asftable);
                }
            }
        }

        [PvtAttribute("/BIOS/ASF/KeyboardLock", "Reads the ACPI ASF! table and verifies the Keyboard Lock value is set")]
        public bool AsfKeyboardLock
        {
            get
            {
                using(new Tracer(THIS_MODULE))
                {
                    byte[] asftable;
                    try
                    {
                        // Same lookup and failure handling as AsfRctl, so both ASF checks fail the
                        // same way when the table cannot be read.
                        asftable = DetectionEngine.AcpiRegistryApi.GetTable("ASF!")[0].RawBytes;
                    }
                    catch (Exception e)
                    {
                        Logger.Write(string.Format("ACPI table size not found - TableName = {0}, Error: {1}", "ASF!", e.Message), THIS_MODULE, 1);
                        throw new DetectionException("Failed to get ASF! ACPI table");
                    }
                    return VerifyKeyboardLock(asftable);
                }
            }
        }

        /// <summary>
        /// Get SMBIOS Version
        /// This is actually a string that represent SMBios version. DMI Spec version is diffrent 
        /// than SMBios Spec version.  This info can't be retrieved from BIOS because BIOS supports 
        /// fuctionality in bulks not specific functionality like this.
        /// </summary>
        [PvtAttribute("/BIOS/SmbiosVersion", "Get the SMBIOS version")]
        public string SmbiosVersion
        {
            get
            {
                // Formats both bytes in decimal with a dot between them, so major 3 and minor 2
                // give "3.2", and minor 10 gives "3.10" rather than a fraction.
                byte major = DetectionEngine.SmbiosApi.GetSMBIOSMajorVersion();
                byte minor = DetectionEngine.SmbiosApi.GetSMBIOSMinorVersion();
                return String.Format("{0}.{1}", major, minor);
            }
        }

        /// <summary>
        /// Check Type0 exist in SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type0/Present", "Verify there is at least 1 Type0 table")]
        public bool Type0
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Counts type 0 structures only; zero structures gives false rather than an
                    // exception, unlike the Type4 check.
                    return (DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE0).Count > 0);
                }
            }
        }
        /// <summary>
        /// UEFI Firmware variable Secure Boot Status
        /// </summary>
        [PvtAttribute("/BIOS/SecureBootStatus", "Returns the value of the UEFI firmware SecureBoot variable")]
        public ulong SecureBootStatus
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Runs Get-SecureBootUEFI and keeps only the Bytes property. UInt64.Parse
                        // succeeds only when the output is a single integer, which holds for a
                        // one-byte variable such as 1 or 0; any other output lands in the catch
                        // below.
                        string uefiVarVal = PowershellUtil.InvokePowershellScript(GetUefiPowershellQuery("SecureBoot"));

                        if (String.IsNullOrEmpty(uefiVarVal))
                        {
                            // Turns empty output into an exception so that it takes the same
                            // failure path as a PowerShell error or unparsable text.
                            throw new Exception();
                        }
                        return UInt64.Parse(uefiVarVal);
                    }
                    catch (Exception)
                    {
                        // Every failure becomes TestFailureException, so the check fails instead
                        // of raising a detection error. The caught message is not included here,
                        // while SetupModeStatus appends it.
                        throw new TestFailureException("UEFI Firmware variable query failed. UEFI is not supported on this system.");
                    }
                }
            }
        }
        /// <summary>
        /// UEFI Firmware variable Setup Mode Status
        /// </summary>
        [PvtAttribute("/BIOS/SetupModeStatus", "Returns the value of the UEFI firmware SetupMode variable")]
        public ulong SetupModeStatus
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Same query and parsing as SecureBootStatus, for the SetupMode variable.
                        string uefiVarVal = PowershellUtil.InvokePowershellScript(GetUefiPowershellQuery("SetupMode"));

                        if (String.IsNullOrEmpty(uefiVarVal))
                        {
                            throw new Exception();
                        }
                        return UInt64.Parse(uefiVarVal);
                    }
                    catch (Exception e)
                    {
                        // Appends the caught message, so a parse error or a PowerShell error text
                        // appears after the fixed failure sentence.
                        throw new TestFailureException("UEFI Firmware variable query failed. UEFI is not supported on this system. " + e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Check Type1 exist in SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type1/Present", "Verify there is at least 1 Type1 table")]
        public bool Type1
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Presence checks like this one only count structures of the type; they do not
                    // look at lengths or contents.
                    return (DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE1).Count > 0);
                }
            }
        }

        /// <summary>
        /// Check Type2 exist in SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type2/Present", "Verify there is at least 1 Type2 table")]
        public bool Type2
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE2).Count > 0);
                }
            }
        }

        /// <summary>
        /// Check Type3 exist in SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type3/Present", "Verify there is at least 1 Type3 table")]
        public bool Type3
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE3).Count > 0);
                }
            }
        }
        /// <summary>
        /// The ChassisType property gets a string representing Chassis type from the ChassisType enum. This method 
        /// retrieving type 3 record which has the chassis type information from Smbios tables 
        /// and parsing the string from ChassisType enum.
        /// </summary>
        [PvtAttribute("/BIOS/Type3/ChassisType", "Returns the Chassis type; Covertible, Detachable, etc")]
        public string ChassisTypeString
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Checks the count first so that a system with no type 3 structure returns
                        // "Unknown" without an exception. Only the first type 3 structure is read.
                        if ((DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE3).Count) > 0)
                        {
                            // Bit 7 of the chassis byte is a separate flag, so masking with 0x7F
                            // leaves the type code. For example, 0x8A becomes 0x0A, which is
                            // Notebook, and 0x03 stays Desktop.
                            ChassisType type = (ChassisType)(DetectionEngine.SmbiosApi.GetTableByte ((int)TABLE3, 0, TYPE3_CHASSIS_TYPE) & BIOS_CHASSIS_TYPE_MASK);
                            return  type.ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Write(string.Format("Exception: Unable to get the chassis type. {0}", e.Message), THIS_MODULE, 1);
                    }
                    // Reached both when there is no type 3 structure and when reading one threw.
                    // Callers cannot tell either case from a table whose code is really Unknown
                    // (2).
                    return "Unknown" ;
                }
            }
        }


        /// <summary>
        /// Check Type4 exist in SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type4/Present", "Verify there is at least 1 Type4 table")]
        public bool Type4
        {
            get
            {
                int maxTables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE4).Count;

                // Unlike the other presence checks, zero type 4 structures raises
                // TestFailureException carrying the count instead of returning false.
                if (maxTables > 0)
                {
                    return true;
                }
                else
                {
                    throw new TestFailureException(String.Format("Number of type 4 tables={0}, Must be greater than zero to pass.", maxTables));
                }
            }
        }


        /// <summary>
        /// Returns True if all type 4 tables mach the expected length for the SMBIOS version
        /// </summary>
        [PvtAttribute("/BIOS/Type4/LengthValid", "Return true if if all type 4 tables mach the expected length for the SMBIOS version")]
        public bool Type4LengthValid
        {
            get
            {
                try
                {
                    List<byte[]> type4Table = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE4);
                    byte majorVersion = DetectionEngine.SmbiosApi.GetSMBIOSMajorVersion();
                    byte minorVersion = DetectionEngine.SmbiosApi.GetSMBIOSMinorVersion();

                    // An empty type 4 list fails with TestFailureException before any version
                    // test, so the catch below passes that same failure on.
                    int maxTables = type4Table.Count;
                    if (maxTables == 0)
                    {
                        throw new TestFailureException(String.Format("Number of type 4 tables={0}, Must be greater than zero to pass.", maxTables));
                    }

                    foreach (byte[] tbl in type4Table)
                    {
                        // Rules applied to each structure, with tbl[1] as its length byte. A major
                        // version below 2 always fails; 2.0 needs exactly 0x1A; 2.1 and later 2.x
                        // need at least 0x20; 3.0 and above need exactly 0x30. For example, SMBIOS
                        // 2.7 with length 0x2A passes while 3.2 with 0x2A fails. The version test
                        // does not depend on the structure, so a major version below 2 ends the
                        // loop on the first one.
                        if (majorVersion < 2)
                        {
                            Logger.Write(string.Format("Type4LengthValid SMBIOS unknown version, V{0}.{1}", majorVersion, minorVersion), THIS_MODULE, 1);
                            return false;
                        }
                        else if (((majorVersion == 2) && (((minorVersion == 0) && (tbl[1] == 0x1A)) || ((minorVersion > 0) && (tbl[1] >= 0x20)))) ||
                            ((majorVersion > 2) && (tbl[1] == 0x30)))
                        {
                            // SMBIOS 2.0 or greater, with expected lengths
                            continue;
                        }
                        else
                        {
                            // The first structure whose length does not fit ends the loop with
                            // false, and later structures are not examined.
                            Logger.Write(string.Format("Type4LengthValid mismatch, SMBIOS V{0}.{1}, length = {2:X}", majorVersion, minorVersion, tbl[1]), THIS_MODULE, 1);
                            return false;
                        }
                    }
                    return true;
                }
                catch (TestFailureException e)
                {
                    // TestFailureException keeps its category and message. Every other error, such
                    // as an index past the end of a short structure, becomes DetectionException.
                    throw new TestFailureException(e.Message);
                }
                catch (Exception e)
                {
                    throw new DetectionException("Type4LengthValid exception, e = " + e.Message);
                }
            }
        }


        /// <summary>
        /// Returns True if all type 4 table Processor Manufacturer strings contain 'intel'
        /// </summary>
        [PvtAttribute("/BIOS/Type4/ProcessorManufacturerValid", "Return true all Type 4 table Processor Manufacturer strings contain 'intel'")]
        public bool Type4ProcessorManufacturer
        {
            get
            {
                try
                {
                    List<byte[]> type4Table = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE4);
                    int count = type4Table.Count;
                    int foundActiveTypeFourCount = 0;

                    for (int i = 0; i < count; i++)
                    {
                        // Status byte at 0x18 of structure i; the two tests below decide whether
                        // this processor takes part in the check at all.
                        byte statusbit = DetectionEngine.SmbiosApi.GetTableByte(TABLE4, i, TYPE4_PRESENT_AND_ENABLED);//0x18
                        bool socketPopulated = ((statusbit & (1 << TYPE4_SOCKET_POPULATED_BIT_OFFSET)) == (1 << TYPE4_SOCKET_POPULATED_BIT_OFFSET));
                        bool numberlessOrUnconfiguredCentralProcessor = ((statusbit & TYPE4_STATUS_BIT_FIELD_MASK) == 1);//See Smbios Table 4 reference for details

                        // Structures for empty sockets, or for processors whose status is not 1,
                        // are skipped, so they neither pass nor fail the check.
                        if (socketPopulated && numberlessOrUnconfiguredCentralProcessor)//Only test entries that are 1 = populated and 0/1 = numberless or unconfigured
                        {
                            // Resolves the string whose number sits at offset 7 of structure i.
                            // Passing i as the structure index keeps the string lookup on the same
                            // structure as the status byte.
                            string manf = DetectionEngine.SmbiosApi.GetTableString(TABLE4, i, (type4Table[i])[1] + 1, type4Table[i][TYPE4_PROCESSOR_MANUFACTURER]);

                            if (manf == null)
                            {
                                Logger.Write(string.Format("Type4ProcessorManufacturer returned null"), THIS_MODULE, 1);
                                return false;
                            }
                            // Trimmed, lower-cased substring match, so the expected word in any
                            // case anywhere in the string passes. The first qualifying processor
                            // without it ends the check with false, skipping the rest.
                            if (manf.Trim().ToLower().Contains("intel") == false)
                            {
                                Logger.Write(string.Format("Type4ProcessorManufacturer invalid name found, name = {0}", manf), THIS_MODULE, 1);
                                return false;
                            }
                            else
                            {
                                foundActiveTypeFourCount++;
                            }
                        }
                    }
                    // At least one qualifying processor is required. When every structure is
                    // skipped, the result is a TestFailureException, not true.
                    if (foundActiveTypeFourCount > 0)
                    {
                        return true;
                    }
                    else
                    {
                        throw new TestFailureException(String.Format("No Type 4 tables for populated and enabled processors were detected"));
                    }
                }
                catch (TestFailureException e)
                {
                    throw new TestFailureException(e.Message);
                }
                catch (Exception e)
                {
                    throw new DetectionException("Type4ProcessorManufacturer exception, e = " + e.Message);
                }
            }
        }

        /// <summary>
        /// Returns the byte value from type 4 offset 5h (Processor Type)if all the type 4 tables contain the same value, else throws a DetectionException
        /// </summary>
        [PvtAttribute("/BIOS/Type4/ProcessorType", "Returns the ProcessorType value for all Type 4 tables")]
        public ulong Type4ProcessorType
        {
            get
            {
                List<byte[]> type4Table = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE4);
                int count = type4Table.Count;
                int foundActiveTypeFourCount = 0;

                for (int i = 0; i < count; i++)
                {
                    byte statusbit = DetectionEngine.SmbiosApi.GetTableByte(TABLE4, i, TYPE4_PRESENT_AND_ENABLED);
                    bool socketPopulated = ((statusbit & (1 << TYPE4_SOCKET_POPULATED_BIT_OFFSET)) == (1 << TYPE4_SOCKET_POPULATED_BIT_OFFSET));
                    bool numberlessOrUnconfiguredCentralProcessor = ((statusbit & TYPE4_STATUS_BIT_FIELD_MASK) == 1);//See Smbios Table 4 reference for details

                    if (socketPopulated && numberlessOrUnconfiguredCentralProcessor)                    {

                        byte tmp = DetectionEngine.SmbiosApi.GetTableByte(TABLE4, i, TYPE4_PROCESSOR_TYPE);//Processor Type @ offset 5h

                        // The first qualifying structure with a processor type other than 3 throws
                        // with the expected and found values. So whenever the property returns, it
                        // returns the constant 3. This getter has no try block, so SmbiosApi
                        // errors propagate unwrapped.
                        if (tmp != TYPE4_CENTRAL_PROCESSOR_TYPE)
                        {
                            throw new TestFailureException(String.Format(Intel.PVT.Detection.Resources.TestFailures.TYPE4_ReturnedValueMismatch, TYPE4_CENTRAL_PROCESSOR_TYPE, tmp));
                        }
                        else
                        {
                            foundActiveTypeFourCount++;
                        }
                    }
                }
                // A count of zero means no structure passed the socket and status tests.
                if (foundActiveTypeFourCount > 0)
                {
                    return TYPE4_CENTRAL_PROCESSOR_TYPE;
                }
                else
                {
                    throw new TestFailureException(String.Format("No Type 4 tables for populated and enabled processors were detected"));
                }
            }
        }


        /// <summary>
        /// Returns the byte value from type 4 offset 6h (Family Structure)if all the type 4 tables contain the same value, else throws a DetectionException
        /// </summary>
        [PvtAttribute("/BIOS/Type4/FamilyStructure", "Returns the FamilyStructure value for all Type 4 tables")]
        public ulong Type4FamilyStructure
        {
            get
            {
                try
                {
                    List<byte[]> type4Table = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE4);
                    int count = type4Table.Count;
                    int foundActiveTypeFourCount = 0;
                    // prevVal holds the family byte that later qualifying structures are compared
                    // against and is the value the property returns.
                    byte prevVal = 0;

                    for (int i = 0; i < count; i++)
                    {
                        byte statusbit = DetectionEngine.SmbiosApi.GetTableByte(TABLE4, i, TYPE4_PRESENT_AND_ENABLED);
                        bool socketPopulated = ((statusbit & (1 << TYPE4_SOCKET_POPULATED_BIT_OFFSET)) == (1 << TYPE4_SOCKET_POPULATED_BIT_OFFSET));
                        bool numberlessOrUnconfiguredCentralProcessor = ((statusbit & TYPE4_STATUS_BIT_FIELD_MASK) == 1);//See Smbios Table 4 reference for details

                        if (socketPopulated && numberlessOrUnconfiguredCentralProcessor)
                        {
                            byte tmp = DetectionEngine.SmbiosApi.GetTableByte(TABLE4, i, TYPE4_FAMILY_STRUCTURE);
                            if (foundActiveTypeFourCount == 0)
                                prevVal = tmp;
                            else if (tmp != prevVal)
                            {
                                throw new DetectionException(String.Format("{2} value mismatch, values = {0} and {1}", prevVal, tmp, MethodBase.GetCurrentMethod().Name));                                
                            }
                            foundActiveTypeFourCount++;
                        }
                    }

                    if (foundActiveTypeFourCount > 0)
                    {
                        return prevVal;
                    }
                    else
                    {
                        throw new TestFailureException(String.Format("No Type 4 tables for populated and enabled processors were detected"));
                    }
                }
                catch (TestFailureException e)
                {
                    throw new TestFailureException(e.Message);
                }
                catch (Exception e)
                {
                    throw new DetectionException("Type4ProcessorType exception, e = " + e.Message);                    
                }
            }
        }

        /// <summary>
        /// Returns true if the type 4 offset 6h (Family Structure) of every populated and enabled processor is 0xB3, else throws a TestFailureException
        /// </summary>
        [PvtAttribute("/BIOS/Type4/FamilyStructureXeon", "Returns the FamilyStructure value for all Type 4 tables for xeon, and fails if all enabled processors are not of type 0xB3")]
        public bool Type4FamilyStructureXeon
        {
            get
            {
                List<byte[]> type4Table = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE4);
                int count = type4Table.Count;
                int foundActiveTypeFourCount = 0;

                for (int i = 0; i < count; i++)
                {
                    byte statusbit = DetectionEngine.SmbiosApi.GetTableByte(TABLE4, i, TYPE4_PRESENT_AND_ENABLED);

                    bool socketPopulated = ((statusbit & (1 << TYPE4_SOCKET_POPULATED_BIT_OFFSET)) == (1 << TYPE4_SOCKET_POPULATED_BIT_OFFSET));
                    bool numberlessOrUnconfiguredCentralProcessor = ((statusbit & TYPE4_STATUS_BIT_FIELD_MASK) == 1); //See Smbios Table 4 reference for details

                    // Empty sockets and processors whose status is not 1 are passed over without
                    // affecting the result.
                    if (socketPopulated == false || numberlessOrUnconfiguredCentralProcessor == false)
                    {
                        continue;//Skip to next table, we only want to check populated and enabled processor
                    }

                    byte tmp = DetectionEngine.SmbiosApi.GetTableByte(TABLE4, i, TYPE4_FAMILY_STRUCTURE);

                    // Only 0xB3 is accepted. The first qualifying structure with any other byte
                    // throws TestFailureException naming the expected and found values, and no
                    // later structure is checked.
                    if (tmp != 0xB3)
                    {
                        throw new TestFailureException(String.Format(Intel.PVT.Detection.Resources.TestFailures.TYPE4_ReturnedValueMismatch, (byte)0xB3, tmp));
                    }
                    else
                    {
                        foundActiveTypeFourCount++;
                    }
                }

                // The check passes only when at least one qualifying processor exists and all of
                // them held 0xB3.
                if (foundActiveTypeFourCount > 0)
                {
                    return true;
                }
                else
                {
                    throw new TestFailureException(String.Format("No Type 4 tables for populated and enabled processors were detected"));
                }
            }
        }

        /// <summary>
        /// Returns the number of type 4 tables whose processor type (offset 5h) is central processor
        /// </summary>
        [PvtAttribute("/BIOS/Type4/Type4SocketCount", "Returns the socket count value for all Type 4 tables, used for auto detect")]
        public ulong Type4SocketCount
        {
            get
            {
                uint count = 0;
                List<byte[]> type4Table = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE4);
                int maxTables = type4Table.Count;

                for (int tableIndex = 0; tableIndex < maxTables; tableIndex++)
                {
                    // Counts structures by processor type alone, without consulting the status
                    // byte, so every structure reporting type 3 is counted whatever its socket
                    // state. For example, three structures with types 3, 3 and 1 give 2.
                    if (DetectionEngine.SmbiosApi.GetTableByte(TABLE4, tableIndex, TYPE4_PROCESSOR_TYPE) == TYPE4_CENTRAL_PROCESSOR_TYPE)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        [PvtAttribute("/BIOS/Type4/NumberOfType4TablesMatchesCpuPackageCount", "Returns true if the number of Type 4 tables with Socket Populated bit set matches number of processor packages detected")]
        public bool NumberOfType4TablesMatchesCpuPackageCount
        {
            get
            {
                List<byte[]> type4Table = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE4);
                int count = type4Table.Count;
                int foundActiveTypeFourCount = 0;
                int packageCount;

                for (int i = 0; i < count; i++)
                {
                    byte statusbit = DetectionEngine.SmbiosApi.GetTableByte(TABLE4, i, TYPE4_PRESENT_AND_ENABLED);//0x18
                    bool socketPopulated = ((statusbit & (1 << TYPE4_SOCKET_POPULATED_BIT_OFFSET)) == (1 << TYPE4_SOCKET_POPULATED_BIT_OFFSET));
                    bool numberlessOrUnconfiguredCentralProcessor = ((statusbit & TYPE4_STATUS_BIT_FIELD_MASK) == 1);//See Smbios Table 4 reference for details

                    if (socketPopulated && numberlessOrUnconfiguredCentralProcessor)//Only test entries that are 1 = populated and 0/1 = numberless or unconfigured
                    {
                        foundActiveTypeFourCount++;
                    }
                }
                
                // The package count comes from CPU.Instance. The two counts are logged together
                // before the comparison so a mismatch can be traced from the log.
                packageCount = (int)CPU.Instance.PackageCount;
                Logger.Write("Number of populated CPU sockets that have enabled processors = " + foundActiveTypeFourCount + " : Number of CpuPackages = " + packageCount, THIS_MODULE, 3);
                // True only on an exact match. For example, two populated sockets with status 1
                // and a package count of 2 give true, while the same package count with one socket
                // reporting status 3 gives false.
                if (foundActiveTypeFourCount == packageCount)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Check Type22 exist in SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type22/Present", "Verify there is at least 1 Type22 table")]
        public bool Type22
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE22).Count > 0);
                }
            }
        }


        /// <summary>
        /// Returns the system type 22 table length. Should throw a detection exception if the table length is different in any of the Type22 tables
        /// </summary>
        [PvtAttribute("/BIOS/Type22/Length", "Returns length of type 22 tables, throws a detection exception if tables mismatch")]
        public ulong Type22Length
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    ulong length = 0;
                    List<byte[]> type22Table = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE22);

                    int maxTables = type22Table.Count;
                    // No type 22 structures returns 0 rather than failing.
                    if (maxTables == 0)
                        return length;

                    foreach (byte[] tbl in type22Table)
                    {
                        // Length byte at offset 1 of each structure; the first nonzero value
                        // becomes the reference.
                        uint tmp = tbl[SMBIOS_TBL_LENGTH_OFFSET];

                        // The first structure sets the reference, and any later structure with a
                        // different length throws DetectionException naming both values. For
                        // example, lengths 0x1A and 0x1A return 0x1A, while 0x1A and 0x1C throw.
                        if (length == 0)
                        {
                            length = tmp;
                        }
                        else if (tmp != length)
                        {
                            throw new DetectionException(String.Format("Type22Length, table length mismatch values found {0} and {1}", length, tmp));
                        }
                    }
                    return length;
                }
            }
        }


        /// <summary>
        /// Check Type129 exist in SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type129/Present", "Verify there is at least 1 Type129 table")]
        public bool Type129
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE129).Count > 0);
                }
            }
        }

        /// <summary>
        /// Check Type130 exist in SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type130/Present", "Verify there is at least 1 Type130 table")]
        public bool Type130
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE130).Count > 0);
                }
            }
        }

        /// <summary>
        /// Check Type131 exist in SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type131/Present", "Verify there is at least 1 Type131 table")]
        public bool Type131
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE131).Count > 0);
                }
            }
        }

        /// <summary>
        /// The BIOSVersion property gets a string representing the BIOS Version from the system. This method 
        /// retrieving the version record from Smbios tables and parsing version string.
        /// </summary>
        [PvtAttribute("/BIOS/Type0/BIOSVersion", "Returns the BIOS Version")]
        public string Type0BIOSVersion
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string version = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE0);
                    // Reads only when there is exactly one type 0 structure. Zero or several
                    // structures return an empty string rather than picking one.
                    if (tables.Count == 1)
                    {
                        // GetStringStartOffset gives the length byte of the first type 0
                        // structure, which locates its string set, and the byte at
                        // TYPE0_BIOS_VERSION selects which string to return.
                        version = DetectionEngine.SmbiosApi.GetTableString((int)TABLE0, 0, GetStringStartOffset((int)TABLE0), tables[0][TYPE0_BIOS_VERSION]);
                    }
                    return (string.IsNullOrEmpty(version) ? "" : version);
                }
            }
        }

        /// <summary>
        ///The BIOSMajor property gets a number representing the BIOS Major from the system. This method retrieves the major BIOS version number from the smbios tables.
        /// </summary>
        [PvtAttribute("/BIOS/Type0/BIOSMajor", "Returns the BIOS Major")]
        public string Type0BIOSMajor
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Unlike the string getters there is no count check here. The byte is
                    // converted to decimal text, so 0x0A becomes "10".
                    ulong major = DetectionEngine.SmbiosApi.GetTableByte((int)TABLE0, 0, TYPE0_BIOS_MAJOR);
                    return major.ToString();
                }
            }
        }

        /// <summary>
        /// The BIOSMinor property gets a number representing the BIOS Minor from the system. This method retrieves the minor BIOS version number from the smbios tables.
        /// </summary>
        [PvtAttribute("/BIOS/Type0/BIOSMinor", "Returns the BIOS Minor")]
        public string Type0BIOSMinor
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    ulong minor = DetectionEngine.SmbiosApi.GetTableByte((int)TABLE0, 0, TYPE0_BIOS_MINOR);
                    return minor.ToString();
                }
            }
        }

        /// <summary>
        /// The ReleaseDate property gets a string representing the BIOS ReleaseDate from the system. This method 
        /// retrieving the version record from Smbios tables and parsing ReleaseDate string.
        /// </summary>
        [PvtAttribute("/BIOS/Type0/ReleaseDate", "Returns the ReleaseDate")]
        public string Type0ReleaseDate
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string date = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE0);
                    if (tables.Count == 1)
                    {
                        // The stored string is returned as is; no date parsing or format check is
                        // applied.
                        date = DetectionEngine.SmbiosApi.GetTableString((int)TABLE0, 0, GetStringStartOffset((int)TABLE0), tables[0][TYPE0_RELEASE]);
                    }
                    return (string.IsNullOrEmpty(date) ? "" : date);
                }
            }

        }

        /// <summary>
        /// The Vendor property gets a string representing the BIOS Vendor from the system. This method 
        /// retrieving the version record from Smbios tables and parsing Vendor string.
        /// </summary>
        [PvtAttribute("/BIOS/Type0/BIOSVendor", "Returns the Vendor")]
        public string Type0BIOSVendor
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string vendor = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE0);
                    if (tables.Count == 1)
                    {
                        // Same exactly-one rule as the version getter; a null result from
                        // GetTableString is mapped to an empty string.
                        vendor = DetectionEngine.SmbiosApi.GetTableString((int)TABLE0, 0, GetStringStartOffset((int)TABLE0), tables[0][TYPE0_BIOS_VENDOR]);
                    }
                    return (String.IsNullOrEmpty(vendor) ? "" : vendor);
                }
            }
        }

        /// <summary>
        /// The Manufacturer property gets a string representing BIOS Manufacturer of the system. This method retrieving the version record 
        /// from Smbios tables and parsing Manufacturer string.
        /// </summary>
        [PvtAttribute("/BIOS/Type0/Manufacturer", "Returns the Manufacturer")]
        public string Type0Manufacturer
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string manufacturer = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE1);
                    if (tables.Count == 1)
                    {
                        manufacturer = DetectionEngine.SmbiosApi.GetTableString((int)TABLE1, 0, GetStringStartOffset((int)TABLE1), tables[0][TYPE1_MANUFACTURER]);
                    }
                    // Unlike the neighbouring getters, the string is returned without mapping null
                    // to an empty string.
                    return manufacturer;
                }
            }
        }

        /// <summary>
        /// The ProductName property gets a string representing Manufacturer of the system. This method retrieving the version record 
        /// from Smbios tables and parsing ProductName string.
        /// </summary>
        [PvtAttribute("/BIOS/Type1/Manufacturer", "Returns the Manufacturer")]
        public string Type1Manufacturer
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string manufacturer = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE1);
                    if (tables.Count == 1)
                    {
                        manufacturer = DetectionEngine.SmbiosApi.GetTableString((int)TABLE1, 0, GetStringStartOffset((int)TABLE1), tables[0][TYPE1_MANUFACTURER]);
                    }
                    return (string.IsNullOrEmpty(manufacturer) ? "" : manufacturer);
                }
            }
        }

        /// <summary>
        /// The ProductName property gets a string representing ProductName of the system. This method retrieving the version record 
        /// from Smbios tables and parsing ProductName string.
        /// </summary>
        [PvtAttribute("/BIOS/Type1/ProductName", "Returns the ProductName")]
        public string Type1ProductName
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string productName = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE1);
                    if (tables.Count == 1)
                    {
                        productName = DetectionEngine.SmbiosApi.GetTableString((int)TABLE1, 0, GetStringStartOffset((int)TABLE1), tables[0][TYPE1_PRODUCT_NAME]);
                    }
                    return (string.IsNullOrEmpty(productName) ? "" : productName);
                }
            }
        }

        /// <summary>
        /// The Version property gets a string representing Version of the system. This method retrieving the version record 
        /// from Smbios tables and parsing Version string.
        /// </summary>
        [PvtAttribute("/BIOS/Type1/Version", "Returns the Version")]
        public string Type1Version
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string version = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE1);
                    if (tables.Count == 1)
                    {
                        version = DetectionEngine.SmbiosApi.GetTableString((int)TABLE1, 0, GetStringStartOffset((int)TABLE1), tables[0][TYPE1_VERSION]);
                    }
                    return (string.IsNullOrEmpty(version) ? "" : version);
                }
            }
        }

        /// <summary>
        /// The Family property gets a string representing Family of the system. This method retrieving the version record 
        /// from Smbios tables and parsing Family string.
        /// </summary>
        [PvtAttribute("/BIOS/Type1/Family", "Returns the Family")]
        public string Type1Family
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string family = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE1);
                    if (tables.Count == 1)
                    {
                        // Family is the string at offset 0x1A, and like the other type 1 getters
                        // it is read only when exactly one type 1 structure exists.
                        family = DetectionEngine.SmbiosApi.GetTableString((int)TABLE1, 0, GetStringStartOffset((int)TABLE1), tables[0][TYPE1_FAMILY]);
                    }
                    return (string.IsNullOrEmpty(family) ? "" : family);
                }
            }
        }

        /// <summary>
        ///Collect the UUID from SMBIOS
        /// </summary>
        [PvtAttribute("/BIOS/Type1/UUID", "Returns the UUID string (a 16 byte unique ID number) from the Type1 table")]
        public string Type1UUID
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string uuid = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE1);
                    // Uses the first type 1 structure even when there are several, unlike the type
                    // 1 string getters, which need exactly one. No structures gives an empty
                    // string.
                    if (tables.Count > 0)
                    {
                        //The Type1 UUID is binary, convert to a single hex-formatted string
                        byte[] tbl = tables[0];
                        byte[] temp = new byte[16];
                        // Copies 16 bytes starting at offset 8; a structure shorter than 24 bytes
                        // makes Array.Copy throw.
                        Array.Copy(tbl, TYPE1_UUID, temp, 0, 16);
                        // The Guid(byte[]) constructor reads its first three fields little-endian,
                        // so those bytes come out reversed within each field. For example, stored
                        // bytes 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF print as
                        // 33221100554477668899aabbccddeeff.
                        Guid id = new Guid(temp);
                        uuid = id.ToString("N"); //return the hex formatted string without the dash/dashes
                    }
                    return uuid;
                }
            }
        }

        /// <summary>
        /// Returns true if the length of the Type1 table is valid
        /// </summary>
        [PvtAttribute("/BIOS/Type1/Length", "Returns true if the length of the Type1 table is valid")]
        public bool Type1Length
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        ulong length = DetectionEngine.SmbiosApi.GetTableByte((int)TABLE1, 0, (int)TABLE_LENGTH);
                        byte major = DetectionEngine.SmbiosApi.GetSMBIOSMajorVersion();
                        byte minor = DetectionEngine.SmbiosApi.GetSMBIOSMinorVersion();

                        // Expected lengths by version: 2.0 needs 0x08, 2.1 to 2.3 need 0x19, and
                        // 2.4 or later, including every major version above 2, needs 0x1B. For
                        // example, 3.0 with 0x1B gives true and 2.3 with 0x1B gives false.
                        if (major == 2)//SMBIOS2.x so table structure is known
                        {
                            if (minor == 0)  //SMBIOS2.0
                            {
                                return (length == 0x08);
                            }
                            else if (minor < 4)  //SMBIOS2.1x to SMBIOS2.3x
                            {
                                return (length == 0x19);
                            }
                            else //Has to be SMBIOS version >= 2.4
                            {
                                return (length == 0x1B);
                            }
                        }
                        else if (major > 2)  //Assume that all versions of SMBIOS 2.x and above have the 0x1B structure length (0x1B)
                        {
                            return (length == 0x1B);
                        }
                        else
                        {
                            Logger.Write("Invalid SMBIOS version: " + major + "." + minor, THIS_MODULE, 3);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any read failure, including a missing type 1 structure, is reported as
                        // DetectionException with the original message appended.
                        throw new DetectionException("Exception occured getting SMBIOS version info." + e.Message);
                    }
                    // Reached only when the major version is below 2, after the version has been
                    // logged.
                    return false; //On failure case
                }
            }
        }

        /// <summary>
        /// Returns the length of the Type2 table
        /// </summary>
        [PvtAttribute("/BIOS/Type2/Length", "Returns the length of the Type2 table")]
        public ulong Type2Length
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Returns the raw length byte of the first type 2 structure without checking
                    // it against any expected value.
                    return DetectionEngine.SmbiosApi.GetTableByte((int)TABLE2, 0, (int)TABLE_LENGTH);
                }
            }
        }

        /// <summary>
        /// The Manufacturer property gets a string representing BIOS Manufacturer of the system. This method retrieving the version record 
        /// from Smbios tables and parsing Manufacturer string.
        /// </summary>
        [PvtAttribute("/BIOS/Type2/Manufacturer", "Returns the Manufacturer")]
        public string Type2Manufacturer
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string manufacturer = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE2);
                    if (tables.Count > 0)
                    {
                        // Reads the first type 2 structure whenever at least one exists, unlike
                        // the type 0 and type 1 string getters, which need exactly one.
                        manufacturer = DetectionEngine.SmbiosApi.GetTableString((int)TABLE2, 0, GetStringStartOffset((int)TABLE2), tables[0][TYPE2_PROCESSOR_MANUFACTURER]);
                    }
                    return (string.IsNullOrEmpty(manufacturer) ? "" : manufacturer);
                }
            }

        }

        /// <summary>
        /// The Product property gets a string representing BIOS Product information of the system. This method retrieving the version record 
        /// from Smbios tables and parsing Product information.
        /// </summary>
        [PvtAttribute("/BIOS/Type2/Product", "Returns the Product information")]
        public string Type2Product
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    string product = string.Empty;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE2);
                    if (tables.Count > 0)
                    {
                        product = DetectionEngine.SmbiosApi.GetTableString((int)TABLE2, 0, GetStringStartOffset((int)TABLE2), tables[0][TYPE2_PRODUCT]);
                    }
                    return (string.IsNullOrEmpty(product) ? "" : product);
                }
            }
        }

        /// <summary>
        /// The Version property gets a string representing BIOS Handle Count of the system. This method 
        /// retrieving the version record from Smbios tables and parsing Handle Count.
        /// </summary>
        [PvtAttribute("/BIOS/Type2/HandleCount", "Returns the handle count from the Type2 table")]
        public ulong Type2HandleCount
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // A single byte at offset 0x0E of the first type 2 structure, returned
                    // unchanged.
                    return DetectionEngine.SmbiosApi.GetTableByte((int)TABLE2, 0, TYPE2_HANDLECOUNT);
                }
            }
        }

        /// <summary>
        /// Check Type17 exist in SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type17/Present", "Deprecated")]
        public bool Type17        // table 17 - memory devices
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    bool result = false;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE17);
                    if (tables.Count > 0)
                    {
                        foreach (byte[] tbl in tables)
                        {
                            // Returns true at the first structure with a nonzero size and a type
                            // outside ROM to EPROM. Form factor and serial number are not looked
                            // at here.
                            if (IsValidRAM(BitConverter.ToUInt16(tbl, TYPE17_OFFSET_MEMORY_SIZE), tbl[TYPE17_MEMORY_TYPE]))//Size @ 0x0c, MemoryType @ 0x12
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns true if SMBIOS Type 17 table is detected.
        /// </summary>
        [PvtAttribute("/BIOS/Type17/Present", "Returns true if SMBIOS Type 17 table is detected.")]
        public bool Type17Present
        {
            get
            {
                //Type17MemoryStructValid used to detect SMBIOS Type17 with serial#, manufacturer, etc. 
                //Type 17 structure required for MRC to complete, so will always have serial# if Type17 is available.  
                if (!_type17StructValidityChecked)
                {
                    // Whichever type 17 property is read first runs the shared pass, and later
                    // reads of any of them reuse its results.
                    ValidateSMBiosType17MemoryStruct();
                }

                return _type17TablesPresent;
            }
        }

        /// <summary>
        /// Verifies if memory serial numbers are present in Type 17 structures, returns true if found.
        /// </summary>
        [PvtAttribute("/BIOS/Type17/SerialNumbersFound", "Verifies Type 17 structure include serial numbers for memory modules.")]
        public bool Type17SerialNumbersFound
        {
            get
            {
                if (!_type17StructValidityChecked)
                {
                     // Serial presence comes from the same cached pass, so it stays false when
                     // there are no type 17 structures.
                     ValidateSMBiosType17MemoryStruct();
                }

                return _type17SerialNumbersFound;
            }
        }

        /// <summary>
        /// Verifies if memory serial numbers are unique in Type 17 structures, returns true if they're all unique.
        /// </summary>
        [PvtAttribute("/BIOS/Type17/SerialNumbersUnique", "Verifies memory serial numbers in Type 17 table are unique.")]
        public bool Type17SerialNumbersUnique
        {
            get
            {
                if (!_type17StructValidityChecked)
                {
                     ValidateSMBiosType17MemoryStruct();
                }

               // Uniqueness is cached by the same pass and reflects where that pass stopped.
               return _type17SerialNumbersUnique;
            }
        }

        /// <summary>
        /// Verify there is RAM on the platform via Type 17 structures.
        /// </summary>
        [PvtAttribute("/BIOS/Type17/RamDetected", "Verifies Type 17 structure reports RAM present.")]
        public bool Type17RamDetected
        {
            get
            {
                if (!_type17StructValidityChecked)
                {
                    ValidateSMBiosType17MemoryStruct();
                }

                // Reads the cached flag, which is true unless structures exist and none of them
                // qualifies as RAM.
                return _type17RamDetected;
            }
        }

        /// <summary>
        /// Makes one pass over the type 17 structures and fills the cached flags. A structure
        /// counts as RAM when its size word is nonzero and its type is outside ROM to EPROM. For
        /// RAM with form factor 0x09, 0x0D or 0x0F, the serial must exist and not repeat once
        /// whitespace is removed; the first missing or repeated serial stops the pass and leaves
        /// the matching flag false.
        /// </summary>
        private void ValidateSMBiosType17MemoryStruct()
        {
            using (new Tracer(THIS_MODULE))
            {
                _type17SerialNumbersFound = false;
                _type17SerialNumbersUnique = false;
                _type17RamDetected = true;
                // Marked done before any reading, so the pass is not repeated on later property
                // reads.
                _type17StructValidityChecked = true;

                List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE17);

                StringCollection ramSerialNums = new StringCollection();

                if (tables.Count > 0)
                {
                    _type17TablesPresent = true;
                    bool found = false;
                    int tableIndex = 0;
                    string tableSn = null;

                    foreach (byte[] tbl in tables)
                    {
                        // Example: form factor 0x09, size word 0x2000 and type 0x1A (DDR4) takes
                        // this serial-checking branch. The same structure with form factor 0x02
                        // goes to the branch below instead.
                        if (IsValidFormFactor(tbl[TYPE17_FORM_FACTOR]) && IsValidRAM(BitConverter.ToUInt16(tbl, TYPE17_OFFSET_MEMORY_SIZE), tbl[TYPE17_MEMORY_TYPE]))
                        {
                            Logger.Write("Table17 Form Factor validated");

                            found = true;

                            // A string number of zero means the structure names no serial string,
                            // so the pass stops here with _type17SerialNumbersFound false.
                            if (tbl[TYPE17_SERIAL_NUMBER] == 0)
                            {
                                _type17SerialNumbersFound = false;

                                Logger.Write("Table17 Invalid - No RAM serial#", THIS_MODULE, 3);

                                break;
                            }
                            else
                            {
                                _type17SerialNumbersFound = true;
                            }

                            tableSn = null;
                            // Whitespace is removed so that padded serials compare equal.
                            // tableIndex advances on every iteration, including skipped
                            // structures, so it always selects the same structure as tbl.
                            tableSn = Regex.Replace(DetectionEngine.SmbiosApi.GetTableString((int)TABLE17, tableIndex, GetStringStartOffset((int)TABLE17), tbl[TYPE17_SERIAL_NUMBER]), @"\s", "");//Serial# @ offset 0x18
                            Logger.Write("Table17 RAM serial#: 0x" + tableSn, THIS_MODULE, 3);

                            // StringCollection.Contains compares strings ordinally and
                            // case-sensitively, so "ab12" and "AB12" count as different serials.
                            if (ramSerialNums.Contains(tableSn))
                            {
                                _type17SerialNumbersUnique = false;
                                Logger.Write("Table17 Invalid - Duplicate RAM serial#", THIS_MODULE, 3);

                                break;
                            }
                            else
                            {
                                // Set after each structure whose serial has not been seen, so a
                                // pass that finishes without a break leaves it true.
                                _type17SerialNumbersUnique = true;
                            }

                            // Serials made only of '0' characters, with an x or X allowed in the
                            // second position, are not recorded. For example, several "00000000"
                            // or "0x00" serials never count as duplicates of each other.
                            if (!AllZeros(tableSn))
                            {
                                ramSerialNums.Add(tableSn);
                            }
                        }
                        else if (!IsValidFormFactor(tbl[TYPE17_FORM_FACTOR]) && IsValidRAM(BitConverter.ToUInt16(tbl, TYPE17_OFFSET_MEMORY_SIZE), tbl[TYPE17_MEMORY_TYPE]))
                        {
                            // RAM in any other form factor is accepted without reading a serial
                            // and sets both serial flags true. A later structure in the list can
                            // still clear them.
                            found = true;
                            _type17SerialNumbersFound = true;
                            _type17SerialNumbersUnique = true;
                        }
                        tableIndex++;
                    }

                    // _type17RamDetected is cleared only when no structure qualified as RAM.
                    if (!found)
                    {
                        Logger.Write("Table17 Invalid - No RAM Found", THIS_MODULE, 3);
                        _type17RamDetected = false;
                        return;
                    }
                }
                else
                {
                    Logger.Write("Table17 Invalid - table count = 0 ", THIS_MODULE, 3);
                    // No structures: RAM detection stays true, both serial flags stay false and
                    // _type17TablesPresent is false.
                    _type17TablesPresent = false;
                }
            }
        }

        /// <summary>
        /// Verify there is RAM on the platform via Type 17 structures.
        /// </summary>
        [PvtAttribute("/BIOS/Type17/Valid", "Deprecated.")]
        public bool Type17Valid
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Applies the same serial rules as the shared pass, but without the
                    // form-factor filter or caching, and folds everything into one result. Any
                    // missing serial, repeated serial, lack of RAM or lack of structures gives
                    // false.
                    bool valid = true;
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE17);
                    StringCollection ramSerialNums = new StringCollection();

                    if (tables.Count > 0)
                    {
                        bool found = false;
                        int tableIndex = 0;
                        foreach (byte[] tbl in tables)
                        {                            
                            if (IsValidRAM(BitConverter.ToUInt16(tbl, TYPE17_OFFSET_MEMORY_SIZE), tbl[TYPE17_MEMORY_TYPE]))
                            {
                                found = true;
                                string serialN = null;

                                // A string number of zero ends the scan as invalid before any
                                // string lookup.
                                if (tbl[TYPE17_SERIAL_NUMBER] == 0)
                                {
                                    valid = false;
                                    Logger.Write("Table17 Invalid - No RAM serial#", THIS_MODULE, 3);
                                    break;
                                }

                                serialN = null;
                                serialN = Regex.Replace(DetectionEngine.SmbiosApi.GetTableString((int)TABLE17, tableIndex, GetStringStartOffset((int)TABLE17), tbl[TYPE17_SERIAL_NUMBER]), @"\s", "");//Serial# @ offset 0x18
                                Logger.Write("Table17 RAM serial#: 0x" + serialN, THIS_MODULE, 3);

                                if (ramSerialNums.Contains(serialN))
                                {
                                    valid = false;
                                    Logger.Write("Table17 Invalid - Duplicate RAM serial#", THIS_MODULE, 3);
                                    break;
                                }

                                // Same all-zero exclusion as the cached pass, so placeholder
                                // serials never cause a duplicate failure.
                                if (!AllZeros(serialN))
                                {
                                    ramSerialNums.Add(serialN);
                                }
                            }
                            tableIndex++;
                        }

                        if (!found)
                        {
                            Logger.Write("Table17 Invalid - No RAM Found", THIS_MODULE, 3);
                            valid = false;
                        }
                    }
                    else
                    {
                        Logger.Write("Table17 Invalid - table count = 0 ", THIS_MODULE, 3);
                        valid = false;
                    }
                    return valid;
                }
            }
        }

        /// <summary>
        /// Returns the length of the Type17 table
        /// </summary>
        [PvtAttribute("/BIOS/Type17/Length", "Returns the length of the Type17 table")]
        public ulong Type17Length
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Passes type 17 and the value 0x01 to GetTableSize rather than reading the
                    // length byte with GetTableByte as the other length getters do.
                    return DetectionEngine.SmbiosApi.GetTableSize((int)TABLE17, 0x01);
                }
            }
        }

        /// <summary>
        /// Return the length of Type129
        /// </summary>
        [PvtAttribute("/BIOS/Type129/Length", "Return the length of Type129")]
        public ulong Type129Length
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return DetectionEngine.SmbiosApi.GetTableByte((int)TABLE129, 0, (int)TABLE_LENGTH);
                }
            }
        }

        /// <summary>
        /// Return the description string of Type129
        /// </summary>
        [PvtAttribute("/BIOS/Type129/Description", "Return the description string of Type129")]
        public string Type129Description
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Resolves the string whose number Type129DescriptionOffset returns; both come
                    // from the first type 129 structure.
                    return DetectionEngine.SmbiosApi.GetTableString((int)TABLE129, 0, GetStringStartOffset((int)TABLE129), (int)Type129DescriptionOffset);
                }
            }
        }

        /// <summary>
        /// Return the description offset of type 129
        /// </summary>
        [PvtAttribute("/BIOS/Type129/DescriptionOffset", "Returns the Type129 description offset")]
        public ulong Type129DescriptionOffset
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Raw byte at 0x04, which the Description getter uses as a string number.
                    return DetectionEngine.SmbiosApi.GetTableByte((int)TABLE129, 0, TYPE129_DESCRIPTION_OFFSET);
                }
            }
        }

        /// <summary>
        /// Return the version of type 129
        /// </summary>
        [PvtAttribute("/BIOS/Type129/Version", " Returns the version number from the Type129 table")]
        public ulong Type129Version
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return DetectionEngine.SmbiosApi.GetTableByte((int)TABLE129, 0, TYPE129_VERSION);
                }
            }
        }

        /// <summary>
        /// Retrun the SystemID string from Type129 SMBios
        /// </summary>
        [PvtAttribute("/BIOS/Type129/SystemId", "Return the SystemID string from Type129 table")]
        public string Type129SystemId
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Resolves the string numbered by Type129SystemIdOffset, again from the first
                    // type 129 structure.
                    return DetectionEngine.SmbiosApi.GetTableString((int)TABLE129, 0, GetStringStartOffset((int)TABLE129), (int)Type129SystemIdOffset);
                }
            }
        }

        /// <summary>
        /// Return the SystemID offset of Type129
        /// </summary>
        [PvtAttribute("/BIOS/Type129/SystemIdOffset", "Return the SystemID offset from the Type129 table")]
        public ulong Type129SystemIdOffset
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return DetectionEngine.SmbiosApi.GetTableByte((int)TABLE129, 0, TYPE129_SYSTEMID_OFFSET);
                }
            }
        }

        /// <summary>
        /// Return the attributes of Type129
        /// </summary>
        [PvtAttribute("/BIOS/Type129/Attributes", "Return the attributes from the Type129 table")]
        public ulong TLSSecurity
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Returns the raw attribute byte at 0x07 of the first type 129 structure, with
                    // no bits interpreted.
                    return DetectionEngine.SmbiosApi.GetTableByte((int)TABLE129, 0, TYPE129_ATTRIBUTES);
                }
            }
        }

        /// <summary>
        /// Return the length of Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/Length", "Return the length of Type130 table")]
        public ulong Type130Length
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, (int)TABLE_LENGTH);
                }
            }
        }

        /// <summary>
        /// Return the Signature bytes of Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/AmtSignature", "Verify the '$AMT' value is in the signature field in Type130 table")]
        public bool Type130AmtSignature
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    StringBuilder sb = new StringBuilder();
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE130);
                    if (tables.Count > 0)
                    {
                        byte[] tbl = tables[0];
                        // Builds a four-character string from bytes 0x04 to 0x07, one char per
                        // byte, and compares it ordinally with "$AMT". With no structures the
                        // string stays empty and the check is false.
                        for (int i = TYPE130_AMTSIGNATURE; i < (TYPE130_AMTSIGNATURE + 4); ++i)
                        {
                            char c = (char)tbl[i];
                            sb.Append(c);
                        }
                    }
                    return (sb.ToString().Equals("$AMT"));
                }
            }
        }

        /// <summary>
        /// Return whether or not the AmtSupported is set (1) in Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/AmtSupported", " Return true if the AmtSupported bit is set in Type130 table")]
        public bool Type130AmtSupported
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The flag counts as set only when the byte is exactly 1; values such as 2 or
                    // 0xFF read as false. The same rule applies to the enabled, IDER, SOL and
                    // network flags below.
                    return (DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_AMTSUPPORTED) == 1);
                }
            }
        }

        /// <summary>
        /// Return whether or not the AmtEnabled if set (1) in Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/AmtEnabled", "Return true if the AmtEnabled bit is set in Type130 table")]
        public bool Type130Enabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_AMTENABLED) == 1);
                }
            }
        }

        /// <summary>
        /// Return whether or not the IderEnabled if set (1) in Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/IderEnabled", "Return true if the IderEnabled bit is set in Type130 table")]
        public bool Type130IderEnabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_IDERENABLED) == 1);
                }
            }
        }

        /// <summary>
        /// Return whether or not the SolEnabled if set (1) in Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/SolEnabled", "Return true if the SolEnabled bit is set in Type130 table")]
        public bool Type130SolEnabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_SOLENABLED) == 1);
                }
            }
        }

        /// <summary>
        /// Return whether or not the NetworkEnabled if set (1) in Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/NetworkEnabled", "Return true if the NetworkEnabled bit is set in Type130 table")]
        public bool Type130NetworkEnabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_NETWORKENABLED) == 1);
                }
            }
        }

        /// <summary>
        /// Return whether or not the ExtendedData equals 0xA5 in Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/ExtendedData", "Return true if the ExtendedData is set in Type130 table")]
        public bool Type130ExtendedData
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The whole byte must equal 0xA5; no single bit is tested.
                    return (DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_EXTENDEDDATA) == 0xA5);
                }
            }
        }

        /// <summary>
        /// check if OemCapabilities1 set (1, and 2 on CPT or greater PCHs) in Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/OemCapabilities1", "Return true if the OEMCapabilities1 is set in Type130 table")]
        public bool Type130OemCapabilities1
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Both low bits must be set, and upper bits are ignored. For example, 0x03 and
                    // 0x07 pass, while 0x01 and 0x02 fail.
                    return ((DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_OEMCAPABILITIES1) & 0x03) == 0x03);
                }
            }
        }

        [PvtAttribute("/BIOS/Type130/OemCapabilities1Value", "Returns the  value of the SMBIOS Type 130 OEMcapabilities1 field (from table offset 0Eh)")]
        public ulong Type130OemCapabilities1Value
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Raw byte, so callers can apply their own bit rules.
                    return DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_OEMCAPABILITIES1);
                }
            }
        }

        /// <summary>
        /// Return whether or not the OemCapabilities2 is not zero in Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/OemCapabilities2", "Return true if the OEMCapabilities2 is not zero in Type130 table")]
        public bool Type130OemCapabilities2
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Any nonzero byte passes.
                    return (DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_OEMCAPABILITIES2) != 0);
                }
            }
        }

        /// <summary>
        /// Return whether or not the OemCapabilities3 byte equals 0 in Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/OemCapabilities3", "Return true if the OEMCapabilities3 is zero in Type130 table")]
        public bool Type130OemCapabilities3
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Passes only when the whole byte is zero, so a set secure-erase bit (0x40)
                    // makes this check false.
                    return (DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_OEMCAPABILITIES3) == 0);
                }
            }
        }

        /// <summary>
        /// Returns the value of the OEMCapabilities3 byte from the Type130 table
        /// </summary>
        [PvtAttribute("/BIOS/Type130/OemCapabilities3Value", "Returns the value of the OEMCapabilities3 byte from the Type130 table")]
        public ulong Type130OemCapabilities3Value
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_OEMCAPABILITIES3));
                }
            }
        }

        /// <summary>
        /// Returns true if the bit 6 value of the OEMCapabilities3 byte from the Type130 table indicating the Secure Remote Erase capability equals 1, false is returned for all other values
        /// </summary>
        [PvtAttribute("/BIOS/Type130/RemoteSecureEraseSupported", "Returns true if the bit 6 value of the OEMCapabilities3 byte from the Type130 table indicating the Secure Remote Erase capability equals 1")]
        public bool RemoteSecureEraseSupported
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    ulong temp = DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_OEMCAPABILITIES3);
                    // Isolates bit 6. For example, 0x40 and 0x7F pass, and 0x3F fails.
                    return ((ulong)((temp & 0x40) >> 0x06) == 0x01);
                }
            }
        }

        /// <summary>
        /// Check if OemCapabilities4 is zero in Type130
        /// </summary>
        [PvtAttribute("/BIOS/Type130/OemCapabilities4", "Return true if the OEMCapabilities4 is zero in Type130 table")]
        public bool Type130OemCapabilities4
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Passes only when the byte is zero.
                    return (DetectionEngine.SmbiosApi.GetTableByte((int)TABLE130, 0, TYPE130_OEMCAPABILITIES4) == 0);
                }
            }
        }

        /// <summary>
        /// Return the length of Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/Length", "Returns the length of Type131 table")]
        public ulong Type131Length
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Reads the structure chosen by Get131Index rather than structure 0, as every
                    // type 131 getter does.
                    return DetectionEngine.SmbiosApi.GetTableByte((int)TABLE131, _vpro131Index, (int)TABLE_LENGTH);
                }
            }
        }

        /// <summary>
        ///  Return ME FW Major Version in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeFirmwareMajorVersion", "Returns the ME Firmware major version from Type131 table")]
        public ulong Type131MeFwMajorVersion
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Word at 0x1E; the minor word sits before it at 0x1C.
                    return DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_MAJOR_VERSION);
                }
            }

        }

        /// <summary>
        ///  Return ME FW Minor Version in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeFirmwareMinorVersion", "Returns the ME Firmware minor version from Type131 table")]
        public ulong Type131MeFwMinorVersion
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_MINOR_VERSION);
                }
            }

        }

        /// <summary>
        ///  Return ME FW Hotfix/Point Number in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeFirmwareHotfixNumber", "Returns the ME Firmware hotfix number from Type131 table")]
        public ulong Type131MeFwHotfixNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Hotfix is stored at 0x22, after the build word at 0x20, while the version
                    // strings built below list hotfix before build.
                    return DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_HOTFIX_NUMBER);
                }
            }

        }
        /// <summary>
        ///  Return ME FW Build Number in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeFirmwareBuildNumber", "Returns the ME Firmware build number from Type131 table")]
        public ulong Type131MeFwBuildNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_BUILD_NUMBER);
                }
            }
        }

        /// <summary>
        /// Return CPU vpro capability
        /// </summary>
        [PvtAttribute("/BIOS/Type131/CPUvproCapability", "Returns the entire DWord of the CPU vPro Capability entry from Type131 table")]
        public ulong Type131CpuvproCapability
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Whole dword at offset 0x04, returned so callers can test bits not covered by
                    // the individual properties.
                    return DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_CPU_VPRO_CAP);
                }
            }
        }

        /// <summary>
        /// Return the ME platform state DWord in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MEPlatformConfigState", "Verifies all reserved bit in the CPU vPro Capability entry are correct")]
        public ulong Type131MEPlatformConfigState
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Dword at 0x24, the same offset Type131TPMvproCapability reads.
                    return DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_ME_PLATFORM_STATE_CAP);
                }
            }
        }

        /// <summary>
        /// Return true if the CpuSmxEnabled is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/CpuSmxEnabled", "Return true if the CpuSmxEnabled bit is set in Type131 table")]
        public bool Type131CpuSmxEnabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Each CPU property rereads the dword at 0x04 and tests one bit: VMX is bit 0,
                    // SMX bit 1, TXT capable bit 2, TXT enabled bit 3, VMX capable bit 4 and VMX1
                    // bit 5. For example, 0x17 makes VMX, SMX, TXT capable and VMX capable true,
                    // and TXT enabled and VMX1 false.
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_CPU_VPRO_CAP) & CPU_SMX_MASK) != 0;
                }
            }
        }


        /// <summary>
        /// Return true if the CpuVmxEnabled is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/CpuVmxEnabled", "Return true if the CpuVmxEnabled bit is set in Type131 table")]
        public bool Type131CpuVmxEnabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_CPU_VPRO_CAP) & CPU_VMX0_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the CpuTxtCapable is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/CpuTxtCapable", "Return true if the CpuTxtCapable bit is set in Type131 table")]
        public bool Type131CpuTxtCapable
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_CPU_VPRO_CAP) & CPU_TXT_CAP_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the CpuTxtEnabled is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/CpuTxtEnabled", "Return true if the CpuTxtEnabled bit is set in Type131 table")]
        public bool Type131CpuTxtEnabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_CPU_VPRO_CAP) & CPU_TXT_ENABLED_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the CpuVmxCapable is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/CpuVmxCapable", "Return true if the CpuVmxCapable bit is set in Type131 table")]
        public bool Type131CpuVmxCapable
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_CPU_VPRO_CAP) & CPU_VMX_CAP_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the CpuVmx1Enabled is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/CpuVmx1Enabled", "Return true if the CpuVmx1Enabled bit is set in Type131 table")]
        public bool Type131CpuVmx1Enabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_CPU_VPRO_CAP) & CPU_VMX1_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return the vpro capability of the MCH in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MCHvproCapability", "Returns the entire QWord of the MCH vPro Capability entry from Type131 table")]
        public ulong Type131MCHvproCapability
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Whole qword at 0x08, holding the location, device ID and capability bits
                    // together.
                    return DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_MCH_VPRO_CAP);
                }
            }
        }

        /// <summary>
        /// Return true if the MchFuncNumber is zero in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MchFuncNumber", "Return true if the MchFuncNumber is zero in MCH vPro Capability entry from Type131 table")]
        public bool Type131MchFuncNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The function field is bits 0–2; the check is true only when all three are
                    // zero.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_MCH_VPRO_CAP) & FUNC_MASK) == 0x0;
                }
            }
        }

        /// <summary>
        /// Return true if the MchDevNumber is zero in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MchDevNumber", "Return true if the MchDevNumber bits is zero in MCH vPro Capability entry from Type131 table")]
        public bool Type131MchDevNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The device field is bits 3–7; the check is true only for device 0.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_MCH_VPRO_CAP) & DEV_MASK) == 0x0;
                }
            }

        }

        /// <summary>
        /// Return true if the MchBusNumber is zero in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MchBusNumber", "Return true if the MchBusNumber bits is zero in MCH vPro Capability entry from Type131 table")]
        public bool Type131MchBusNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The bus field is bits 8–15, compared unshifted against zero.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_MCH_VPRO_CAP) & BUS_MASK) == 0x0;
                }
            }
        }

        /// <summary>
        /// Return true if the MchDevID equals the SMBIOS MchDevID in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MchDevId", "Return true if MCH PCI device ID equals the MCH SMBIOS Device ID")]
        public bool Type131MchDevId
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // CheckDevId decodes the location stored at 0x08 and compares the live PCI
                    // device ID there with bits 16–31 of the same qword.
                    return CheckDevId(TABLE131, _vpro131Index, TYPE131_MCH_VPRO_CAP);
                }
            }
        }

        /// <summary>
        /// Return true if the MchVtdCapable equals is bit set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MchVtdCapable", "Return true if the MchVtdCapable bit is set in Type131 table")]
        public bool Type131MchVtdCapable
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Bits 32–35, in order, are VT-d capable, VT-d enabled, TXT capable and TXT
                    // enabled. For example, a high dword of 0x5 makes only the two capable checks
                    // true.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_MCH_VPRO_CAP) & MCH_VTD_CAP_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the MchVtdEnabled equals is bit set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MchVtdEnabled", "Return true if the MchVtdEnabled bit is set in Type131 table")]
        public bool Type131MchVtdEnabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_MCH_VPRO_CAP) & MCH_VTD_ENABLED_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the MchTxtCapable equals is bit set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MchTxtCapable", "Return true if the MchTxtCapable bit is set in Type131 table")]
        public bool Type131MchTxtCapable
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_MCH_VPRO_CAP) & MCH_TXT_CAP_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the MchTxtEnabled equals is bit set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MchTxtEnabled", "Return true if the MchTxtEnabled bit is set in Type131 table")]
        public bool Type131MchTxtEnabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_MCH_VPRO_CAP) & MCH_TXT_ENABLED_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return the vpro capability of the ICH in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/ICHvproCapability", "Returns the entire QWord of the ICH vPro Capability entry from Type131 table")]
        public ulong Type131ICHvproCapability
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Offset 0x10 is also the offset the PCH properties read, so ICH and PCH
                    // results come from the same qword.
                    return DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ICH_VPRO_CAP);
                }
            }
        }

        /// <summary>
        /// Return true if the IchFuncNumber bits  is zero in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/IchFuncNumber", "Return true if the IchFuncNumber bits  is zero in Type131 table")]
        public bool Type131IchFuncNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ICH_VPRO_CAP) & FUNC_MASK) == 0x0;
                }
            }
        }

        /// <summary>
        /// Return true if the IchDevNumber bits are set in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/IchDevNumber", "Return true if the IchDevNumber bits are set in Type131 table")]
        public bool Type131IchDevNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // True only when all five device bits are set, which means device 31 (0xF8 >>
                    // 3). The function bits are masked off, so low bytes 0xF8 through 0xFF all
                    // pass.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ICH_VPRO_CAP) & DEV_MASK) == DEV_MASK;
                }
            }
        }

        /// <summary>
        /// Return true if the IchBusNumber is zero in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/IchBusNumber", "Return true if the IchBusNumber is zero Type131 table")]
        public bool Type131IchBusNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ICH_VPRO_CAP) & BUS_MASK) == 0x0;
                }
            }
        }

        /// <summary>
        /// Return true if the IchDeviceID equals the SMBIOS IchDeviceID in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/IchDevID", "Return true if ICH PCI device ID equals the ICH SMBIOS Device ID")]
        public bool Type131IchDevID
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Uses the same qword as Type131PchDevId, so the two device ID checks always
                    // agree.
                    return CheckDevId(TABLE131, _vpro131Index, TYPE131_ICH_VPRO_CAP);
                }
            }
        }

        /// <summary>
        /// Return the vpro capability of the ME in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MEvproCapability", "Returns the first QWord of the ME vPro Capability entry from Type131 table")]
        public ulong Type131MEvproCapability
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // First qword of the ME entry at 0x18; the masks below select bits from it.
                    return DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ME_VPRO_CAP);
                }
            }
        }

        /// <summary>
        /// Return the final DWord of the ME vPro Capability entry from Type131 table
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MEvproCapability2", "Returns the final DWord of the ME vPro Capability entry from Type131 table")]
        public ulong Type131MEvproCapability2
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Reads the dword at 0x20, eight bytes past the start of the ME entry. That is
                    // the offset TYPE131_ME_FW_BUILD_NUMBER names, so this value overlaps the
                    // build number word.
                    return DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, (int)TYPE131_ME_SBA_CAP + 8);
                }
            }
        }

        /// <summary>
        /// Return true if the MeEnabled is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeEnabled", "Return true if the MeEnabled bit is set in Type131 table")]
        public bool Type131MeEnabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // ME bits in the qword at 0x18: enabled is bit 0, AMT pro bit 3, basic bit 4,
                    // SBT bit 5, L3 upgrade bit 6, WOX bit 10, AT bit 13 and KVM bit 14. For
                    // example, 0x4009 makes enabled, pro and KVM true.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ME_VPRO_CAP) & ME_ENABLED_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the MeAmtProFwSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeAmtProFwSupport", "Return true if the MeAmtProFwSupport bit is set in Type131 table")]
        public bool Type131MeAmtProFwSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ME_VPRO_CAP) & ME_AMT_PRO_SUPPORT_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the AntiTheftSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/AntiTheftSupport", "Return true if the AntiTheftSupport bit is set in Type131 table")]
        public bool Type131AntiTheftSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ME_VPRO_CAP) & ME_AT_SUPPORT_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the KVMSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/KVMSupport", "Return true if the KVMSupport bit is set in Type131 table")]
        public bool Type131KvmSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ME_VPRO_CAP) & ME_KVM_SUPPORT_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the AntiTheftEnrolled is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/AntiTheftEnrolled", "Return true if SMBIOS Type 131 offset 24h, Bit 5 is set to a 1, else return false.")]
        public bool Type131AntiTheftEnrolled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Applies bit 5 to the qword at 0x24, the same bytes as the TPM and
                    // platform-state properties, not to the ME capability qword at 0x18.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ME_PLATFORM_STATE_CAP) & ME_AT_ENROLLED_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the AntiTheftSupportPbaForRecovery is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/AntiTheftSupportPbaForRecovery", "Return true if SMBIOS Type 131 table has offset 34h bit 6 set, otherwise return false")]
        public bool Type131AntiTheftSupportPbaForRecovery
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Bit 6 of the qword at 0x34. Type131TrustedDeviceSetupMeasuredBoot and
                    // Type131BiosPdrSupport (a dword read) test the same bit, so all three agree
                    // on a given table.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_AT_PBA_SUPPORT) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if AntiTheftSupportForWwan is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/AntiTheftSupportForWwan", "Return true if SMBIOS Type 131 table has offset 34h bit 7 set, otherwise return false.")]
        public bool Type131AntiTheftSupportForWwan
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Bit 7 of the qword at 0x34, the same test as
                    // Type131TrustedDeviceSetupBootSetupLock.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_AT_WWAN_SUPPORT) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if SMBIOS Type 131 table has offset 34h bit 6 set, otherwise return false.
        /// </summary>
        [PvtAttribute("/BIOS/Type131/TrustedDeviceSetupMeasuredBoot", "Return true if SMBIOS Type 131 table has offset 34h bit 6 set, otherwise return false.")]
        public bool Type131TrustedDeviceSetupMeasuredBoot
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_TDS_MEASUREDBOOT_SUPPORT) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if SMBIOS Type 131 table has offset 34h bit 7 set, otherwise return false.
        /// </summary>
        [PvtAttribute("/BIOS/Type131/TrustedDeviceSetupBootSetupLock", "Return true if SMBIOS Type 131 table has offset 34h bit 7 set, otherwise return false.")]
        public bool Type131TrustedDeviceSetupBootSetupLock
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_TDS_BOOTSETUPLOCK_SUPPORT) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if SMBIOS Type 131 table has offset 34h bit 8 set, otherwise return false.
        /// </summary>
        [PvtAttribute("/BIOS/Type131/TrustedDeviceSetupChassisIntrusionDetection", "Return true if SMBIOS Type 131 table has offset 34h bit 8 set, otherwise return false.")]
        public bool Type131TrustedDeviceSetupChassisIntrusionDetection
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Bit 8 at 0x34; no other property in the class tests this bit.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_TDS_CHASSISINTRUSIONDETECTION_SUPPORT) != 0;
                }
            }
        }


        /// <summary>
        /// Return true if the MeAmtBasicFwSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeAmtBasicFwSupport", "Return true if the MeAmtBasicFwSupport bit is set in Type131 table")]
        public bool Type131MeAmtBasicFwSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Bit 4 of the ME qword; the SBT, L3 and WOX checks below test bits 5, 6 and
                    // 10 of the same value.
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ME_VPRO_CAP) & ME_AMT_BASIC_SUPPORT_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the MeSBTSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeSBTSupport", "Return true if the SBA support bit is set in Type131 table")]
        public bool Type131MeAmtSBTFwSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ME_VPRO_CAP) & ME_AMT_SBT_SUPPORT_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Returns true if the Intel® Level III Manageability Upgrade brand support bit is set
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeL3UpgradeSupport", "Return true if the Intel® Level III Manageability Upgrade brand support bit is set in Type131 table")]
        public bool Type131MeL3UpgradeSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ME_VPRO_CAP) & ME_AMT_L3_UPGRADE_SUPPORT_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the MeWoxSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeWoxSupport", "Return true if the MeWoxSupport bit is set in Type131 table")]
        public bool Type131MeWoxSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_ME_VPRO_CAP) & ME_WOX_SUPPORT_MASK) != 0;
                }
            }
        }        

        /// <summary>
        /// Returns the ME FW version
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MeFirmware_Version", "Return ME FW Version in Type131 table")]
        public System.Version Type131MeFwVersion
        {
            get
            {
                try
                {
                    ushort major = DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_MAJOR_VERSION);
                    ushort minor = DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_MINOR_VERSION);
                    ushort hotfix = DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_HOTFIX_NUMBER);
                    ushort build = DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_BUILD_NUMBER);
                    // Joins the words as major.minor.hotfix.build, which System.Version accepts
                    // because every ushort fits its int parts. For example, words 11, 8, 50 and
                    // 3425 give 11.8.50.3425.
                    String version = major + "." + minor + "." + hotfix + "." + build;

                    Logger.Write("Type131MeFirmware_Version: " + version, THIS_MODULE, 3);
                    return new System.Version(version);
                }
                catch
                {
                    // Any read or parse failure is reported as TestFailureException, so the check
                    // fails rather than raising a detection error.
                    throw new TestFailureException("Unable to determine ME FW version from SMBIOS Type 131 table.");
                }
            }
        }

        /// <summary>
        /// Return true if the MeFW Version is the same in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MEI/MeFwVersion", "Return true if ME FW Version in Type131 table matches version ME reports")]
        public bool Type131MeFirmwareVersion
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    //AMTFirmwareVersion
                    string amtFirmwareVersion = AMT.Instance.AMTFirmwareVersion;
                    ushort major1 = DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_MAJOR_VERSION);
                    ushort minor1 = DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_MINOR_VERSION);
                    ushort hotfix1 = DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_HOTFIX_NUMBER);
                    // Builds only major.minor.hotfix and compares it ordinally with
                    // AMT.Instance.AMTFirmwareVersion, so the formatting must match exactly. For
                    // example, "11.8.50" matches, while "11.08.50" or "11.8.50.3425" does not.
                    string info = major1 + "." + minor1 + "." + hotfix1;
                    Logger.Write("Type131MeFirmwareVersion:" + amtFirmwareVersion + " 131info:" + info, THIS_MODULE, 3);
                    return (amtFirmwareVersion.Equals(info));
                }
            }
        }

        /// <summary>
        /// Return true if the MeFW build number is the same in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/MEI/MeFwBuildNumber", "Return true if ME FW Build Version in Type131 table matches version ME reports")]
        public bool Type131MeFirmwareBuildNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    //AMTBuildNumber
                    string amtBuildNumber = AMT.Instance.AMTBuildNumber;
                    ushort minor2 = DetectionEngine.SmbiosApi.GetTableWord((int)TABLE131, _vpro131Index, TYPE131_ME_FW_BUILD_NUMBER);
                    Logger.Write("Type131MeFirmwareBuildNumber:" + amtBuildNumber + " 131info:" + minor2, THIS_MODULE, 3);
                    // The build word is compared as decimal text, so 3425 matches "3425" but not
                    // "03425".
                    return (amtBuildNumber.Equals(minor2.ToString()));
                }
            }
        }

        /// <summary>
        /// Return the vpro capability of the TPM in Type131
        /// </summary>
         [PvtAttribute("/BIOS/Type131/TPMvproCapability", "Returns the entire DWord of the TPM vPro Capability entry from Type131 table")]
        public ulong Type131TPMvproCapability
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Whole dword at 0x24, the same bytes as the ME platform-state property.
                    return DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_TPM_VPRO_CAP);
                }
            }
        }

        /// <summary>
        /// Return true if the TpmState bit is set in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/TpmState", "Return true if the TpmState bit is set in Type131 table")]
        public bool Type131TpmState
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Bit 1 of the TPM dword.
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_TPM_VPRO_CAP) & TPM_STATE_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the TpmMajorVersion equals 1 in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/TpmMajorVersion", "Return true if the TpmMajorVersion equals 1 in Type131 table")]
        public bool Type131TpmMajorVersion
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Example: dword 0x02010002 masks to 0x10000 here, so this check is true, and
                    // to 0x2000000 in the minor check, which is also true.
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_TPM_VPRO_CAP) & TPM_MAJOR_VER_MASK) == 0x10000;
                }
            }
        }

        /// <summary>
        /// Return true if the TpmMinorVersion equals 2 in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/TpmMinorVersion", "Return true if the TpmMinorVersion equals 2 in Type131 table")]
        public bool Type131TpmMinorVersion
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Only minor version 2 in bits 24–31 passes; 0x01000000 or 0x03000000 fails.
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_TPM_VPRO_CAP) & TPM_MINOR_VER_MASK) == 0x2000000;
                }
            }
        }

        /// <summary>
        /// Return the first QWord of the vpro capability of the Network in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/Networkvpro", "Returns the first QWord of the Network vPro Capability entry from Type131 table")]
        public ulong Type131Networkvpro
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // First qword of the network entry at 0x28, holding its location and device
                    // ID.
                    return DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_NETWORK_VPRO);
                }
            }
        }

        /// <summary>
        /// Return the second QWord of the vpro capability of the Network in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/Networkvpro2", "Returns the final DWord of the Network vPro Capability entry from table 131")]
        public ulong Type131Networkvpro2
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Dword at 0x30, immediately after the first network qword.
                    return DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_NETWORK_VPRO + 8);
                }
            }
        }

        /// <summary>
        /// Return true if the NetworkFuncNumber is zero in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/NetworkFuncNumber", "Return true if the NetworkFuncNumber is zero Type131 table")]
        public bool Type131NetworkFuncNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {                    
                    // For PCHs matched by the five PchFactory checks the function field must be 6,
                    // and for all others it must be 0. For example, a low byte of 0xFE has
                    // function 6 and passes only on the matched PCHs.
                    if ((PchFactory.IsSunrisePointPCH()) || (PchFactory.IsLewisburgPCH()) || (PchFactory.IsKabyPointPCH()) || (PchFactory.IsCannonPointPch()) || (PchFactory.IsCometPointPch())) 
                    {
                        return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_NETWORK_VPRO) & FUNC_MASK) == 0x6;
                    }
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_NETWORK_VPRO) & FUNC_MASK) == 0x0;
                }
            }
        }

        /// <summary>
        /// Return true if the NetworkDevNumber equals 0x00C8 in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/NetworkDevNumber", "Return true if the NetworkDevNumber equals 0x00C8 in Type131 table")]
        public bool Type131NetworkDevNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {                    
                    // On the matched PCHs all five device bits must be set (device 31); otherwise
                    // the masked value must be exactly 0xC8, which is device 25.
                    if ((PchFactory.IsSunrisePointPCH()) || (PchFactory.IsLewisburgPCH()) || (PchFactory.IsKabyPointPCH()) || (PchFactory.IsCannonPointPch()) || (PchFactory.IsCometPointPch())) 
                    {
                        return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_NETWORK_VPRO) & DEV_MASK) == DEV_MASK;
                    }
                    return (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_NETWORK_VPRO) & DEV_MASK) == 0xC8;
                }
            }
        }

        /// <summary>
        /// Return true if the NetworkBusNumber is zero in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/NetworkBusNumber", "Return true if the NetworkBusNumber is zero in Type131 table")]
        public bool Type131NetworkBusNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    ulong smbiosNetBus = (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, TYPE131_NETWORK_VPRO) & BUS_MASK) >> 8;
                    BdfEx fact = Chipset.Instance.GetChipsetBdf();
                    return smbiosNetBus == (ulong)(fact.Bus);
                }
            }
        }

        /// <summary>
        /// Return true if the NetworkDevId equals the SMBIOS NetworkDevid in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/NetworkDevId", "Return true if network PCI device ID equals the network SMBIOS Device ID")]
        public bool Type131NetworkDevId
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Compares the live PCI device ID at the stored network location with bits
                    // 16–31 of the network qword.
                    return CheckDevId(TABLE131, _vpro131Index, TYPE131_NETWORK_VPRO);
                }
            }
        }

        /// <summary>
        /// Return the vpro capability of the BIOS in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/BIOSvproCapability", "Returns the entire BIOS vPro Capability entry from Type131 table")]
        public ulong Type131BIOSvproCapability
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Whole BIOS capability dword at 0x34.
                    return DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP);
                }
            }
        }

        /// <summary>
        /// Return true if the BiosVtxSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/BiosVtxSupport", "Return true if the BiosVtxSupport bit is set in Type131 table")]
        public bool Type131BiosVtxSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // BIOS bits: VTx is bit 0, VTd bit 1, TXT bit 2, TPM bit 3, ME bit 4, VTx2 bit
                    // 5 and PDR bit 6. For example, 0x1F makes the first five checks true and VTx2
                    // and PDR false.
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_VTX_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the BiosVtdSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/BiosVtdSupport", "Return true if the BiosVtdSupport bit is set in Type131 table")]
        public bool Type131BiosVtdSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_VTD_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the BiosTxtSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/BiosTxtSupport", "Return true if the BiosTxtSupport bit is set in Type131 table")]
        public bool Type131BiosTxtSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_TXT_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the BiosTpmSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/BiosTpmSupport", "Return true if the BiosTpmSupport bit is set in Type131 table")]
        public bool Type131BiosTpmSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_TPM_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the BiosMeSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/BiosMeSupport", "Return true if the BiosMeSupport bit is set in Type131 table")]
        public bool Type131BiosMeSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Logs the whole dword in hex before the bit test, so a failing ME support
                    // check shows every BIOS capability bit.
                    Logger.Write("BIOS Cap for vPro (131 offset 0x34): 0x" + DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP).ToString("X"), THIS_MODULE, 3);
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_ME_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the BiosPdrSupport is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/BiosPdrSupport", "Return true if the BiosPdrSupport bit is set in Type131 table")]
        public bool Type131BiosPdrSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_SPI_PDR_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Return true if the BiosVtx2Support is set (1) in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/BiosVtx2Support", "Return true if the BiosVtx2Support bit is set in Type131 table")]
        public bool Type131BiosVtx2Support
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return (DetectionEngine.SmbiosApi.GetTableDWord((int)TABLE131, _vpro131Index, TYPE131_BIOS_VPRO_CAP) & BIOS_VTX2_MASK) != 0;
                }
            }
        }

        /// <summary>
        /// Returns true if the structure id is 'vPro' in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/StructureId", "Return true if the StructureId is 'vPro' in Type131 table")]
        public bool Type131StructureId
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    StringBuilder sb = new StringBuilder();
                    List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE131);
                    if (tables.Count > 0)
                    {
                        // Uses the structure at _vpro131Index, which Get131Index always chose from
                        // within the type 131 list it read.
                        byte[] tbl = tables[_vpro131Index];
                        // Reads four bytes from 0x38 as characters. A structure shorter than 0x3C
                        // bytes makes the indexing throw.
                        for (int i = TYPE131_STRUCT_ID; i < (TYPE131_STRUCT_ID + 0x04); ++i)
                        {
                            char c = (char)tbl[i];
                            sb.Append(c);
                        }
                    }
                    Logger.Write("Table 131 structureID: " + sb, THIS_MODULE, 3);
                    return (sb.ToString().Equals("vPro")); //there is no validity bit to confirm this data in SMBIOS type 131
                }
            }
        }

        /// <summary>
        /// Return the entire vpro capability of the PCH in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/PCHvproCapability", "Returns the entire QWord of the MCH vPro Capability entry from Type131 table")]
        public ulong Type131PCHvproCapability
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Reads offset 0x10, the same qword as the ICH property.
                    return DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, (int)TYPE131_PCH_VPRO_CAP);
                }
            }
        }

        /// <summary>
        /// Return true if the PchFuncNumber is zero in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/PchFuncNumber", "Return true if the PchFuncNumber is zero Type131 table")]
        public bool Type131PchFuncNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    bool result = false;
                    try
                    {
                        // An ArgumentException from the read is logged and the check returns false
                        // instead of failing with an error; other exceptions still propagate.
                        result = (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, (int)TYPE131_PCH_VPRO_CAP) & FUNC_MASK) == 0x0;
                    }
                    catch (System.ArgumentException ex)
                    {
                        Logger.Write("Exception getting table QWord:" + ex.Message, THIS_MODULE, 1);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Return true if the Type131PchDevNumber is 0x000000F8 in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/PchDevNumber", "Return true if the Type131PchDevNumber is 0x000000F8 in Type131 table")]
        public bool Type131PchDevNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    bool result = false;
                    try
                    {
                        // True only for device 31, with any function, matching the rule the ICH
                        // device check applies to the same qword.
                        result = (DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, (int)TYPE131_PCH_VPRO_CAP) & DEV_MASK) == DEV_MASK;
                    }
                    catch (System.ArgumentException ex)
                    {
                        Logger.Write("Exception getting table QWord:" + ex.Message, THIS_MODULE, 1);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Return true if the PchBusNumber is zero in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/PchBusNumber", "Return true if the PchBusNumber is zero Type131 table")]
        public bool Type131PchBusNumber
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    bool bResult = false;
                    try
                    {
                        // Logs the whole PCH qword in hex before the comparison.
                        Logger.Write("Table131 PCH values: 0x" + DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, (int)TYPE131_PCH_VPRO_CAP).ToString("X"), THIS_MODULE, 3);
                        bResult = ((DetectionEngine.SmbiosApi.GetTableQWord((int)TABLE131, _vpro131Index, (int)TYPE131_PCH_VPRO_CAP) & BUS_MASK) >> 8) == Chipset.Instance.GetChipsetBdf().Bus;
                    }
                    catch (System.ArgumentException ex)
                    {
                        Logger.Write("Exception getting table QWord:" + ex.Message, THIS_MODULE, 1);
                    }
                    return bResult;
                }
            }
        }

        /// <summary>
        /// Return true if the PchDevID equals the SMBIOS PchDevID in Type131
        /// </summary>
        [PvtAttribute("/BIOS/Type131/PchDevId", "Return true if MCH PCI device ID equals the MCH SMBIOS Device ID")]
        public bool Type131PchDevId
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Same location and device ID bytes as Type131IchDevID.
                    return CheckDevId(TABLE131, _vpro131Index, TYPE131_PCH_VPRO_CAP);
                }
            }
        }

        /// <summary>
        /// Evaluate whether system bios supports RMT
        /// </summary>
        [PvtAttribute("/BIOS/IsRMTPresent", "Return true if a system's BIOS supports Intel Ready Mode Technology")]
        public bool IsRMTPresent
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The result depends on WMI device data, not on any SMBIOS structure.
                    return RMTExists();
                }
            }
        }

        /// <summary>
        /// Return IRMT service(IRMTService) status
        /// </summary>
        [PvtAttribute("/BIOS/IsRMTServiceRunning", "Return true if a system's BIOS supports Intel Ready Mode Technology")]
        public bool IsRMTServiceRunning
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Reports running only for an exact, case-sensitive match on the service name.
                    return RMTServiceRunning();
                }
            }
        }

        #endregion
        
        #region Helper functions
        
        /// <summary>
        /// Builds a PowerShell pipeline that reads the named UEFI variable with Get-SecureBootUEFI
        /// and outputs only its Bytes. The name is inserted unquoted, so it must be a single token.
        /// </summary>
        private string GetUefiPowershellQuery(string uefiVariable)
        {
            return string.Format("(Get-SecureBootUEFI -name {0} | Select-Object -Property Bytes).Bytes", uefiVariable);
        }

        /// <summary>
        /// Walks ASF records from 0x24 until it finds the remote-control record (type 2), meets the
        /// last-record flag, or reaches the length from the ACPI header. It then reads the found
        /// record's entry count and entry length and scans its entries. True requires all four
        /// function and value pairs: 0 with 3, 1 with 2, 2 with 1, and 3 with 4.
        /// </summary>
        private static bool VerifyRctlValues(byte[] asfTable)
        {
            using(new Tracer(THIS_MODULE))
            {
                bool valid = false; //Don't set valid until after we've verified both alerts
                bool foundRCTL = false;
                uint recordEntry = ASF_OFFSET_FIRST_RECORD;
                // Table length from the ACPI header at offset 4, read as a dword, which bounds the
                // record walk.
                uint tableLength = BitConverter.ToUInt32(asfTable, (int)ASF_LENGTH_OFFSET);

                while (recordEntry < tableLength)
                {
                    // search for ASF_RCTL Information record
                    if ((asfTable[recordEntry] & RECORD_TYPE_MASK) == RECORD_TYPE_RCTL)
                    {
                        foundRCTL = true;
                        break;
                    }
                    // Stop if the last bit is set, we've reached the last record
                    if ((asfTable[recordEntry] & RECORD_TYPE_LAST_RECORD) == RECORD_TYPE_LAST_RECORD)
                    {
                        break;
                    }
                    //Move to next record in the table
                    uint recordLength = BitConverter.ToUInt16(asfTable, (int)recordEntry + (int)ASF_INFO_RECORD_LENGTH_OFFSET);
                    // Advances by the record's own length word. For example, a type 0x00 record at
                    // 0x24 with length 0x14 moves the walk to 0x38. A record of type 0x82 there is
                    // matched as RCTL before its last-record bit is checked.
                    if (recordLength == 0)
                    {
                        break;
                    }
                    recordEntry += recordLength;
                }


                if (foundRCTL)
                {
                    uint numberOfAlerts = asfTable[recordEntry + ASF_INFO_RECORD_NUMBERALERTS_OFFSET];
                    // The entry length byte at offset 5 is the stride between entries.
                    uint remoteControlCapability = asfTable[recordEntry + ASF_INFO_RECORD_ELEMENT_LENGTH_OFFSET];
                    uint firstDataRecordOffset = recordEntry + ASF_INFO_RECORD_FIRST_ELEMENT_OFFSET;

                    bool foundCtlPowerUp = false;
                    bool foundCtlResetOrPowerCycle = false;
                    bool foundCtlPowerDown = false;
                    bool foundCtlSleep = false;

                    // The entry count bounds the scan. Entries with other functions or values are
                    // ignored, and repeats simply set the same flag again.
                    for (int i = 0; i < numberOfAlerts; ++i)
                    {
                        uint controlFunction = asfTable[firstDataRecordOffset + ASF_CONTROL_DATA_FUNCTION_OFFSET];
                        uint controlType = asfTable[firstDataRecordOffset + ASF_CONTROL_DATA_DATAVALUE_OFFSET];

                        switch (controlFunction)
                        {
                            //Check for PowerDown 
                            case 0x00: //PowerDown
                                if (controlType == 0x03)
                                {
                                    foundCtlPowerDown = true;
                                }
                                break;

                            case 0x01://Reset/PowerCycle
                                if (controlType == 0x02)
                                {
                                    foundCtlResetOrPowerCycle = true;
                                }
                                break;

                            case 0x02: //PowerUp
                                if (controlType == 0x01)
                                {
                                    foundCtlPowerUp = true;
                                }
                                break;

                            case 0x03://Sleep or Hardware Reset
                                if (controlType == 0x04) //hardware reset found
                                {
                                    foundCtlSleep = true;
                                }
                                break;
                        }

                        // Example: count 4 with entry length 4 visits offsets 8, 12, 16 and 20
                        // within the record.
                        firstDataRecordOffset += remoteControlCapability;
                    }//for

                    if (foundCtlSleep && foundCtlResetOrPowerCycle && foundCtlPowerUp && foundCtlPowerDown)//all required alerts present => valid RCTL records
                    {
                        valid = true;
                    }
                }

                return valid;
            }
        }

        /// <summary>
        /// Uses the same record walk as VerifyRctlValues but looks for record type 3 (RMCP). It
        /// returns true when bit 5 of that record's byte at offset 4 is set, for example 0x20 or
        /// 0x3F, and false when there is no such record or the bit is clear.
        /// </summary>
        private static bool VerifyKeyboardLock(byte[] asfTable)
        {
            using (new Tracer(THIS_MODULE))
            {
                bool foundCorrectValues = false;
                bool foundRMCP = false;
                uint recordEntry = ASF_OFFSET_FIRST_RECORD;
                uint tableLength = BitConverter.ToUInt32(asfTable, (int)ASF_LENGTH_OFFSET);

                // Logs the length and every table byte in hex, so a false result can be checked
                // against the raw table.
                Logger.Write("AsfTableLength:" + tableLength + "AsfTable: " + BitConverter.ToString(asfTable), THIS_MODULE, 3);

                while (recordEntry < tableLength)
                {
                    // search for ASF_RMCP Remote Control Capabilities Record
                    if ((asfTable[recordEntry] & RECORD_TYPE_MASK) == RECORD_TYPE_RMCP)
                    {
                        foundRMCP = true;
                        break;
                    }
                    if ((asfTable[recordEntry] & RECORD_TYPE_LAST_RECORD) == RECORD_TYPE_LAST_RECORD) //Check if last record bit is set
                    {
                        break;
                    }
                    uint recordLength = BitConverter.ToUInt16(asfTable, (int)recordEntry + (int)ASF_INFO_RECORD_LENGTH_OFFSET);
                    if (recordLength == 0)
                    {
                        break;
                    }
                    recordEntry += recordLength;
                }


                if (foundRMCP)
                {
                    Logger.Write("Found ASF table", THIS_MODULE, 3);
                    // Only the first RMCP record is examined; the walk stops as soon as it finds
                    // one.
                    if ((asfTable[recordEntry + ASF_INFO_RECORD_REMOTECONTROL_OFFSET] & KEYBOARD_LOCK_MASK) == KEYBOARD_LOCK_MASK)
                    {
                        foundCorrectValues = true;
                    }
                }
                return foundCorrectValues;
            }
        }

        /// <summary>
        /// Returns the length byte of the first structure of the given type. The string getters
        /// pass it to GetTableString as the position where that structure's string set begins.
        /// </summary>
        private int GetStringStartOffset(uint tableNumber)
        {            
            return DetectionEngine.SmbiosApi.GetTableByte(tableNumber, 0, SMBIOS_TBL_LENGTH_OFFSET);
        }

        /// <summary>
        /// Decodes bus, device and function from the qword at tableOffset, reads the 16-bit PCI
        /// device ID register at offset 2 of that device, and compares it with bits 16–31 of the
        /// same qword. For example, 0x123400FE passes when bus 0, device 31, function 6 reports
        /// device ID 0x1234.
        /// </summary>
        private bool CheckDevId(uint tableType, int tableNumber, int tableOffset)
        {
            using (new Tracer(THIS_MODULE))
            {
                // Starts at 0xFFFF, so if the PCI read throws DriverLibException the comparison is
                // made against 0xFFFF and passes only when the table also holds 0xFFFF.
                ushort deviceId = 0xFFFF;
                ulong smbiosChipsetData = 0;
                ushort smbiosChipsetBus = 0;
                byte smbiosChipsetDevice = 0;
                byte smbiosChipsetFunction = 0;

                smbiosChipsetData = DetectionEngine.SmbiosApi.GetTableQWord(tableType, tableNumber, tableOffset);
                smbiosChipsetBus = (ushort)((smbiosChipsetData & BUS_MASK) >> 8);
                smbiosChipsetDevice = (byte)((smbiosChipsetData & DEV_MASK) >> 3);
                smbiosChipsetFunction = (byte)((smbiosChipsetData & FUNC_MASK));

                try
                {
                    deviceId = _pciExCfg.GetPciRegVal16(new BdfEx(smbiosChipsetBus, smbiosChipsetDevice, smbiosChipsetFunction), PCI_DEVID_OFFSET);
                    Logger.Write("Bios Table Device Data: 0x" + smbiosChipsetData.ToString("X") + " PCI Register DeviceID: 0x" + deviceId.ToString("X"), THIS_MODULE, 3);
                }
                catch (DriverLibException e)
                {
                    Logger.Write("Invalid PCI location - DriverLibException: " + e.Message, THIS_MODULE, 1);                     
                }
                return (((smbiosChipsetData & DEVID_MASK) >> 16) == deviceId);
            }

        }


        //Valid when the memory size > 0
        //AND the Memory Type is NOT ROM, FLASH, EEPROM, FEPROM or EPROM
        private static bool IsValidRAM(ushort size, byte memoryType)
        {
            // Example: size 0x0800 with type 0x18 is RAM. Size 0 with any type is not, and neither
            // is any size with type 0x09, which is FLASH in MemoryType.
            return (( size > 0) && 
                ((memoryType < (byte)MemoryType.ROM) || 
                (memoryType > (byte)MemoryType.EPROM)));
        }

        private static bool IsValidFormFactor(byte memoryType)
        {
            // Receives the type 17 form factor byte despite its parameter name. Every call logs
            // the value, and only 0x09, 0x0D and 0x0F return true.
            Logger.Write(string.Format("Table17 Form Factor{0}", memoryType));
           
            if (memoryType == 0x09 || // SDRAM
                memoryType == 0x0d || // RIMM
                memoryType == 0x0f)   // FBD
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// In Combo BIOS images, there are multiple copies of Type 131 (vPro) tables in SMBIOS data structure.
        /// This method works to determine how many instances of SMBIOS type 131 are present and return the index of the array having legitimate vPro data
        /// Return value definition -> 
        ///     0 - ? : index in array that contains valid vPro data, 0 when none is found
        /// </summary>
        /// <returns></returns>
        private int Get131Index()
        {
            using (new Tracer(THIS_MODULE))
            {
                int result = 0; //Function must return an index to the table if exist otherwise 0 is returned - 0 is valid index.
                StringBuilder sb = new StringBuilder();
                List<byte[]> tables = DetectionEngine.SmbiosApi.GetBiosTables((int)TABLE131);
                Logger.Write(string.Format("131 table count: {0}", tables.Count), THIS_MODULE, 3);
                // With zero or one type 131 structures the index stays 0 and no ID is checked.
                if (tables.Count > 1)
                {
                    for (int i = 0; i < tables.Count; ++i)
                    {
                        byte[] tbl = tables[i];
                        // Only structures at least 0x3C bytes long are examined, which is enough
                        // to hold bytes 0x38 to 0x3B.
                        if (tbl.Length >= 0x3C)
                        {
                            sb.Length = 0;
                            for (int j = TYPE131_STRUCT_ID; j < (TYPE131_STRUCT_ID + 0x04); ++j)
                            {
                                char c = (char)tbl[j];
                                sb.Append(c);
                            }
                            Logger.Write("Table 131 structureID: " + result + " Index:" + i, THIS_MODULE, 3);
                            // The first structure whose ID matches wins. If none matches, 0 is
                            // returned, so readers fall back to the first structure.
                            if (sb.ToString().Equals("vPro"))
                            {
                                result = i;
                                break;
                            }
                        }
                    }
                }

                return result; 
            }
        }

        /// <summary>
        /// Check if a string of ASCII characters contains all '0'
        /// </summary>
        private static bool AllZeros(string src)
        {
            using (new Tracer(THIS_MODULE))
            {
                bool res = true;

                // An empty string returns true. For example, "0000" and "0x00" are all zeros,
                // while "X000" and "00x0" are not, because the x is allowed only in the second
                // position.
                for (int i = 0; i < src.Length; ++i)
                {
                    if (src[i] != '0')
                    {
                        if ((i == 1) && ((src[i] == 'x') || (src[i] == 'X')))//bypass checking 0x, check only data
                        {
                            continue;
                        }
                        res = false;
                        break;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Checks if RMT is supported by verifying a Plug and Play device with the INT3398 identifier is present
        /// </summary> 
        /// <returns></returns>
        private bool RMTExists()
        {
            bool exist = false;
            SelectQuery query = new SelectQuery("Win32_PnPentity");

            // Checks every property of every Win32_PnPEntity instance for the substring INT3398,
            // so a match in any field counts. The inner break leaves only the property loop, so
            // the remaining devices are still enumerated.
            using (ManagementObjectCollection wmiObjects = GetWMIMgmtObject(@"root\cimv2", query))
            {
                foreach (ManagementObject wmiObj in wmiObjects)
                {
                    using (wmiObj)
                    {
                        foreach (PropertyData obj in wmiObj.Properties)
                        {
                            if (obj.Value != null && obj.Value.ToString().Contains("INT3398"))
                            {
                                exist = true;
                                break;
                            }
                        }
                    }
                }
            }
            return exist;
        }

        private bool RMTServiceRunning()
        {
            ServiceController[] sc = ServiceController.GetServices();
            const string rmtService = "IRMTService";

            // A ServiceController is built only once the name appears in the service list. A match
            // returns its running state, while Win32Exception or InvalidOperationException is
            // logged and the search moves on, ending in false.
            foreach (ServiceController s in sc)
            {
                if (s.ServiceName == rmtService)
                {
                    try
                    {
                        using (ServiceController service = new ServiceController(rmtService))
                        {
                            Logger.Write("Ready Mode Service Status: " + service.Status.ToString(), THIS_MODULE, 3);

                            if (service.Status.Equals(ServiceControllerStatus.Running))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    catch (Win32Exception e)
                    {
                        Logger.Write("Win32Exception: " + e.Message, THIS_MODULE, 1);
                    }
                    catch (InvalidOperationException e)
                    {
                        Logger.Write("InvalidOperationException: " + e.Message, THIS_MODULE, 1);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This method to returns a handle to a WMI object that can be queried to retrieve information.
        /// Since an object may be used multiple times, repeatedly calling this method to retrieve 
        /// the same object wastes resources and time. This method provides a handle that the caller can 
        /// keep and use over and over to get information.
        /// </summary>
        /// <param name="wmiNamespace">A string that refers to WMI namepace.</param>
        /// <param name="query">An object of SelectQuery to create a class.</param>
        /// <returns>A handle to a WMI object that can be queried to get information.</returns>
        private ManagementObjectCollection GetWMIMgmtObject(string wmiNamespace, SelectQuery query)
        {
            // Runs the query in the given namespace and returns the collection from
            // ManagementObjectSearcher.Get. The searcher is disposed before the caller enumerates
            // the result.
            ManagementObjectCollection ReturnCollection;
            ManagementScope scope = new ManagementScope(wmiNamespace);
            using (ManagementObjectSearcher Searcher = new ManagementObjectSearcher(scope, query))
            {
                ReturnCollection = Searcher.Get();
            }

            return ReturnCollection;
        }

        #endregion //Helper functions
    }
}

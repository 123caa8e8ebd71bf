/*
 * Models one PCI or PCI Express function's configuration space and decodes its registers, and also
 * wraps a fixed 16-byte record that gives a configuration-space base address, segment group and
 * bus range. A PciExDevice sends every register read through the IPciExpressCfg held in _cfg,
 * keyed by its own Bdf, so both must be set before any read. The constructors cache the vendor,
 * device, subsystem, header-type and revision/class values once. IsEnabled, IsPciExpress,
 * IsRootPort and ValidateDevice read the hardware again on every call. BAR decoding turns a base
 * address register into a physical address, which GetBAROffsetReg32 then reads through the
 * driver's MMIO access.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib.PciExpress
{
    using Intel.PVT.Common;
    using Intel.PVT.Common.Exceptions;
    using Intel.PVT.Detection.Driver.DriverLib;
    using Microsoft.Practices.EnterpriseLibrary.Logging;
    using System;
    using System.Diagnostics;
    using System.Text;

    /// <summary>Structure to assist in allocation of PCI Configuration Space mapped addresses</summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct AddressAllocationStruct
    {
        #region Private Member Variables
        /// <summary>
        /// Holds the caller's array by reference and does not copy it, so later writes to that
        /// array show through every getter.
        /// </summary>
        private readonly byte[] _rawBytes;
        #endregion // Private Member Variables

        #region Constants
        /// <summary>
        /// Size in bytes of the struct
        /// </summary>
        public const int ALLOC_STRUCT_SIZE = 16;

        /// <summary>
        /// Record layout: bytes 0-7 base address, 8-9 segment group, 10 start bus, 11 end bus,
        /// 12-15 reserved, which adds up to ALLOC_STRUCT_SIZE of 16.
        /// </summary>
        private const int ALLOC_STRUCT_OFFSET_BASEADDRESS = 0;
        private const int ALLOC_STRUCT_OFFSET_SEGGROUPNUM = 8;
        private const int ALLOC_STRUCT_OFFSET_STARTBUS = 10;
        private const int ALLOC_STRUCT_OFFSET_ENDBUS = 11;
        private const int ALLOC_STRUCT_OFFSET_RESERVED = 12;
        #endregion // Constants

        /// <summary>
        /// Constructor that takes a buffer to parse
        /// </summary>
        /// <param name="srcBytes">bytes containing a serialized version of this struct</param>
        public AddressAllocationStruct(byte[] srcBytes)
        {
            // Rejects any length other than 16, so every getter's fixed offset stays inside the
            // array. A null array fails here on Length with a NullReferenceException rather than
            // the range exception.
            if (srcBytes.Length != ALLOC_STRUCT_SIZE)
            {
                string exceptMsg = string.Format("Address Allocation Structure buffer wrong size ({0}), should be {1}", srcBytes.Length, ALLOC_STRUCT_SIZE);
                throw new ArgumentOutOfRangeException("srcBytes", exceptMsg);
            }
            // Keeps the reference only, so the struct stays valid only while the caller leaves the
            // array at its original length.
            _rawBytes = srcBytes;
        }

        /// <summary>
        /// Returns whether or not this Adress Allocation Struct is valid
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Any instance built through the constructor has already passed this same length
                // test, so this returns true for it.
                return _rawBytes.Length == ALLOC_STRUCT_SIZE;
            }
        }

        #region Structure member getters
        /// <summary>
        /// Gets the base address of the configuration space (the full 64 bit field).
        /// </summary>
        public ulong BaseAddress
        {
            get
            {
                // Reads bytes 0-7 in host byte order. For example, bytes 00 00 00 E0 followed by
                // four zero bytes give 0xE0000000 on a little-endian host.
                return BitConverter.ToUInt64(_rawBytes, ALLOC_STRUCT_OFFSET_BASEADDRESS);
            }
        }

        /// <summary>
        /// Gets the PCI segment group number.
        /// </summary>
        public ushort SegGrpNum
        {
            get
            {
                // Two bytes at offset 8, in host byte order; for example, bytes 01 00 give segment
                // group 1.
                return BitConverter.ToUInt16(_rawBytes, ALLOC_STRUCT_OFFSET_SEGGROUPNUM);
            }
        }

        /// <summary>
        /// Bus number being assigned to the devices within BaseAddress
        /// </summary>
        public byte StartBus
        {
            get
            {
                // A single byte, so the bus range is limited to 0-255.
                return _rawBytes[ALLOC_STRUCT_OFFSET_STARTBUS];
            }
        }

        /// <summary>
        /// Bus number, past which, no configration space will be assigned
        /// </summary>
        public byte EndBus
        {
            get
            {
                // Together with StartBus this gives an inclusive range; for example, start 0 and
                // end 0x3F cover 64 buses.
                return _rawBytes[ALLOC_STRUCT_OFFSET_ENDBUS];
            }
        }

        /// <summary>
        /// Reserved spot
        /// </summary>
        public uint Reserved
        {
            get
            {
                // Last four bytes of the record, exposed as read.
                return BitConverter.ToUInt32(_rawBytes, ALLOC_STRUCT_OFFSET_RESERVED);
            }
        }
        #endregion Structure member getters
    } // AddressAllocationStruct definition

    /// <summary>
    /// Each instance stands for one function at one BDF. The identity registers are read once when
    /// it is built, and all later reads go through _cfg with the same Bdf.
    /// </summary>
    public class PciExDevice
    {
        #region Constants
        /// <summary>
        /// Category string passed to every Logger.Write in this class.
        /// </summary>
        private const string THIS_MODULE = "PciExDevice";

        /// <summary>
        /// PCI config space register offset for the Command register
        /// </summary>
        public const int REG_OFFSET_PCI_CMD = 0x04;

        /// <summary>
        /// PCI config space register offset for the Vendor ID register
        /// </summary>
        public const int REG_OFFSET_PCI_VENDOR_ID = 0x00;

        /// <summary>
        /// Bit mask to see if Command register of an EHCI is disabled
        /// </summary>
        public const uint BIT_MASK_PCI_CMD = 0x03;

        /// <summary>
        /// PCI vendor id for an invalid vendor id.
        /// </summary>
        public const ushort INVALID_PCI_VENDOR_ID = 0xFFFF;

        /// <summary>
        /// The names PciExEnumeratorHw scans with: the vendor ID read from an absent function, its
        /// offset, and the last device (31) and function (7) number of a bus.
        /// </summary>
        public const ushort INVALID_VENDORID = INVALID_PCI_VENDOR_ID;
        public const int CFGSPACE_OFFSET_VENDOR_ID = REG_OFFSET_PCI_VENDOR_ID;
        public const byte LAST_VALID_DEVICE_NUM = 31;
        public const byte LAST_VALID_FUNCTION_NUM = 7;

        /// <summary>
        /// When using BIT_MASK_PCI_CMD, bit position 0 must be turned off to return a valid IsEnabled result
        /// </summary>
        public const int BIT_GOLDRESULT_PCI_CMD = 0;

        #endregion

        #region Log Priorities
        /// <summary>
        /// Passed as the priority argument to Logger.Write, running from 1 for errors to 4 for
        /// trace detail.
        /// </summary>
        private const int High = 1;
        private const int Interm = 2;
        private const int Low = 3;
        private const int Verbose = 4;
        #endregion // Log Priorities

        #region Config Register Offsets

        // Offsets in the PCIe config
        private const int PCICFG_BYTEOFFSET_VENDORID = 0x00;
        /// <summary>
        /// Device ID is the upper 16 bits of dword 0, so it is read as a 16-bit value at byte
        /// offset 2.
        /// </summary>
        private const int PCICFG_BYTEOFFSET_DEVICEID = 0x02;
        /// <summary>
        /// Dword at 0x08 packs revision ID, programming interface, subclass and class code from the
        /// low byte to the high byte.
        /// </summary>
        private const int PCICFG_REGOFFSET_REVID_CLASSCODE = 0x08;
        /// <summary>
        /// Byte 0x0E holds the layout type in bits 6-0 and the multifunction flag in bit 7.
        /// </summary>
        private const int PCICFG_BYTEOFFSET_HEADERTYPE = 0x0E;
        private const int PCICFG_BYTEOFFSET_SUBSYSTEM_DID = 0x2E;
        /// <summary>
        /// The subsystem vendor ID at 0x2C comes before the subsystem device ID at 0x2E within the
        /// same dword.
        /// </summary>
        private const int PCICFG_BYTEOFFSET_SUBSYSTEM_VID = 0x2C;

        // Byte positions inside the revision id / class code register
        private const int PCICFG_BYTEOFFSET_REVID = 0;
        /// <summary>
        /// Byte indexes into the cached 0x08 dword, used with GetByteOffset. For 0x0C033000 they
        /// give revision 0x00, programming interface 0x30, subclass 0x03 and class 0x0C.
        /// </summary>
        private const int PCICFG_BYTEOFFSET_PROGIF = 1;
        private const int PCICFG_BYTEOFFSET_SUBCLASS_CODE = 2;
        private const int PCICFG_BYTEOFFSET_CLASS_CODE = 3;

        /// <summary>
        /// Offset of the secondary bus number register of a PCI bridge
        /// </summary>
        private const int PCI_CONFIG_SECONDARY_BUS = 0x19;

        /// <summary>
        /// Offset of the subordinate bus number register of a PCI bridge
        /// </summary>
        private const int PCI_CONFIG_SUBORDINATE_BUS = 0x1A;
        #endregion // Config Register Offsets

        #region Private Fields

        /// <summary>
        /// Header type of a PCI bridge
        /// </summary>
        private const byte PCI_BRIDGE_HEADER_TYPE = 1;

        /// <summary>
        /// Bit mask to examine top bit of header type field, set if multifunction device
        /// </summary>
        private const int PCICFG_BITMASK_MULTIFUNCTION_DEVICE = 0x80;

        /// <summary>
        /// The offset into the PCI config space of the last BAR for a PCI bridge
        /// </summary>
        private const uint PCI_CONFIG_BRIDGE_LAST_BAR_OFFSET = 0x14;

        /// <summary>
        /// The offset into the PCI config space of the first BAR for a bridge or an endpoint
        /// </summary>
        private const uint PCI_CONFIG_FIRST_BAR_OFFSET = 0x10;

        /// <summary>
        /// The offset into PCI config space of the last BAR for an PCI endpoint
        /// </summary>
        private const uint PCI_CONFIG_ENDPOINT_LAST_BAR_OFFSET = 0x24;

        /// <summary>
        /// Keeps the low 8 bits; used both to extract register bytes and to pull a capability ID
        /// out of a dword.
        /// </summary>
        private const uint BYTE_MASK = 0xFF;

        /// <summary>
        /// Mask for getting at the Header Type field of the Header type register
        /// </summary>
        private const byte PCICFG_MASK_HEADER_TYPE = 0x7F;

        /// <summary>
        /// Bit mask to turn Base Address Register into PCI BAR
        /// </summary>
        private const uint BITMASK_PCIBAR = 0xfffffff8;

        /// <summary>
        /// Bit mask to check base address register as a memory (or IO)
        /// </summary>
        private const uint BITMASK_PCIBAR_TYPE = 0x1;

        /// <summary>
        /// Bit mask for PCI BAR Type (Mem/Upper 4G)
        /// </summary>
        private const uint BITMASK_PCIBAR_SIZE = 0x6;

        /// <summary>
        /// Bit mask for PCI Capability ID Next Pointer Field
        /// </summary>
        private const uint CAPID_NEXT_PTR_MASK = 0xFF00;

        /// <summary>
        /// Size of each BAR in bytes
        /// </summary>
        private const uint BAR_SIZE = 0x04;

        /// <summary>
        /// Value used to identify a PCI Express Capability structure
        /// </summary>
        private const byte IS_PCI_EXPRESS_CAPABILITY_STRUCTURE = 0x10;
        /// <summary>
        /// Offset relative to the beginning of the actual ID register to the Capabilities List Register
        /// </summary>
        private const byte CAPABILITY_LIST_OFFSET_RELATIVE_TO_ID = 0x02;

        /// <summary>
        /// Mask used to identify Root Port
        /// </summary>
        private const byte ROOT_PORT_MASK = 0xF0;

        /// <summary>
        /// Required value of the pci express capabilities register to identify root port
        /// </summary>
        private const byte ROOT_PORT_TYPE_FIELD_VALUE = 0x40;

        /// <summary>
        /// Address offset of the PCI status register.
        /// </summary>
        private const int PCI_STATUS_REG = 0x06;

        /// <summary>
        /// Address offset of the read only register that holds the pointer to the list of capabilities.
        /// </summary>
        private const int CAPABILITY_LIST_POINTER_OFFSET = 0x34;

        /// <summary>
        /// Address offset of the PCI_DEV command register
        /// </summary>
        private const byte PCI_DEV_COMMAND_REG_OFFSET = 0x04;

        /// <summary>
        /// Right shift amounts for each byte of a register
        /// </summary>
        private static readonly int[] RShift = new int[] { 0, 8, 16, 24 };

        /// <summary>
        /// Configuration space access used to read the device registers
        /// </summary>
        protected IPciExpressCfg _cfg;

        /// <summary>
        /// Revision id and class code register value
        /// </summary>
        protected readonly uint _revIdClassCode;

        /// <summary>
        /// Header type register value, including the multifunction bit
        /// </summary>
        protected readonly byte _headerType;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the bus/device/function of the device
        /// </summary>
        public BdfEx Bdf { get; protected set; }

        /// <summary>
        /// Gets the PCI vendor Id
        /// </summary>
        public ushort VendorID { get; protected set; }

        /// <summary>
        /// Gets the PCI device Id
        /// </summary>
        public ushort DeviceID { get; protected set; }

        /// <summary>
        /// Gets header type
        /// </summary>
        public byte HeaderType
        {
            get
            {
                // Clears bit 7, so a raw header byte of 0x81 reads as type 1 here.
                return (byte)(_headerType & PCICFG_MASK_HEADER_TYPE); // remove multi function device bit
            }
        }
        /// <summary>
        /// Gets a value indicating whether or not the device is a multifunction device
        /// </summary>
        public bool IsMultifunctionDevice
        {
            get
            {
                // Tests bit 7 of the raw cached header byte; 0x81 gives true and 0x01 gives false.
                return ((_headerType & PCICFG_BITMASK_MULTIFUNCTION_DEVICE) == PCICFG_BITMASK_MULTIFUNCTION_DEVICE);
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the device is enabled.
        /// </summary>
        public bool IsEnabled
        {
            // Reads the low byte of the command register live on every call, so the result follows
            // the current hardware state rather than the values cached at construction.
            get
            {
                // grab the command register
                UInt32 pciCmd = this.GetRegVal08(PCI_DEV_COMMAND_REG_OFFSET);
                // check the IO, MMIO and bus master bits
                if ((pciCmd & 0x7) != 0)
                    return true;

                // Reached only when I/O space, memory space and bus master (bits 0-2) are all
                // clear; a command byte of 0x04 returns true and 0x00 returns false.
                return false;
            }
        }

        /// <summary>
        /// Gets Class Info: includes ClassCode, SubClassCode, ProgIf (Programming Interface)
        /// </summary>
        public UInt32 ClassInfo
        {
            get
            {
                // Drops the revision byte and leaves class, subclass and programming interface as
                // a 24-bit value; 0x0C033000 becomes 0x0C0330.
                return (_revIdClassCode >> 8); 
            }
        }

        /// <summary>
        /// Gets the device revision ID
        /// </summary>
        public byte RevId
        {
            get
            {
                // All four byte getters decode the dword cached at construction, so they never
                // touch the hardware.
                return GetByteOffset(_revIdClassCode, PCICFG_BYTEOFFSET_REVID);
            }
        }

        /// <summary>
        /// Gets a value indicating the device programmming interface
        /// </summary>
        public byte ProgIf
        {
            get
            {
                return GetByteOffset(_revIdClassCode, PCICFG_BYTEOFFSET_PROGIF);
            }
        }

        /// <summary>
        /// Gets the device subclass code
        /// </summary>
        public byte SubclassCode
        {
            get
            {
                return GetByteOffset(_revIdClassCode, PCICFG_BYTEOFFSET_SUBCLASS_CODE);
            }
        }

        /// <summary>
        /// Gets the device class code
        /// </summary>
        public byte ClassCode
        {
            get
            {
                return GetByteOffset(_revIdClassCode, PCICFG_BYTEOFFSET_CLASS_CODE);
            }
        }

        /// <summary>
        /// Gets the sybsystem device ID
        /// </summary>
        public ushort SubsystemId { get; protected set; }

        /// <summary>
        /// Gets the subsystem vendor ID
        /// </summary>
        public ushort SubsystemVendorId { get; protected set; }
        #endregion // Public Properties

        #region Public Constructors

        /// <summary>
        /// Constructor that reads the device registers through the driver.
        /// </summary>
        /// <param name="bdf">BDF for which this Pci Express device is to be created</param>
        /// <param name="drvLib">IDriverLibAPI instance to read Pci express device registers</param>
        public PciExDevice(BdfEx bdf, IDriverLibAPI drvLib)
        {
            // Wraps the driver in a hardware-backed config reader. _cfg and Bdf must both be
            // assigned before the reads below, because each GetRegVal call uses them.
            _cfg = new PciExpressCfgHw(drvLib);
            // Every read below is keyed by this BDF. A BDF with no device usually reads back all
            // ones, so VendorID becomes 0xFFFF, which IsValidVendorId treats as invalid.
            Bdf = bdf;
            VendorID = GetRegVal16(PCICFG_BYTEOFFSET_VENDORID);
            DeviceID = GetRegVal16(PCICFG_BYTEOFFSET_DEVICEID);
            SubsystemId = GetRegVal16(PCICFG_BYTEOFFSET_SUBSYSTEM_DID);
            SubsystemVendorId = GetRegVal16(PCICFG_BYTEOFFSET_SUBSYSTEM_VID);
            _headerType = GetRegVal08(PCICFG_BYTEOFFSET_HEADERTYPE);
            // Cached once; later changes in config space do not reach RevId, ClassCode and the
            // related getters.
            _revIdClassCode = GetRegVal32(PCICFG_REGOFFSET_REVID_CLASSCODE);
        }

        /// <summary>
        /// Constructor used to create a mock PciExDevice.
        /// </summary>
        /// <param name="bdf">BDF for which this Pci Express device is to be created</param>
        /// <param name="cfg">IPciExpressCfg instance to read Pci express device registers</param>
        public PciExDevice(BdfEx bdf, IPciExpressCfg cfg)
        {
            // Same read sequence as the driver-based constructor, but any IPciExpressCfg can
            // supply the register values.
            _cfg = cfg;
            Bdf = bdf;
            VendorID = GetRegVal16(PCICFG_BYTEOFFSET_VENDORID);
            DeviceID = GetRegVal16(PCICFG_BYTEOFFSET_DEVICEID);
            SubsystemId = GetRegVal16(PCICFG_BYTEOFFSET_SUBSYSTEM_DID);
            SubsystemVendorId = GetRegVal16(PCICFG_BYTEOFFSET_SUBSYSTEM_VID);
            _headerType = GetRegVal08(PCICFG_BYTEOFFSET_HEADERTYPE);
            _revIdClassCode = GetRegVal32(PCICFG_REGOFFSET_REVID_CLASSCODE);
        }

        /// <summary>
        /// Copy Constructor of PciExDevice.
        /// </summary>
        /// <param name="dev">PCIe device from which we are going to derive a new PCIe device</param>
        public PciExDevice(PciExDevice dev)
        {
            // Copies the cached values and shares the same _cfg object without reading any
            // hardware, so both instances read through one configuration accessor.
            this.Bdf = dev.Bdf;
            this.VendorID = dev.VendorID;
            this.DeviceID = dev.DeviceID;
            this.SubsystemId = dev.SubsystemId;
            this.SubsystemVendorId = dev.SubsystemVendorId;
            this._headerType = dev._headerType;
            this._cfg = dev._cfg;
            this._revIdClassCode = dev._revIdClassCode;
        }

        /// <summary>
        /// Construct a Pci Device using known information about it.
        /// </summary>
        /// <param name="bdf">BDF for this device</param>
        /// <param name="vendorId">Vendor ID of this PCI device</param>
        /// <param name="devId">Device ID of this PCI device</param>
        /// <param name="revIdClassCode">revId and classCode for this device - this can be retrieved from GetRegVal32(). the "DWORD" read from offset 8 in the PCI config</param>
        /// <param name="hdrType">The type of header for this pci device</param>
        /// <param name="cfg">IPciExpressCfg for IO</param>
        public PciExDevice(BdfEx bdf, ushort vendorId, ushort devId, uint revIdClassCode, byte hdrType, IPciExpressCfg cfg)
        {
            // Trusts the given IDs and header byte for the cached fields. SubsystemId and
            // SubsystemVendorId are not read here and stay zero.
            Bdf = bdf;
            VendorID = vendorId;
            DeviceID = devId;
            _revIdClassCode = revIdClassCode;
            _headerType = hdrType;
            _cfg = cfg;
            string exceptMsg;
            // Rereads the live vendor and device IDs through cfg and throws if they differ from
            // the values given, so _cfg and Bdf must already be set at this point.
            if (!ValidateDevice(vendorId, devId, out exceptMsg))
                throw new ArgumentOutOfRangeException(exceptMsg);
        }

        private PciExDevice()
        {
        }
        #endregion // Public Constructors

        #region Public Register read/write methods
        /// <summary>
        /// Get value in PCI config space for this device at the offset given.
        /// </summary>
        /// <param name="regOffset">PCI offset for which value is requested</param>
        /// <returns>UInt32 value of the register read</returns>
        public UInt32 GetRegVal32(uint regOffset)
        {
            // All three read widths pass this instance's Bdf, so reads only ever reach the
            // function this object was built for.
            return _cfg.GetPciRegVal32(Bdf, regOffset);
        }

        /// <summary>
        /// Get value in PCI config space for this device at the offset given.
        /// </summary>
        /// <param name="regOffset">PCI offset for which value is requested</param>
        /// <returns>UInt16 value of the register read</returns>
        public UInt16 GetRegVal16(uint regOffset)
        {
            return _cfg.GetPciRegVal16(Bdf, regOffset);
        }

        /// <summary>
        /// Get value in PCI config space for this device at the offset given.
        /// </summary>
        /// <param name="regOffset">PCI offset for which value is requested</param>
        /// <returns>Byte value of the register read</returns>
        public byte GetRegVal08(uint regOffset)
        {
            return _cfg.GetPciRegVal08(Bdf, regOffset);
        }

        /// <summary>
        /// Gets the value at the register at the offset after reading the BarOffset to find its location in memory
        /// If you are reading a bar that is a BXT, then barOffset should be 0x70.  If it is and EHCI, then the value should be 0x10.
        /// </summary>
        /// <param name="barOffset">PCI offset of the BAR</param>
        /// <param name="regOffset">Offset into the memory mapped by the BAR where you want the read</param>
        /// <param name="memBaseAddr">the memory base address of where the offset resides.  This is an OUTPUT variable.</param>
        /// <returns>UInt32 value of the register read</returns>
        public UInt32 GetBAROffsetReg32(uint barOffset, uint regOffset, out ulong memBaseAddr)
        {
            // A return of 0 is ambiguous: it can mean an unusable BAR or a register that really
            // reads zero.
            UInt32 retVal = 0;
            bool is64Bit;
            // Can throw ArgumentException for an offset outside the header's BAR range, and that
            // exception reaches the caller unchanged.
            memBaseAddr = GetMemBaseAddressReg(barOffset, out is64Bit);
            // addr is word aligned physical address
            if (memBaseAddr == 0)
            {
                // memBaseAddr has already been set to 0, so callers can tell this case apart by
                // checking it.
                string msg = string.Format("GetBAROffsetRegister32 BDF({0},{1},{2}{3}) BAR offset 0x{4:X} is ZERO.", Bdf.Segment, Bdf.Bus, Bdf.Device, Bdf.Function, barOffset);
                Logger.Write(msg, THIS_MODULE, Verbose);
                return retVal;
            }
            // Physical address is base plus register offset, for example 0xFED00000 + 0x10 =
            // 0xFED00010.
            ulong addr = memBaseAddr + regOffset;
            //read reg via PCI MMIO read
            IDriverLibAPI drvLib;
            try
            {
                // The MMIO read uses the driver singleton, not the IDriverLibAPI or IPciExpressCfg
                // given at construction, so a substitute cfg does not redirect this read.
                drvLib = ManagedDriverLib.Instance;
            }
            catch (TypeInitializationException ex)
            {
                // Wraps a failed singleton initialization in DriverLibException and keeps only the
                // inner message.
                throw new DriverLibException("Unable to access driver in PciExDevice.cs due to error: " + (ex.InnerException ?? ex).Message);
            }

            retVal = drvLib.MMIoRead_32(addr);
            return retVal;

        }

        /// <summary>
        /// Get PCIe MMIO window memory base address for a PCI device based on specified offset in BAR map (<= 32-bit)
        /// </summary>
        /// <param name="barOffset">pci bar offset</param>
        /// <param name="is64Bit">Flag indicates if bar is 64-bit memory type</param>
        /// <returns>the "physical" memory address the BAR contains - it may be a 32-bit BAR or a 64 bit BAR so it has to be returned as a verly large unsigned int</returns>
        public ulong GetMemBaseAddressReg(uint barOffset, out bool is64Bit)
        {
            // Cleared first so that every early return reports a non-64-bit result.
            is64Bit = false;
            uint pciBarStartingOffset;
            uint pciBarEndingOffset;
            // try to determine ending BAR offset from master cfg space
            if (!setOffsetFromHeaderType(out pciBarStartingOffset, out pciBarEndingOffset))
            {
                // Header types 2 and 3 have no BAR range here, so the method returns 0 instead of
                // throwing.
                string msg = string.Format("PCI device not an endpoint or bridge BDF({0},{1},{2},{3})", Bdf.Segment, Bdf.Bus, Bdf.Device, Bdf.Function);
                Logger.Write(msg, THIS_MODULE, Interm);
                return 0;
            }
            // Inclusive range check: an endpoint accepts 0x10-0x24 and a bridge accepts 0x10-0x14,
            // so 0x18 on a bridge throws.
            if (barOffset < pciBarStartingOffset || barOffset > pciBarEndingOffset)
            {
                string msg = string.Format("GetBaseAddressReg error for BDF({0},{1},{2},{3}), start =  0x{5:X}, end = 0x{6:X}, requested offset = 0x{4:X}", Bdf.Segment, Bdf.Bus, Bdf.Device, Bdf.Function, barOffset, pciBarStartingOffset, pciBarEndingOffset);
                Logger.Write(msg, THIS_MODULE, High);
                throw new ArgumentException(msg);
            }
            // Reads the BAR live from config space rather than from any cached value.
            UInt32 barVal = GetRegVal32(barOffset);

            // setup the base address to return
            if (barVal == 0)
            {
                // A BAR of all zeros returns 0 before its type bits are decoded.
                string msg = string.Format("GetBaseAddressReg BDF({0},{1},{2}{3}), BAR at offset: 0x{4:X} is ZERO.", Bdf.Segment, Bdf.Bus, Bdf.Device, Bdf.Function, barOffset);
                Logger.Write(msg, THIS_MODULE, Interm);
                return 0;
            }

            // check IO or MMIO bit; making sure BAR type is MMIO
            if ((barVal & BITMASK_PCIBAR_TYPE) != 0)
            {
                // Bit 0 set marks an I/O BAR, which has no memory address to return.
                string msg = string.Format("GetBaseAddressReg BDF({0},{1},{2},{3}), BAR at offset: 0x{4:X} is an I/O BAR, bit 0 is 1, 0x{5:X}.", Bdf.Segment, Bdf.Bus, Bdf.Device, Bdf.Function, barOffset, barVal);
                Logger.Write(msg, THIS_MODULE, Interm);
                return 0;
            }

            UInt64 memBaseAddr = 0;
            // Bits 2-1 give the memory type: 0 means 32-bit and 2 means 64-bit. Values 1 and 3
            // match neither branch below and return 0 with is64Bit false.
            UInt32 barType = ((uint)barVal & BITMASK_PCIBAR_SIZE) >> 1;
            // Masks off the flag bits so only address bits stay; 0xF0000004 becomes 0xF0000000.
            barVal = barVal & BITMASK_PCIBAR;
            if (barType == 0)
            {
                // 32-bit BAR
                memBaseAddr = System.Convert.ToUInt64(barVal);
            }
            else if (barType == 0x2)
            {
                // 64-bit BAR
                // make sure a second BAR still exists, and thus mem addr is fully contained inside the BAR map.
                if (barOffset + BAR_SIZE > pciBarEndingOffset)
                {
                    // The upper half sits in the next dword, so a 64-bit BAR in the last slot has
                    // no partner. On a bridge, 0x14 + 4 = 0x18 is past 0x14, so only 0x10 can hold
                    // a 64-bit BAR.
                    string msg = string.Format("64 bit BAR extends past BAR range offset + 4 = 0x{0:X}, last BAR offset = 0x{1:X}", barOffset+4, pciBarEndingOffset);
                    Logger.Write(msg, THIS_MODULE, Interm);
                    throw new ArgumentException(msg);
                }
                // Upper 32 bits come from the next BAR slot. With 0xF0000004 at 0x10 and
                // 0x00000004 at 0x14 the result is 0x4_F0000000.
                memBaseAddr = System.Convert.ToUInt64(GetRegVal32(barOffset + BAR_SIZE));
                memBaseAddr = memBaseAddr << 32;
                memBaseAddr = memBaseAddr | System.Convert.ToUInt64(barVal);
                is64Bit = true;
            }
            // Return the memory base address we read
            return memBaseAddr;
        }
        #endregion // Public Register read/write methods

        #region Public methods
        /// <summary>
        /// Determines based on the header type which bars should be used and returns the starting offset and ending offset for the bars
        /// </summary>
        /// <param name="startingOffset">If the method returns true, then this will be the cfg offset for bar zero of a PCI device with header type zero or 1</param>
        /// <param name="endingOffset">If the method returns true, this will be the last cfg offset for a bar in PCI header type zero or 1</param>
        /// <returns>true if the header type is zero or one, false if it is some other header type</returns>
        public bool setOffsetFromHeaderType(out uint startingOffset, out uint endingOffset)
        {
            // Outputs are zeroed so that callers see 0 for both on the false path.
            startingOffset = 0;
            endingOffset = 0;
            // For possible future variation of mask values mirroring PCIe masks, we are keeping these fields here as local instead of constants
            const int PCI_CONFIG_HEADER_TYPE_MASK = 0x03;
            // Uses the cached raw header byte masked to bits 1-0, so the multifunction bit never
            // changes the case chosen.
            switch (_headerType & PCI_CONFIG_HEADER_TYPE_MASK)
            {
                // Type 0 (endpoint) has six BARs, at 0x10 through 0x24.
                case 0:
                    startingOffset = PCI_CONFIG_FIRST_BAR_OFFSET;
                    endingOffset = PCI_CONFIG_ENDPOINT_LAST_BAR_OFFSET;
                    return true;
                // Type 1 (bridge) has two BARs, at 0x10 and 0x14.
                case 1:
                    startingOffset = PCI_CONFIG_FIRST_BAR_OFFSET;
                    endingOffset = PCI_CONFIG_BRIDGE_LAST_BAR_OFFSET;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Traverse PCI capability registers to find a specific capability values
        /// </summary>
        /// <param name="firstCapOffset">start offset</param>
        /// <param name="requiredValue">the required value</param>
        /// <returns>true if fouund</returns>
        public bool FindCapIDValue(uint firstCapOffset, uint requiredValue)
        {
            // Each entry is read as a dword with the capability ID in bits 7-0 and the next
            // pointer in bits 15-8. An offset of 0 ends the walk at once and returns false.
            UInt32 nextCap = firstCapOffset;
            int LOOP_LIMIT = 20;
            int loopCnt = 0;
            string capStr = "";
            // The post-increment stops the walk after 20 entries even if the pointers form a loop.
            while ((nextCap > 0) && (loopCnt++ < LOOP_LIMIT))
            {
                uint temp = GetRegVal32(nextCap);
                // Collects each raw dword so the log shows every entry that was visited.
                capStr += string.Format("{0:X}, ", temp);
                // Only the ID byte is compared, so a requiredValue above 0xFF can never match. For
                // 0x00905001 the ID is 0x01.
                if ((temp & BYTE_MASK) == requiredValue)
                {
                    Logger.Write(string.Format("EHCI Cap ID Values found [{0}]", capStr), THIS_MODULE, Low);
                    return true;
                }

                // For 0x00905001 this gives 0x5000, and the shift below turns it into offset 0x50.
                nextCap = (temp & CAPID_NEXT_PTR_MASK);   // get the pointer to the next cap id register
                nextCap = nextCap >> 8;
            }
            Logger.Write(string.Format("EHCI Cap ID Values found [{0}]", capStr), THIS_MODULE, Low);
            return false;
        }

        /// <summary>
        /// Returns a string representing the device configuration (as shown in WinDbg)
        /// </summary>
        /// <returns>String representing the device configuration</returns>
        public string AsString()
        {
            // Formats cached fields only, so building the string never touches hardware.
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("BDF({0},{1},{2},{3}):\tVid: 0x{4:X4},\tDid: 0x{5:X4},\t",
                                        this.Bdf.Segment, this.Bdf.Bus, this.Bdf.Device, this.Bdf.Function, this.VendorID, this.DeviceID));
            sb.Append(String.Format("SSId: 0x{0:X4},\tSSVid: 0x{1:X4},\tHdrType: 0x{2:X2},\tClass: 0x{3:X2},\tSubClass: 0x{4:X}, \tIsMultiFunction: {5}",
                                        this.SubsystemId, this.SubsystemVendorId, this.HeaderType, this.ClassCode, this.SubclassCode, this.IsMultifunctionDevice));
            return sb.ToString();
        }

        /// <summary>
        /// Validate that this is the device we think it is. THis is a very very useful debug tool.
        /// </summary>
        public bool ValidateDevice(ushort targetVid, ushort targetDid, out string message)
        {
            // Reads the IDs live rather than from the cached properties, so a device that has
            // changed or gone away is caught.
            var targetDevId = GetRegVal16(PCICFG_BYTEOFFSET_DEVICEID);
            var targetVenId = GetRegVal16(PCICFG_BYTEOFFSET_VENDORID);

            if ((targetVid != targetVenId) || (targetDevId != targetDid))
            {
                // Takes the caller's method name from stack frame 1; when the validating
                // constructor is the caller, this is ".ctor".
                var caller = new StackTrace().GetFrame(1).GetMethod().Name;
                string msg = string.Format("{0} device at BDF({1},{2},{3},{4}) incompatible with VID(0x{5:X}/DID(0x{6:X}). "
                                           + "Device at BDF({1},{2},{3},{4}) has VID(0x{7:X}/DID(0x{8:X})", caller, this.Bdf.Segment, this.Bdf.Bus, this.Bdf.Device, this.Bdf.Function, targetVid, targetDid, targetVenId, targetDevId);
                Logger.Write(msg, THIS_MODULE, High);
                message = msg;
                return false;
            }
            // Set to empty on success so the out parameter always has a value.
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Returns false if the device is not a bridge
        /// </summary>
        /// <param name="secondaryBus">OUTPUT: the secondary busses from the bridge</param>
        /// <returns>True if found</returns>
        public bool FindSecondaryBus(out byte secondaryBus)
        {
            secondaryBus = 0;
            // Compares the masked header type, so a multifunction bridge with raw byte 0x81 still
            // qualifies.
            if (HeaderType != PCI_BRIDGE_HEADER_TYPE)
            {
                Logger.Write(string.Format("FindSecondaryBus: No secondary bus for {0}, header type ({1}).", this.Bdf.AsString(), this.HeaderType), THIS_MODULE, Interm);
                return false;
            }
            // The secondary bus is the bus directly behind the bridge; with the subordinate value
            // it gives an inclusive range, such as secondary 2 and subordinate 5 covering buses
            // 2-5.
            secondaryBus = GetRegVal08((byte)PCI_CONFIG_SECONDARY_BUS);
            return true;
        }

        /// <summary>
        /// Returns false if the device is not a bridge
        /// </summary>
        /// <param name="subordinateBus">OUTPUT: the subordinate bus from the bridge</param>
        /// <returns>True if found</returns>
        public bool FindSubordinateBus(out byte subordinateBus)
        {
            subordinateBus = 0;
            if (HeaderType != PCI_BRIDGE_HEADER_TYPE)
            {
                Logger.Write(string.Format("FindSubordinateBus: No subordinate bus for {0}, header type ({1}).", this.Bdf.AsString(), this.HeaderType), THIS_MODULE, Interm);
                return false;
            }
            // Highest bus number reachable below this bridge, read live from byte 0x1A.
            subordinateBus = this.GetRegVal08((byte)PCI_CONFIG_SUBORDINATE_BUS);
            return true;
        }

        /// <summary>
        /// Checks if this Pci device is on the same pci segment and bus as the passed in BDF.
        /// </summary>
        /// <param name="bdf"></param>
        /// <returns></returns>
        public bool IsLegacy(BdfEx bdf)
        {
            // Device and function are ignored: BDF (0,0,31,3) compared with (0,0,2,0) returns
            // true.
            if (Bdf.Segment == bdf.Segment && Bdf.Bus == bdf.Bus)
                return true;

            return false;
        }

        /// <summary>
        /// Given a device, parses its config space to determine if it is indeed a PCI Express device.
        /// </summary>
        /// <returns>True if device is PCI Express.</returns>
        public bool IsPciExpress()
        {
            // If this is a valid vendor ID we know that this device space is valid
            if (GetRegVal16(PCICFG_BYTEOFFSET_VENDORID) == INVALID_PCI_VENDOR_ID)
            {
                // 0xFFFF is what an absent function reads, so the later registers would be
                // meaningless.
                return false;
            }

            // Check if Capabilities Register (0x6 - bit 4)
            UInt16 tempVal = GetRegVal16(PCI_STATUS_REG);
            // Status bit 4 set means a capabilities list exists; without it the method returns
            // false.
            if ((tempVal & 0x10) == 0x10)
            {
                // Byte 0x34 points to the first capability entry. Each entry has its ID at the
                // pointer and the next pointer one byte after it.
                uint Cap = GetRegVal08(CAPABILITY_LIST_POINTER_OFFSET);     // is the first offset
                // First check current byte in the list if it is PCI Express
                tempVal = GetRegVal08(Cap);
                // ID 0x10 identifies the PCI Express capability, and the first match ends the
                // walk.
                if (tempVal == IS_PCI_EXPRESS_CAPABILITY_STRUCTURE)
                    return true;

                // Get pointer to next entry on the list (if at the end of list it is Zero)
                UInt16 nextCap = GetRegVal08(Cap + 1);

                //Loop to see if there is another capability structure
                while (nextCap != 0)
                {
                    // The walk ends only when a next pointer of 0 is read.
                    Cap = nextCap;
                    // Check if the current capability structure is a PCI Express
                    tempVal = GetRegVal08(Cap);
                    if (tempVal == IS_PCI_EXPRESS_CAPABILITY_STRUCTURE)
                        return true;
                    // Get pointer to next entry on the list (if at the end of list it is Zero)
                    nextCap = GetRegVal08(Cap + 1);
                }
            }
            return false;
        }
        /// <summary>
        /// Gets a value indicating whether or not the device has an offset that reads 0x40 for the port type.
        /// </summary>
        /// <returns>A value indicating whether or not the device has an offset that when and'id with 0xF0 gives 0x40.</returns>
        public bool IsRootPort()
        {
            // Check if Capabilities Register (0x6 - bit 4)
            if ((GetRegVal16(PCI_STATUS_REG) & 0x10) != 0x10)
            {
                // Capabilities list doesn't exist on this hardware
                Logger.Write(string.Format("IsRootPort: Capability list does not exist. {0}).", this.Bdf.AsString()), THIS_MODULE, Interm);
                // A function with no capabilities list cannot carry a PCI Express capability, so
                // it cannot be a root port.
                return false;
            }

            // The walk is the same as in IsPciExpress, but the answer is decided by the first PCI
            // Express capability found.
            uint Cap = GetRegVal08(CAPABILITY_LIST_POINTER_OFFSET);     // is the first offset
            // First check current byte in the list if it is PCI Express
            if (GetRegVal08(Cap) == IS_PCI_EXPRESS_CAPABILITY_STRUCTURE)
            {
                // The 16-bit register two bytes after the capability ID holds the port type in
                // bits 7-4. 0x0042 masked with 0xF0 gives 0x40, a root port; 0x0002 gives 0, not a
                // root port.
                if ((GetRegVal16(Cap + CAPABILITY_LIST_OFFSET_RELATIVE_TO_ID) & ROOT_PORT_MASK) != ROOT_PORT_TYPE_FIELD_VALUE)
                {
                    Logger.Write(string.Format("IsRootPort: Device is not a root port {0}, Device ID (0x{1}).", this.Bdf.AsString(), this.DeviceID.ToString("X")), THIS_MODULE, Interm);
                    return false;
                }
                return true;
            }

            // Get pointer to next entry on the list (if at the end of list it is Zero)
            UInt16 nextCap = GetRegVal08(Cap + 1);

            //Loop to see if there is another capability structure
            while (nextCap != 0)
            {
                // Moves to the next entry; a PCI Express capability found here is judged the same
                // way as the first.
                Cap = nextCap;

                // Check if the current capability structure is a PCI Express
                if (GetRegVal08(Cap) == IS_PCI_EXPRESS_CAPABILITY_STRUCTURE)
                {
                    if ((GetRegVal16(Cap + CAPABILITY_LIST_OFFSET_RELATIVE_TO_ID) & ROOT_PORT_MASK) != ROOT_PORT_TYPE_FIELD_VALUE)
                    {
                        Logger.Write(string.Format("IsRootPort: Device is not a root port {0}, Device ID (0x{1}).", this.Bdf.AsString(), this.DeviceID.ToString("X")), THIS_MODULE, Interm);
                        return false;
                    }
                    return true;
                }

                // Get pointer to next entry on the list (if at the end of list it is Zero)
                nextCap = GetRegVal08(Cap + 1);
            }

            // Reached when the list holds no PCI Express capability at all.
            Logger.Write(string.Format("IsRootPort: Device is not a root port {0}, Device ID (0x{1}).", this.Bdf.AsString(), this.DeviceID.ToString("X")), THIS_MODULE, Interm);
            return false;
        }

        /// <summary>
        /// Returns whether or not the vendor ID is valid
        /// </summary>
        /// <param name="vId">Vendor ID to be checked for validity</param>
        /// <returns>True if the Vendor ID is not the value 0xFFFF.  False if it is.</returns>
        public static bool IsValidVendorId(ushort vId)
        {
            // Checks only the 0xFFFF value; every other ID, zero included, counts as valid.
            return vId != INVALID_PCI_VENDOR_ID;
        }

        /// <summary>
        /// Returns whether or not the command register is set to disabled
        /// </summary>
        /// <param name="cmdReg">Command Register that is to be checked for disabled state</param>
        /// <returns>True if the IO and memory space bits of the Command Register are off.  False if one or more of them are on.</returns>
        public static bool IsCommandRegSetToDisabled(ushort cmdReg)
        {
            // Tests bits 0 and 1 only: 0x0004 returns true and 0x0006 returns false.
            return (cmdReg & BIT_MASK_PCI_CMD) == 0;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets a byte of the register value It works like this: You have UInit32 - regVal.  Let's pretend it is 0x92CDF4A5
        /// calling GetByteOffset(regVal, 0) would give you A5.  GetByteOffset(regVal, 1) would give F4.  
        /// Calling GetByteOffset(regVal, 0x93) would THROW an exception.
        /// </summary>
        /// <param name="regVal">register to offset into</param>
        /// <param name="byteOffset">byte to shift and return.  This must be zero, one, two, or three</param>
        /// <returns>byte value at that offset</returns>
        private static byte GetByteOffset(uint regVal, int byteOffset)
        {
            // Indexes RShift, so valid offsets map to shifts of 0, 8, 16 and 24 bits.
            if (byteOffset < 0 || byteOffset > RShift.Length)
            {
                string exceptMsg = string.Format("PciExDevice.GetByteOffset: incorrect offset {0}.  Must be between 0 and {1}.", byteOffset, RShift.Length);
                Logger.Write(exceptMsg, THIS_MODULE, High);
                throw new ArgumentOutOfRangeException("byteOffset", exceptMsg);
            }

            // Shifts by 8 times the offset and keeps the low byte: 0x0C033000 at offset 3 gives
            // 0x0C.
            return (byte)(regVal >> RShift[byteOffset] & BYTE_MASK);
        }
        #endregion
    } // class PciExDevice
} // namespace Intel.PVT.Detection.Platform.PlatformLib.PciExpress

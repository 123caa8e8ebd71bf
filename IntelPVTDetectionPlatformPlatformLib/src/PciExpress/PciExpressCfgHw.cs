/*
 * Reads PCI configuration registers through the memory-mapped configuration space that the ACPI
 * MCFG table describes. The constructor parses the first MCFG table, rejects it on a bad checksum
 * and records the segment range covered by its allocation structures. Each read validates the BDF,
 * finds the allocation structure for the segment and adds the bus, device, function and offset
 * strides to its base address. It then performs a 32-bit MMIO read through the driver library.
 * Narrower reads pick bytes out of an aligned DWORD, and the 64-bit read joins two DWORD reads.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Microsoft.Practices.EnterpriseLibrary.Logging; 


namespace Intel.PVT.Detection.Platform.PlatformLib.PciExpress
{
    public class PciExpressCfgHw : IPciExpressCfg
    {
        public const int CFGOFFSET_VID = 0;
        public const int CFGOFFSET_DEVID = 0x2;
        public const int CFGOFFSET_REVID_CLASSCODE = 0x08;
        public const int CFGOFFSET_HEADER_TYPE = 0xE;
        public const int CFGOFFSET_SECONDARY_BUS = 0x19;
        public const int CFGOFFSET_SUBORDINATE_BUS = 0x1a;
        public const int CFGOFFSET_SUBSYSTEM_DID = 0x2e;
        public const int CFGOFFSET_SUBSYSTEM_VID = 0x2c;        
        public const uint INVALID_VID = 0xFFFF;
        private const uint MASK_WORD = 0x0000FFFF;
        private const uint MASK_BYTE = 0xFF;
        private const string THIS_MODULE = "PciExpressCfgHw";
        /// <summary>
        /// Starts at the highest ushort while _maxSeg starts at 0, so the first allocation
        /// structure sets both; with no structures, every segment fails VerifySegment.
        /// </summary>
        private ushort _minSeg = 0xFFFF;
        private ushort _maxSeg;
        private IList<AddressAllocationStruct> _allocationStructs;
        private readonly IDriverLibAPI _drvLib;
        /// <summary>
        /// Static, so each new instance reparses MCFG and replaces the table that Mcfg returns to
        /// all code.
        /// </summary>
        private static McfgTable _tbl;

        public PciExpressCfgHw(IDriverLibAPI drvLib)
        {
            _drvLib = drvLib;
            Init(drvLib);
        }

        #region IPciExpressCfgHw
        public static McfgTable Mcfg
        {
            get { return PciExpressCfgHw._tbl; }
        }

        public ushort MaxSegment
        {
            get { return _maxSeg; }
        }           

        public ushort MinSegment
        {
            get { return _minSeg; }
        }

        /// <summary>
        /// Finds the allocation structure whose SegGrpNum equals the segment number.
        /// </summary>
        public byte GetStartBus(ushort seg)
        {
            VerifySegment(seg);
            return GetAllocationStructForSegment(seg).StartBus;
        }

        public byte GetEndBus(ushort seg)
        {
            VerifySegment(seg);
            return GetAllocationStructForSegment(seg).EndBus;
        }

        public uint GetPciRegVal32(BdfEx bdf, uint regOffset)
        {
            ValidateBdf(bdf);

            ulong hostAddr = GetHostAddressForPciExDevice(bdf, regOffset);
            return _drvLib.MMIoRead_32(hostAddr);    
        }

        /// <summary>
        /// Returns a 64-bit register value at the configuered MMIO
        /// offset. This method is for mmio addresses that are one hundered percent
        /// pure MMIO addresses.
        /// </summary>
        /// <param name="bdf"></param>
        /// <param name="regOffset"></param>
        /// <returns></returns>
        public ulong GetPciRegVal64(BdfEx bdf, uint regOffset)
        {
            ValidateBdf(bdf);
            //NOTE: NEVER CHANGE THIS. To loose the reads you'll break the driver.
            // The MMIO's need to be read using a 32 bit specific instruction in the driver lib, reading them using MMIORead_64 causes issue.
            // An issue we had reading them as 64 bit values using the method below was a QWORD read performed 2+bytes(multiples of the 2 byte register size) after a 2 byte read,
            // causing the base to be off by 2bytes(1 register) by the time it was added to the offset.
            // This would cause the MMIO to be off by 2 bytes (1 register). This impacted the clock divisor value which caused off speed IMCs(ex: rd trained values) on 1867 systems.
            ulong hostAddrBase = GetHostAddressForPciExDevice(bdf, regOffset);
            ulong hostAddrOffset = hostAddrBase + 4;
            // Reads the low DWORD at the base and the high DWORD at base + 4 and joins them, so
            // reads of 0x11223344 and 0x55667788 give 0x5566778811223344.
            uint lowDword = _drvLib.MMIoRead_32(hostAddrBase);
            return ((ulong)_drvLib.MMIoRead_32(hostAddrOffset) << 32) | lowDword;
        }

                
        public ushort GetPciRegVal16(BdfEx bdf, uint regOffset)
        {
            ValidateBdf(bdf);
            // get alinged dword address
            uint dwordOffset = (regOffset >> 2) << 2;
            // Clearing the low two bits aligns the offset down, e.g. 0x0E becomes 0x0C; the read
            // is then shifted right by (0x0E - 0x0C) * 8 = 16 bits to bring the word at 0x0E to
            // the bottom.
            ulong hostAddr = GetHostAddressForPciExDevice(bdf, dwordOffset);
            uint readData = _drvLib.MMIoRead_32(hostAddr);      
            uint shift = (regOffset - dwordOffset) * 8;
            return (ushort)((readData >> (int)shift) & MASK_WORD);
        }
        
        public byte GetPciRegVal08(BdfEx bdf, uint regOffset)
        {
            ValidateBdf(bdf);
            // Uses the same alignment as the 16-bit read: offset 0x19 reads the DWORD at 0x18 and
            // shifts it by 8 to return its second byte.
            uint dwordOffset = (regOffset >> 2) << 2;
            ulong hostAddr = GetHostAddressForPciExDevice(bdf, dwordOffset);
            uint readData = _drvLib.MMIoRead_32(hostAddr);  
            uint shift = (regOffset - dwordOffset) * 8;
            return (byte)((readData >> (int)shift) & MASK_BYTE);
        }

        /// <summary>Get the absolute address for the specified bdf and offset.</summary>
        /// <param name="bdf">Bus,Device,Function</param>
        /// <param name="regOffset">Offset from start of config space for bdf.</param>
        /// <returns>Absolute address for requested device and offset.</returns>
        /// <remarks>This is not good PCIe, but was provided for compatibility with other code.</remarks>
        public ulong GetHostAbsoluteAddressForPciExDevice(BdfEx bdf, uint regOffset)
        {
            // Validates the BDF, then returns the same address the register reads use.
            ValidateBdf(bdf);
            return GetHostAddressForPciExDevice(bdf, regOffset);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Reads the MCFG table and determines the range of segments; lookups match the allocation
        /// structures' segment group numbers.
        /// </summary>
        private void Init(IDriverLibAPI drvLib)
        {           
            if (drvLib == null)
            {
                Logger.Write("Error initializing PciExpressCfgHw, null driver lib.", THIS_MODULE, 1);
                throw new ArgumentNullException("drvLib", "Error initializing PciExpressCfgHw, null driver lib.");
            }

            // Only the first MCFG table is used; if the lookup returns no table, indexing [0]
            // throws.
            _tbl = new McfgTable(ACPIRegistryTables.Instance.GetTable("MCFG")[0].RawBytes);
            // A bad checksum stops construction with a DetectionException, so no instance is built
            // from that table.
            if (!_tbl.IsChecksumValid)
            {
                throw new DetectionException("The ACPI table 'MCFG' has an invalid checksum, the system cannot continue.");
            }

            _allocationStructs = _tbl.GetAllocStructs();
            foreach (AddressAllocationStruct allocationStruct in _allocationStructs)
            {
                // The segment range spans the lowest to the highest SegGrpNum; structures for
                // segments 0 and 1 give MinSegment 0 and MaxSegment 1.
                _maxSeg = Math.Max(_maxSeg, allocationStruct.SegGrpNum);
                _minSeg = Math.Min(_minSeg, allocationStruct.SegGrpNum);
            }
        }

        /// <summary>
        /// Validates that the segment number is within the allowable range
        /// </summary>
        /// <param name="seg"></param>
        private void VerifySegment(ushort seg)
        {
            if (seg < _minSeg || seg > _maxSeg)
            {
                // Frame 1 is the method that called VerifySegment, and its name goes into the
                // message to show which accessor got the bad segment.
                string caller = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
                String message = string.Format("{0} called with out of bounds segment {1}, must be between {2} and {3}", caller, seg, _minSeg, _maxSeg);
                Logger.Write(message, THIS_MODULE, 1);
                throw new ArgumentOutOfRangeException("seg", message);
            }            
        }

        private static void ValidateBdf(BdfEx bdf)
        {            
            string caller = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
            ushort seg = bdf.Segment;
            ushort bus = bdf.Bus;
            ushort dev = bdf.Device;
            ushort func = bdf.Function;

            // The bus must be at most 255, the device at most 31 and the function at most 7, so a
            // BDF with device 32 or function 8 throws before any address is built.
            if (seg > 0xffff || bus > 0xff || dev > 0x1f || func > 0x7)           
            {                
                throw new ArgumentOutOfRangeException("bdf", String.Format("{0} is trying to read bad BDF({1},{2},{3},{4})", caller, seg, bus, dev, func));
            }
        }

        private AddressAllocationStruct GetAllocationStructForSegment(uint seg)
        {
            // If no SegGrpNum equals seg, this default struct stays as the result and its IsValid
            // decides whether the lookup throws.
            AddressAllocationStruct allocStruct = new AddressAllocationStruct();
            // Tracks the highest segment seen, for the error message only; after a miss the loop
            // has visited every structure.
            uint maxSeg = 0;
            foreach (AddressAllocationStruct alloc in _allocationStructs)
            {
                if (alloc.SegGrpNum > maxSeg)
                {
                    maxSeg = alloc.SegGrpNum;
                }

                if (alloc.SegGrpNum == seg)
                {
                    allocStruct = alloc;
                    break;
                }
            }

            if (allocStruct.IsValid == false)
            {
                throw new DetectionException(String.Format("Unable to find segment number {0}, highest segment is {1}", seg, maxSeg));
            }

            return allocStruct;
        }

        /// <summary>
        /// Dereferences the ACPI address to provide the appropriate host address for the device
        /// </summary>
        /// <param name="bdf"></param>
        /// <param name="regOffset"></param>
        /// <returns></returns>
        internal ulong GetHostAddressForPciExDevice(BdfEx bdf, ulong regOffset)
        {
            // Like GetStartBus, this finds the structure by SegGrpNum rather than by index.
            var baseAddress = GetAllocationStructForSegment(bdf.Segment).BaseAddress;
            return GetHostAddressForPciExDevice(baseAddress, bdf, regOffset);
        }

        /// <summary>
        /// Dereferences the ACPI address to provide the appropriate host address for the device
        /// </summary>
        /// <param name="baseAddress"></param>
        /// <param name="bdf"></param>
        /// <param name="regOffset"></param>
        /// <returns></returns>
        public static ulong GetHostAddressForPciExDevice(ulong baseAddress, BdfEx bdf, ulong regOffset)
        {
            // Follows the PCIe ECAM layout of 1 MB per bus, 32 KB per device and 4 KB per
            // function. For bus 0, device 31, function 2 and offset 0x10, the address is base +
            // 0xF8000 + 0x2000 + 0x10 = base + 0xFA010.
            byte bus = (byte)bdf.Bus;
            uint dev = bdf.Device;
            uint func = bdf.Function;
            // The bus is cast to byte first, so only its low 8 bits count; bus 255 gives
            // 0xFF00000, which fits in a uint.
            uint busAddress = (uint)(bus * (1024 * 1024));
            uint devAddress = dev * 32 * 1024;
            uint funcAddress = func * 4 * 1024;
            return baseAddress + busAddress + devAddress + funcAddress + regOffset;
        }
        #endregion
    }
}

/*
 * Probes a fixed high memory range through the driver's memory-mapped reads to find the
 * authenticated code module, then reads its date, chipset table version, revision and raw dumps at
 * offsets from the start address it found. The driver object, the start address and the chipset
 * table are each fetched once and cached in fields. The first use of AcmStartAddress runs the
 * scan, and that scan also fills the header buffer. GetAcmDate, GetAcmChipsetTableVersion and
 * GetAcmRevision turn any failure into 0, while the dump and address members let exceptions
 * through.
 */
using System;
using Intel.PVT.Detection.Driver.DriverLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Implements IACMData interface to return the ACM data obtained from the platform.
    /// </summary>
    public class ACMDataHw : IACMData
    {
        /// <summary>
        /// Scan range probed in 0x400-byte steps: candidates run from 0xFF000000 to 0xFFFFF800,
        /// which is 16383 probes of two 32-bit reads each when nothing matches.
        /// </summary>
        private const ulong ACM_START_ADDR = 0xFF000000;
        private const ulong ACM_END_ADDR = 0xFFFFFBFF;
        /// <summary>
        /// A candidate matches only when the 32-bit value at offset 0 equals one of these two
        /// module types.
        /// </summary>
        private const uint MODULE_TYPE_FOR_SERVERS = 0x10002;
        private const uint MODULE_TYPE_FOR_CLIENTS = 0x02;
        private const uint ACM_MODULE_TYPE_OFFSET = 0x00;         
        private const uint ACM_MODULE_VENDOR_OFFSET = 0x10;  
        private const uint ACM_DATE_OFFSET = 0x14;                
        /// <summary>
        /// Byte counts of the copied header and of the chipset table; the table sits after a fixed
        /// 0x284-byte header plus a scratch area whose size, read at offset 0x7C, counts 4-byte
        /// units.
        /// </summary>
        private const uint ACM_HEADER_SIZE = 0x18;
        private const uint ACM_CHIPSET_TABLE_SIZE = 0x40;
        private const uint ACM_SCRATCH_SIZE_OFFSET = 0x7C;
        private const uint ACM_CHIPSET_TABEL_VERSION_OFFSET = 0x11;
        private const uint ACM_REVISION_OFFSET = 0x25;
        /// <summary>
        /// Chipset tables with a version byte below 6 are treated as having no revision field.
        /// </summary>
        private const uint ACM_CHIPSET_TABLE_MIN_VERSION = 0x06;
        private const uint ACM_FIXED_HEADER_SIZE = 0x284;
              
        /// <summary>
        /// Filled only by GetAcmHeader; until the scan runs it holds 0x18 zero bytes.
        /// </summary>
        private readonly byte[] _acmHeader = new byte[ACM_HEADER_SIZE];                
        private byte[] _acmChipsetTable;
        /// <summary>
        /// Zero means the scan has not succeeded yet; a found address is never zero because the
        /// scan starts at 0xFF000000.
        /// </summary>
        private ulong _acmStartAddr;
        private IDriverLibAPI _driverLib;

        ///<summary>
        /// Local method for getting DriverLibAPI object from the DriverLIbAPI factory object
        /// </summary>
        /// <returns></returns>
        private IDriverLibAPI GetPvtDriverLibLocally()
        {
            using (new Tracer("DetectionLibFactory"))
            {
                IDriverLibAPI driverObject;
                try
                {
                    // A failure inside the singleton's static initialization surfaces as
                    // TypeInitializationException and is rethrown as DriverLibException carrying
                    // only the inner message.
                    driverObject = ManagedDriverLib.Instance;
                }
                catch (TypeInitializationException exc)
                {
                    throw new DriverLibException("Unable to access driver due to error: " + (exc.InnerException ?? exc).Message);
                }
                return driverObject;
            }
        }

        /// <summary>
        /// Returns the DriverLibAPI object
        /// </summary>
        private IDriverLibAPI DriverLib
        {
            get
            {
                // Created on first use and reused for every later read.
                if (_driverLib == null)
                {
                    _driverLib = GetPvtDriverLibLocally();
                }
                return _driverLib;
            }
        }

        /// <summary>
        /// Returns the Acm Date.
        /// </summary>
        /// <returns></returns>
		public ulong GetAcmDate()
        {
            using (new Tracer("GetACMDataHw"))
            {
                try
                {
                    
                    // Reading AcmStartAddress may run the full scan; if it finds nothing, the
                    // TestFailureException is caught below and 0 is returned, so 0 means the date
                    // could not be read.
                    uint acmDate = DriverLib.MMIoRead_32(AcmStartAddress + ACM_DATE_OFFSET);
                    Logger.Write(string.Format("ACM Date found from hardware,  value = 0x{0:X}", acmDate), "ACMDataHw", (int)LogLevel.Debug);
                    return acmDate;
                }
                catch (Exception ex)
                {
                    Logger.Write("Unable to find ACM Date" + ex.Message, "ACMDataHw", (int)LogLevel.Debug);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns the Acm chipset table version.
        /// </summary>
        /// <returns></returns>
		public ulong GetAcmChipsetTableVersion()
        {
            using (new Tracer("GetAcmDataHw"))
            {
                try
                {                    
                    // Byte 0x11 of the 64-byte chipset table; reading the table may trigger the
                    // scan and 64 driver reads on first use.
                    return AcmChipsetTable[ACM_CHIPSET_TABEL_VERSION_OFFSET];
                }
                catch (Exception ex)
                {
                    Logger.Write("Unable to find ACM chipset table version" + ex.Message, "ACMDataHw", (int)LogLevel.Debug);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns the Acm Revision.
        /// </summary>
        /// <returns></returns>
		public ulong GetAcmRevision()
        {
            using (new Tracer("GetACMDataHw"))
            {
                try
                {
                    var chipsetTableVersion = GetAcmChipsetTableVersion();
                    // This also catches the 0 that GetAcmChipsetTableVersion returns on failure,
                    // so a missing table yields revision 0 without further reads.
                    if (chipsetTableVersion < ACM_CHIPSET_TABLE_MIN_VERSION)
                    {
                        Logger.Write(string.Format("Unsupported chipset ACM table version found. version = 0x{0:X}", chipsetTableVersion), "AcmRevisionHw", (int)LogLevel.Debug);
                        return 0;
                    }

                    // Only three bytes, at table offsets 0x25 to 0x27, go into the first three
                    // slots; the fourth stays zero and the reversal covers just those three.
                    // Example: bytes 01 02 03 become 03 02 01 00, which BitConverter reads on a
                    // little-endian machine as 0x00010203.
                    byte[] acmRevisionValue = new byte[4];
                    for (uint i = 0 ; i < 0x03 ; i++)
                    {
                        acmRevisionValue[i] = AcmChipsetTable[ACM_REVISION_OFFSET + i];
                    }                    
                    Array.Reverse(acmRevisionValue, 0, acmRevisionValue.Length - 1);
                    Logger.Write(string.Format("ACM revision found from hardware,  value = 0x{0:X}", BitConverter.ToUInt32(acmRevisionValue, 0)), "AcmRevisionHw", (int)LogLevel.Debug);
                    return BitConverter.ToUInt32(acmRevisionValue, 0);                    
                }
                catch (Exception ex)
                {
                    Logger.Write("Unable to find ACM revision" + ex.Message, "ACMDataHw", (int)LogLevel.Debug);
                    return 0;
                }
            }
        }
		
        /// <summary>
        /// Returns Acm Chipset table.
        /// </summary>
        public byte[] AcmChipsetTable
        {
            get
            {
                using (new Tracer("GetACMDataHw"))
                {
                    if (_acmChipsetTable == null)
                    {
                        _acmChipsetTable = new byte[ACM_CHIPSET_TABLE_SIZE];
                        // The scratch size counts 4-byte units, so a value of 0x100 puts the table
                        // at 0x284 + 0x400 = 0x684 from the module start; each of the 64 bytes is
                        // then read one at a time.
                        uint acmScratchSize = DriverLib.MMIoRead_32(AcmStartAddress + ACM_SCRATCH_SIZE_OFFSET);
                        ulong chipsetTableOffset = ACM_FIXED_HEADER_SIZE + acmScratchSize * 4;

                        for (uint i = 0; i < ACM_CHIPSET_TABLE_SIZE; i++)
                        {
                            _acmChipsetTable[i] = DriverLib.MMIoRead_8(AcmStartAddress + chipsetTableOffset + i);
                        }
                    }
                    return _acmChipsetTable;
                }
            }
        }

        /// <summary>
        /// Get ACM header
        /// </summary>
        /// <returns></returns>
        public ulong GetAcmHeader()
        {
            using (new Tracer("GetACMDataHw"))
            {                
                // Reads both the type and vendor dwords at each 1 KB boundary and stops at the
                // first candidate whose type is the client or server value and whose vendor value
                // is 0x8086.
                for (ulong addr = ACM_START_ADDR; addr <= ACM_END_ADDR; addr += 0x400)
                {
                    uint typeNum = DriverLib.MMIoRead_32(addr + ACM_MODULE_TYPE_OFFSET);
                    uint vendorValue = DriverLib.MMIoRead_32(addr + ACM_MODULE_VENDOR_OFFSET);
                    if (typeNum == MODULE_TYPE_FOR_CLIENTS || typeNum == MODULE_TYPE_FOR_SERVERS)
                    {
                        if (vendorValue == 0x8086)
                        {
                            // Copies the first 0x18 bytes of the matched module into the header
                            // buffer before returning its address.
                            for (uint i = 0; i < ACM_HEADER_SIZE; i++)
                            {
                                _acmHeader[i] = DriverLib.MMIoRead_8(addr + i);
                            }                               
                                             
                            return addr;
                        }                                               
                    }
                }
                // No match leaves the cached start address at zero, so every later call that needs
                // it repeats the whole scan and throws again.
                Logger.Write("ACM Date NOT found from hardware", "ACMDataHw", (int)LogLevel.Info);
                throw new TestFailureException("Unable to find ACM Date");
            }
        }

        /// <summary>
        /// Returns the ACM Header Dump.
        /// </summary>
        /// <returns></returns>
		public TableData GetAcmHeaderDump()
        {
            // Returns the buffer as it stands without triggering the scan, so it is all zeros
            // unless an address-dependent member ran successfully first.
            return new TableData(_acmHeader);
        }

        /// <summary>
        /// Returns the ACM Chipset Table dump.
        /// </summary>
        /// <returns></returns>
        public TableData GetAcmChipsetTableDump()
        {
            // Unlike the getters above, failures from the scan or the driver reads propagate from
            // here.
            return new TableData(AcmChipsetTable);
        }

        /// <summary>
        /// Returns the ACM start address.
        /// </summary>
        /// <returns></returns>
        public ulong GetAcmStartAddress()
        {
            return AcmStartAddress;
        }

        /// <summary>
        /// Returns the ACM start address.
        /// </summary>
        public ulong AcmStartAddress
        {
            get
            {
                // Zero sentinel: the scan runs on each access until it succeeds once, after which
                // the address is reused.
                if (_acmStartAddr == 0)
                {
                    _acmStartAddr = GetAcmHeader();
                }
                return _acmStartAddr;
            }
        }
    }
}

/*
 * Stands in for PCI Express configuration space using recorded PCIDevice data. A read at a
 * segment, bus, device and function address returns bytes from that device's saved Data, and the
 * segment and bus ranges come from an MCFG table. The constructor first indexes the device list by
 * address, then checks the MCFG checksum and records the lowest and highest segment numbers. Reads
 * for unknown devices or offsets past the data log a warning and return a fixed fallback value,
 * while segment queries outside the recorded range throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class PciExpressCfgSim : IPciExpressCfg
    {
        /// <summary>
        /// One entry per MCFG allocation. GetStartBus and GetEndBus look up the entry whose segment
        /// number matches.
        /// </summary>
        private IList<AddressAllocationStruct> _allocationStructs;

        /// <summary>
        /// _indexMap stores positions in this list, so the list must keep its order after
        /// construction.
        /// </summary>
        private readonly List<PCIDevice> _deviceList;

        /// <summary>
        /// Maps each address to the position of its first occurrence in _deviceList.
        /// </summary>
        private Dictionary<BdfEx, int> _indexMap;
        /// <summary>
        /// _maxSeg and _minSeg start at opposite extremes so that the first MCFG entry sets both.
        /// With no entries they stay at 0 and 65535, and every segment then fails VerifySegment.
        /// </summary>
        private ushort _maxSeg = 0;
        private ushort _minSeg = UInt16.MaxValue;
        private const string THIS_MODULE = "PciExpressCfgSim";

        public PciExpressCfgSim(List<PCIDevice> devices, McfgTable mcfgTable)
        {
            _deviceList = devices;
            // If the checksum is bad, the constructor throws after indexing and no object is
            // returned.
            InitMapping(devices);
            Init(mcfgTable);
        }

        private void Init(McfgTable mcfgTable)
        {
            // Construction stops with DetectionException rather than simulating from a table whose
            // checksum is wrong.
            if (!mcfgTable.IsChecksumValid)
            {
                throw new DetectionException("The ACPI table 'MCFG' has an invalid checksum, the system cannot continue.");
            }

            _allocationStructs = mcfgTable.GetAllocStructs();
            foreach (AddressAllocationStruct mcfg in _allocationStructs)
            {
                _maxSeg = Math.Max(_maxSeg, mcfg.SegGrpNum);
                _minSeg = Math.Min(_minSeg, mcfg.SegGrpNum);
            }
        }

        private void InitMapping(List<PCIDevice> devList)
        {
            _indexMap = new Dictionary<BdfEx, int>();

            for (int i = 0; i < devList.Count; i++)
            {
                BdfEx bdf = new BdfEx(devList[i].Segment, devList[i].Bus, devList[i].Device, devList[i].Function);
                // Only the first device at each address is indexed; later ones are skipped without
                // logging.
                if(!_indexMap.ContainsKey(bdf))
                {
                    _indexMap.Add(bdf, i);
                }
            }
        }

        #region Members from IPciExpressCfg

        public ushort MaxSegment
        {
            get { return _maxSeg; }
        }

        public ushort MinSegment
        {
            get { return _minSeg; }
        }

        public byte GetStartBus(ushort seg)
        {
            VerifySegment(seg);
            return FindAllocation(seg).StartBus;
        }

        public byte GetEndBus(ushort seg)
        {
            VerifySegment(seg);
            return FindAllocation(seg).EndBus;
        }

        private AddressAllocationStruct FindAllocation(ushort seg)
        {
            foreach (AddressAllocationStruct mcfg in _allocationStructs)
            {
                if (mcfg.SegGrpNum == seg)
                    return mcfg;
            }
            throw new ArgumentOutOfRangeException("seg", String.Format("No MCFG allocation found for segment {0}", seg));
        }

        public UInt64 GetPciRegVal64(BdfEx bdf, UInt32 regOffset)
        {
            if (_indexMap.ContainsKey(bdf))
            {
                byte[] devData = _deviceList[_indexMap[bdf]].Data.Bytes;
                // An eight-byte read is allowed only if offset + 7 stays inside the data. For
                // example, 256 bytes allow offsets 0 to 248, read in the machine's byte order.
                if (regOffset < (devData.Length - 7)) //Make sure it is not out of bounds
                    return BitConverter.ToUInt64(devData, (int)regOffset);
                else
                {
                    // GetFrame(1) gives the name of the method that called this one, so the
                    // warning shows who asked for the bad offset.
                    string s = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
                    Logger.Write(string.Format("Method {0} called GetPciRegVal64 with {3} and an out of bounds offset (offset=0x{2:X}) into the simulated Pci data, must be between 0X0 and 0x{1:X}, returning all F's ", s, devData.Length, regOffset, bdf.AsString()),
                                THIS_MODULE, (int)PvtLogLevel.BasicLevelWarning);
                    return 0xFFFFFFFFFFFFFFFF;
                }
            }
            else
            {
                // An address with no recorded device returns the same value as an out-of-range
                // offset; only the log tells the two cases apart.
                Logger.Write(string.Format("Simulated Pci seg={0}, bus={1}, dev={2}, fun={3} was not found, returning all F's",
                    bdf.Segment, bdf.Bus, bdf.Device, bdf.Function), THIS_MODULE, (int)PvtLogLevel.BasicLevelWarning);
                return 0xFFFFFFFFFFFFFFFF;
            }
        }

        public UInt32 GetPciRegVal32(BdfEx bdf, UInt32 regOffset)
        {
            if (_indexMap.ContainsKey(bdf))
            {
                byte[] devData = _deviceList[_indexMap[bdf]].Data.Bytes;
                // A four-byte read needs offset + 3 inside the data, so 256 bytes allow offsets 0
                // to 252.
                if (regOffset < (devData.Length - 3)) //Make sure it is not out of bounds
                    return BitConverter.ToUInt32(devData, (int)regOffset);
                else
                {
                    string s = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
                    Logger.Write(string.Format("Method {0} called GetPciRegVal32 with {3} and an out of bounds offset (offset=0x{2:X}) into the simulated Pci data, must be between 0X0 and 0x{1:X}, returning all F's ", s, devData.Length, regOffset,  bdf.AsString()),
                                 THIS_MODULE, (int)PvtLogLevel.BasicLevelWarning);
                    return 0xFFFFFFFF;
                }
            }
            else
            {
                Logger.Write(string.Format("Simulated Pci seg={0}, bus={1}, dev={2}, fun={3} was not found, returning all F's",
                    bdf.Segment, bdf.Bus, bdf.Device, bdf.Function), THIS_MODULE, (int)PvtLogLevel.BasicLevelWarning);
                return 0xFFFFFFFF;
            }


        }

        public UInt16 GetPciRegVal16(BdfEx bdf, UInt32 byteOffset)
        {
            if (_indexMap.ContainsKey(bdf))
            {
                byte[] devData = _deviceList[_indexMap[bdf]].Data.Bytes;
                // A two-byte read needs offset + 1 inside the data, so 256 bytes allow offsets 0
                // to 254 and an empty array allows none.
                if (byteOffset < (devData.Length - 1)) //Make sure it is not out of bounds
                    return BitConverter.ToUInt16(devData, (int)byteOffset);
                else
                {
                    string s = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
                    Logger.Write(string.Format("Method {0} called GetPciRegVal16 with {3} and an out of bounds offset (offset=0x{2:X}) into the simulated Pci data, must be between 0X0 and 0x{1:X} returning all F's",s, devData.Length, byteOffset, 
                                                bdf.AsString()), THIS_MODULE, (int)PvtLogLevel.BasicLevelWarning);
                    return 0xFFFF;
                }
            }
            else
            {
                Logger.Write(string.Format("Simulated Pci seg={0}, bus={1}, dev={2}, fun={3} was not found, returning all F's",
                    bdf.Segment, bdf.Bus, bdf.Device, bdf.Function), THIS_MODULE, (int)PvtLogLevel.BasicLevelWarning);
                return 0xFFFF;
            }

        }

        public Byte GetPciRegVal08(BdfEx bdf, UInt32 regOffset)
        {
            if (_indexMap.ContainsKey(bdf))
            {
                byte[] devData = _deviceList[_indexMap[bdf]].Data.Bytes;
                // A single-byte read allows every offset below the length.
                if (regOffset < devData.Length) //Make sure it is not out of bounds
                    return devData[regOffset];
                else
                {
                    string s = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
                    Logger.Write(string.Format("Method {0} called GetPciRegVal08 with {3} and an out of bounds offset (offset=0x{2:X}) into the simulated Pci data, must be between 0X0 and 0x{1:X}, returning all F's",s, devData.Length, regOffset, bdf.AsString()),
                                THIS_MODULE, (int)PvtLogLevel.BasicLevelWarning);
                    return 0xFF;
                }
            }
            else
            {
                Logger.Write(string.Format("Simulated Pci seg={0}, bus={1}, dev={2}, fun={3} was not found, returning all F's",
                    bdf.Segment, bdf.Bus, bdf.Device, bdf.Function), THIS_MODULE, (int)PvtLogLevel.BasicLevelWarning);
                return 0xFF;
            }
        }

        /// <summary>
        /// Logs the calling method's name, then throws, so GetStartBus and GetEndBus stop before
        /// looking up _allocationStructs.
        /// </summary>
        private void VerifySegment(ushort seg)
        {
            if ((seg < _minSeg) || (seg > _maxSeg))
            {
                string s = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;                
                string n = String.Format("{0} called with out of bounds segment {1}, must be between {2} and {3}", s, seg, _minSeg, _maxSeg);

                Logger.Write(n, THIS_MODULE, (int)PvtLogLevel.BasicLevelWarning);
                throw new ArgumentOutOfRangeException("seg", n);
            }
        }

        /// <summary>
        /// Always returns 0 in simulation.
        /// </summary>
        public UInt64 GetHostAbsoluteAddressForPciExDevice(BdfEx bdf, UInt32 regOffset)
        {
            return 0;
        }

        #endregion
    }
}

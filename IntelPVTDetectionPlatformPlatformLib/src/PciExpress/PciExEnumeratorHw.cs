/*
 * Builds the shared device list by walking every segment, bus, device and function in the MCFG
 * ranges that _cfg describes, and reads each listed device's configuration space into a byte
 * array. Enumeration runs a first scan, then checks whether the chipset has hidden its P2SB
 * device. If it has, the check unhides it, a second scan lists it, and it is hidden again.
 * GetPciDataTables wraps its reads in the same unhide and re-hide so that device can be read too.
 * Both hidden-device steps use the static _pchPcr, which CheckForHiddenPCHDevice must set before
 * ResetHiddenPCHDevice uses it.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Common.Interfaces;
using Intel.PVT.Detection.Platform.PlatformLib.PchPcrEntry;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.Platform.PlatformLib.PciExpress
{
    // 1. Enumerate: returns list of all supported PCI and PCI Express devices in the embedded system
    // 1A. Look for PCI and PCIe devices (via MCFG)
    // 1B. Initialize byte buffer to store raw PCIe/PCI config space data (4k or 256 bytes)
    // 1C. Read each device's config space
    //    a) PCI device - first 256 bytes (64 DWORDS)
    //    b) PCI Express devices - extended offset limits for PCIe devices => first 4K (1024 DWORDS)
    // 1D. Return list of PciExpressDevice (contains BDF and device's config space)  

    public class PciExEnumeratorHw : PciExEnumerator                
    {
        private const uint PCIe_DUMP_ARRAY_SIZE = 4096;             // 1024 DWORDS
        private const uint LEGACY_DEVICES_DUMP_ARRAY_SIZE = 256;    // 64 DWORDS 

        // Compiler defined limits
        private const uint PCIe_DUMP_OFFSET_LIMIT = PCIe_DUMP_ARRAY_SIZE - 0x4;                 // 0 to 0xffc (1023 DWORDS) 
        /// <summary>
        /// The limits are the last DWORD offsets read, so the dump loop's inclusive test offset
        /// &lt;= limit fills the buffer exactly: 0xffc + 4 = 4096 bytes and 0xfc + 4 = 256 bytes.
        /// </summary>
        private const uint LEGACY_DEVICE_DUMP_OFFSET_LIMIT = LEGACY_DEVICES_DUMP_ARRAY_SIZE - 0x4;  // 0 to 0xfc (63 DWORDS)

        /// <summary>
        /// Read as a 16-bit value only by IsDevice31Function5, which treats INVALID_VENDORID there
        /// as nothing present.
        /// </summary>
        private const uint REVID_OFFSET = 0x8;

        #region Device Specific
        /// <summary>
        /// PowerMgmtDeviceHidden probes device 31, function 2 on the chipset's own segment and bus.
        /// </summary>
        private const byte PMC_DEVICE = 31;
        private const byte PMC_FUNCTION = 2;
        #endregion

        /// <summary>
        /// Static, so it is shared by all instances. CheckForHiddenPCHDevice replaces it on every
        /// call, and ResetHiddenPCHDevice hides P2SB through whichever one was set last, so a reset
        /// before any check reaches a null field.
        /// </summary>
        protected static PchPcrHw _pchPcr = null;

        protected override string GetPciDumpTypeString
        {
            get { return "PciExEnumeratorHw"; }
        }

        protected override string GetThisModuleString
        {
            get { return "PciExEnumeratorHw"; }
        }

        /// <summary>
        /// Constructor that accepts the PCI express config info related to the system,
        /// so that those can be used to access the device information.
        /// </summary>
        /// <param name="cfg"></param>
        public PciExEnumeratorHw(IPciExpressCfg cfg)
        {
            // _cfg must be set before Enumerate, because the scan reads every register through it.
            // _devList is static, so only the first instance in a process scans and later
            // instances reuse the existing list.
            _cfg = cfg;

            // scan the config space and update the list
            if (IsDevlistEmpty)
            {
                _devList = Enumerate();
            }
        }

        protected override void EnumeratePciExConfigSpace()
        {
            // The first pass must fill _devList before the checks below, because both look up the
            // chipset with GetCurrentChipset, which searches that list.
            GetPciDevices();

            // This is only logged; a hidden controller reads INVALID_VENDORID and so never enters
            // the list.
            if (PowerMgmtDeviceHidden())
            {
                Logger.Write("Power Management Controller (Device 31, Function 2) hidden", "PCIDEVICE DUMP", 3);
            }

            // When P2SB is hidden, CheckForHiddenPCHDevice has already unhidden it, so the second
            // pass clears the list and rebuilds it with that device included. Hiding it afterwards
            // restores the chipset's earlier state.
            if (CheckForHiddenPCHDevice())
            {
                GetPciDevices(); // second pass
                ResetHiddenPCHDevice();
            }
        }

        /// <summary>
        /// Checks whether the power management controller is hidden.
        /// </summary>
        /// <returns></returns>
        public bool PowerMgmtDeviceHidden()
        {
            // The PMC shares the segment and bus of the device returned by GetCurrentChipset; a
            // vendor ID of INVALID_VENDORID at offset 0 means nothing answers there.
            BdfEx bdf = new BdfEx(GetCurrentChipset().Bdf.Segment, GetCurrentChipset().Bdf.Bus, PMC_DEVICE,PMC_FUNCTION);
            return _cfg.GetPciRegVal16(bdf, 0) == PciExDevice.INVALID_VENDORID;
        }

        protected void GetPciDevices()
        {
            // Clears the shared static list, so a second pass replaces the first pass's results
            // instead of appending to them.
            PciExEnumerator._devList.Clear();
            for (ushort seg = this._cfg.MinSegment; seg <= this._cfg.MaxSegment; seg++)
            {
                // The counter is a ushort, not a byte, so the loop still ends when the end bus is
                // 255; a byte counter would wrap to 0 and never exceed it.
                for (ushort startBus = this._cfg.GetStartBus(seg); startBus <= _cfg.GetEndBus(seg); startBus++)
                {
                    byte busNum = (byte)startBus;

                    for (byte deviceNum = 0; deviceNum <= PciExDevice.LAST_VALID_DEVICE_NUM; ++deviceNum)
                    {
                        // Function 0 decides whether the device exists at all; when it reads
                        // INVALID_VENDORID, the device's other functions are never probed.
                        var deviceZero = new PciExDevice(new BdfEx(seg, busNum, deviceNum, 0), _cfg);

                        if (IsValidDevice(deviceZero))
                        {
                            // Single-function devices add only function 0. The Skylake exception
                            // at device 0x14 is scanned function by function even though its
                            // header reports a single function.
                            if (IsSingleFunctionDevice(deviceZero) && !IsSkylakeYES01MultiFunctionDevice(deviceZero))
                            {
                                PciExEnumerator._devList.Add(deviceZero);
                                continue;
                            }

                            // Function 0 is read again here and added as a new object, so a
                            // multi-function device gives one entry per responding function, in
                            // function order.
                            for (byte i = 0; i <= PciExDevice.LAST_VALID_FUNCTION_NUM; ++i)
                            {
                                var bdf = new BdfEx(seg, busNum, deviceNum, i);
                                // Functions that don't respond are skipped. The exception is
                                // device 31 function 5 on segment 0 bus 0, which is kept when
                                // IsDevice31Function5 finds a readable word at offset 8.
                                if (_cfg.GetPciRegVal16(bdf, PciExDevice.CFGSPACE_OFFSET_VENDOR_ID) == PciExDevice.INVALID_VENDORID &&
                                    !IsDevice31Function5(bdf))
                                {
                                    continue;
                                }
                                var device = new PciExDevice(bdf, _cfg);
                                PciExEnumerator._devList.Add(device);
                            }
                        }
                    }
                }
            }
        }

        private bool IsDevice31Function5(BdfEx bdf)
        {
            //workaround for Function 5 not being reported in device enumeration. Including Bus 0 in detection string to make low risk fix
            if (bdf.Bus == 0 && bdf.Device == 31 && bdf.Function == 5 && bdf.Segment == 0)
            {
                if (_cfg.GetPciRegVal16(bdf, REVID_OFFSET) != PciExDevice.INVALID_VENDORID)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsSingleFunctionDevice(PciExDevice dev)
        {
            return (dev.IsMultifunctionDevice == false);
        }

        private static bool IsValidDevice(PciExDevice dev)
        {
            return (dev.VendorID != PciExDevice.INVALID_VENDORID);
        }
        
        public override IList<byte[]> GetPciDataTables(ICpu cpu)
        {  
            // Records whether this call unhid P2SB, so P2SB is hidden again after the reads only
            // in that case.
            bool disablePchReset = false;            
            var pciExDataList = new List<byte[]>();

            if (IsDevlistEmpty)
            {
                Enumerate();
            }

            if (CheckForHiddenPCHDevice())
            {
                disablePchReset = true;
            }

            // Builds one array per device in _devList order, so index i of the result belongs to
            // the i-th listed device.
            foreach(PciExDevice pciExDev in _devList)
            {
                Logger.Write(String.Format("Reading PCI data for device. Bus: {0} Device: {1} Function: {2}", pciExDev.Bdf.Bus, pciExDev.Bdf.Device, pciExDev.Bdf.Function), "PCIDEVICE DUMP", 3);

                uint offset = 0;
                int index = 0;
                byte[] cfgSpaceByteArray;
                uint regOffsetLimit;
                // PCIe devices get the 4 KB extended space and all others the 256-byte header
                // space.
                if (pciExDev.IsPciExpress())
                {
                    cfgSpaceByteArray = new byte[PCIe_DUMP_ARRAY_SIZE];
                    regOffsetLimit = PCIe_DUMP_OFFSET_LIMIT;
                }
                else
                {
                    cfgSpaceByteArray = new byte[LEGACY_DEVICES_DUMP_ARRAY_SIZE];
                    regOffsetLimit = LEGACY_DEVICE_DUMP_OFFSET_LIMIT;
                }

                if ((cpu.IsSkylake_Y_U_ES01 || cpu.IsSkylake_H_S_ES01) && IsRestrictedSkylakeYES01Device(pciExDev.Bdf)) 
                {
                    Logger.Write(String.Format("Device is limited on Skylake U,Y, H or S ES 0/1, using reduced offset limit. Bus: {0} Device: {1} Function: {2}", pciExDev.Bdf.Bus, pciExDev.Bdf.Device, pciExDev.Bdf.Function), "PCIDEVICE DUMP", 3);
                    // With this limit the loop reads offsets 0 through 0x8fc, 0x900 bytes in all,
                    // and the rest of a 4096-byte buffer stays zero.
                    regOffsetLimit = 0x8ff;
                }

                while(offset <= regOffsetLimit)
                {
                    uint val = _cfg.GetPciRegVal32(pciExDev.Bdf, offset);

                    // Stores the DWORD least significant byte first, so the array follows the
                    // config-space byte layout: 0x12345678 read at offset 0 becomes bytes 78 56 34
                    // 12 at indexes 0 to 3.
                    cfgSpaceByteArray[index++] = (byte)(val & 0xFF);
                    cfgSpaceByteArray[index++] = (byte)((val & 0xFF00) >> 8);
                    cfgSpaceByteArray[index++] = (byte)((val & 0xFF0000) >> 16);
                    cfgSpaceByteArray[index++] = (byte)((val & 0xFF000000) >> 24);

                    offset += 4;
                }
                pciExDataList.Add(cfgSpaceByteArray);
            }
            if (disablePchReset)
            {
                ResetHiddenPCHDevice();
            }
            return pciExDataList;
        }        

        private bool IsRestrictedSkylakeYES01Device(BdfEx deviceBdf) 
        {
            // Covers every function of devices 1, 28 and 29 on segment 0, bus 0.
            if (deviceBdf.Segment == 0 && deviceBdf.Bus == 0 &&
                (deviceBdf.Device == 1 || deviceBdf.Device == 28 || deviceBdf.Device == 29)) 
            {
                return true;
            }
            return false;
        }

        private bool IsSkylakeYES01MultiFunctionDevice(PciExDevice pciExDev)
        {
            BdfEx deviceBdf = pciExDev.Bdf;
            const uint skylakeYES01IsstDeviceId = 0x9d2f;
            // Matches only function 0 of device 0x14 on segment 0, bus 0, and only when its device
            // ID is 0x9d2f; any other device ID there follows the normal single-function rule.
            if (deviceBdf.Segment == 0 && deviceBdf.Bus == 0 &&
                deviceBdf.Device == 0x14 && deviceBdf.Function == 0x00 &&
                pciExDev.DeviceID == skylakeYES01IsstDeviceId)
            {
                return true;
            }
            return false;
        }

        public bool CheckForHiddenPCHDevice()
        {
            // Builds the PCR accessor from the chipset's BDF and keeps it in the static field so
            // ResetHiddenPCHDevice can hide P2SB again later. Returns true only when it found P2SB
            // hidden and unhid it, and the caller then owns the re-hide.
            _pchPcr = new PchPcrHw(this.GetCurrentChipset().Bdf);
             if (_pchPcr.isP2SBDeviceHidden())
             {
                 _pchPcr.SetP2SBDevicesHideBit(HideAction.Unhide);
                 return true;
             }
            return false;
        }

        public void ResetHiddenPCHDevice()
        {
            Logger.Write("PciExEnumeratorHW: Reseting=Hiding P2SB device.", "PCIDEVICE DUMP", 3);
            _pchPcr.SetP2SBDevicesHideBit(HideAction.Hide);
        }
    }
}

/*
 * Holds the process-wide list of PCI and PCI Express devices and answers searches over it.
 * Subclasses supply the scan through EnumeratePciExConfigSpace and the raw dumps through
 * GetPciDataTables. Enumerate and ReEnumerate run that scan under a shared lock and then log
 * the result. Initialize, FindDevices, GetDevices and GetCurrentChipset scan on demand when the
 * list is empty. FindDevice, FindPciDevice, GetDevicesInRange and GetEnabledDevices read the list
 * as it stands and never trigger a scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Common.Interfaces;
using Microsoft.Practices.EnterpriseLibrary.Logging; 

namespace Intel.PVT.Detection.Platform.PlatformLib.PciExpress
{
    /// <summary>
    ///  Base enumerator for PCI and PCI Express devices.
    /// </summary>
    public abstract class PciExEnumerator : IPciExEnumerator      
    {                
        /// <summary>
        /// VendorID for legacy PCI
        /// </summary>
        private const uint INTEL_VENDORID = 0x8086;

        /// <summary>
        /// GetCurrentChipset tries these device IDs first and falls back to the fixed BDF below
        /// only when neither is listed with the Intel vendor ID.
        /// </summary>
        protected const ushort PCI_DEVID_PATSBURG1 = 0x1D40;
        protected const ushort PCI_DEVID_PATSBURG2 = 0x1D41;
        /// <summary>
        /// With segment 0 implied, these give the fallback chipset location of bus 0, device 31,
        /// function 0.
        /// </summary>
        protected const byte PCI_BUSNUM_DEF_LPCBUS = 0;
        protected const byte PCI_DEVNUM_DEF_LPCBUS = 31;
        protected const byte PCI_FUN_DEF_LPCBUS = 0;
        protected const byte COMMAND_REG_OFFSET = 0x4;

        // Enumerated PCI devices
        protected static List<PciExDevice> _devList = new List<PciExDevice>();

        // Guards scans and swaps of _devList; stays the same object when the list is replaced.
        private static readonly object _devListLock = new object();

        /// <summary>
        /// GetRCRB reads this offset in the chipset device's space as a 32-bit value.
        /// </summary>
        protected const int REGOFFSET_RCBA = 0xF0;

        /// <summary>
        /// The subclass constructor sets this, and every register read in the scan and in
        /// GetPciDataTables goes through it.
        /// </summary>
        protected IPciExpressCfg _cfg = null;

        protected abstract void EnumeratePciExConfigSpace();

        public abstract IList<byte[]> GetPciDataTables(ICpu cpu);

        protected void DumpPciList()
        {
            DumpPciList(_devList);
        }

        protected abstract string GetPciDumpTypeString { get; }
        protected abstract string GetThisModuleString { get; }

        /// <summary>
        /// Collects the whole dump in one StringBuilder so it reaches the log as a single entry,
        /// under GetThisModuleString at priority 3.
        /// </summary>
        protected void DumpPciList(List<PciExDevice> deviceList)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(GetPciDumpTypeString + " found: " + deviceList.Count + " devices");

            sb.AppendLine(Environment.NewLine + "BEGIN DEVICE DUMP: ");

            foreach (PciExDevice dev in deviceList)
            {
                sb.AppendLine("\t" + dev.AsString());
            }
            sb.AppendLine(GetPciDumpTypeString + " END DEVICE DUMP: " + Environment.NewLine);
            Logger.Write(sb, GetThisModuleString, 3);
        }

        #region IPciExEnumerator
        /// <summary>
        /// Interface method to return the enumerated devices in
        /// the system, scans only once. If needed to rescan, call
        /// ReEnumerate.
        /// </summary>
        /// <returns></returns>
        public List<PciExDevice> Enumerate()
        {
            // The lock and the second emptiness check inside it keep concurrent callers from
            // scanning twice. The returned value is the shared static list itself, so callers see
            // any later in-place changes.
            lock (_devListLock)
            {
                if (IsDevlistEmpty)
                {
                    EnumeratePciExConfigSpace();
                    DumpPciList();
                }
            }
            return _devList;
        }

        /// <summary>
        /// Interface method to re-do the enumeration, clears the
        /// list of devices enumerated before and scans the devices
        /// all over again. Use this method if needs to re-validate
        /// the devices for some reason.
        /// </summary>
        /// <returns></returns>
        public List<PciExDevice> ReEnumerate()
        {
            // Clears the existing list in place, so lists returned earlier show the new scan, and
            // rescans even when the list already has entries.
            lock (_devListLock)
            {
                if (_devList != null)
                {
                    _devList.Clear();
                }

                EnumeratePciExConfigSpace();
                DumpPciList();
            }
            return _devList;
        }


        /// <summary>
        /// Search for device with the specified predicate
        /// </summary>
        /// <param name="predicate">device information predicate</param>
        /// <returns>device object</returns>
        public IList<PciExDevice> FindDevices(Predicate<PciExDevice> predicate)
        {
            // Scans first if the list is empty, then returns a new list of the matching shared
            // device objects; no match gives an empty list, never null.
            Initialize();
            return _devList.FindAll(predicate);            
        }

        /// <summary>
        /// Returns all enumerated devices
        /// </summary>
        /// <returns>Collection of PciExDevices</returns>
        public IList<PciExDevice> GetDevices()
        {
            Initialize();
            return _devList;
        }

        /// <summary>
        /// Reset the internal list of discovered devices
        /// </summary>
        public void Flush()
        {
            // Swaps in a new empty list instead of clearing, so lists handed out earlier keep
            // their old contents; the next Initialize, Enumerate or GetDevices call scans again.
            lock (_devListLock)
            {
                _devList = new List<PciExDevice>();
            }
        }

        /// <summary>
        /// Search for a device with matching BDF
        /// </summary>
        /// <param name="bdf"></param>
        /// <returns></returns>
        public PciExDevice FindDevice(BdfEx bdf)
        {            
            // Compares BDFs with Equals and returns the first hit. It does not scan, so it returns
            // null until the list has been filled.
            foreach (PciExDevice device in _devList)
            {
                if (device.Bdf.Equals(bdf))
                    return device;
            }

            return null;
        }

        /// <summary>
        /// Search for a device with matching vendor and device IDs
        /// </summary>
        /// <param name="venderID">vendor ID</param>
        /// <param name="deviceID">device ID</param>
        /// <returns>PciDevice</returns>
        public PciExDevice FindDevice(ushort venderID, ushort deviceID)
        {
            // The first match in list order wins; it returns null when nothing matches or the list
            // is empty.
            foreach (PciExDevice device in _devList)
            {                
                if (device.DeviceID == deviceID &&
                    device.VendorID == venderID)
                {
                    return device;
                }
            }

            return null;
        }

        /// <summary>
        /// Search for the fist device with matching IDs and class code
        /// </summary>
        /// <param name="venderID">Vendor ID</param>
        /// <param name="deviceID">Device ID</param>
        /// <param name="classCode">Provide class code.  Upper byte is class, 2nd subclass, 3rd prog IF</param>
        /// <returns>PciExDevice</returns>
        public PciExDevice FindDevice(ushort venderID, ushort deviceID, uint classCode)
        {            
            foreach (PciExDevice device in _devList)
            {                
                if (device.DeviceID == deviceID && 
                    device.VendorID == venderID)
                {
                    // ClassInfo must equal classCode as a whole value; no byte of it acts as a
                    // wildcard.
                    if (device.ClassInfo == classCode)
                    {
                        return device;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the Pci Device found or else returns null
        /// </summary>
        /// <param name="venderID">VendorID to be searched</param>
        /// <param name="deviceID">DeviceID to be searched</param>
        /// <param name="subSystemId">subSystemId is an optional value. </param>
        /// <returns></returns>
        public PciExDevice FindPciDevice(ushort venderID, ushort deviceID, ushort subSystemId=0)
        {
            // we have to compare if the parameters match the devicelist item            
            foreach (PciExDevice device in _devList)
            {
                // Check if the call is made for matching devices irrespective of sub system ID
                if (subSystemId == 0)
                {
                    // A subSystemId of 0 means the subsystem is ignored, so a device whose
                    // subsystem ID really is 0 can't be asked for by that ID; the first vendor and
                    // device match is returned.
                    if (device.DeviceID == deviceID &&
                        device.VendorID == venderID)
                    {
                        return device;
                    }
                }//if(subSystemId == 0)
                
                // Now match the device with the subsytemid also
                else
                {
                    // Otherwise all three IDs must match, and among several identical devices the
                    // first in list order is returned.
                    if (device.DeviceID == deviceID &&
                        device.VendorID == venderID &&
                        device.SubsystemId == subSystemId)
                    {
                        return device;
                    }
                }//if(subSystemId == 0)...else
            }

            return null;
            
        }

        public IList<PciExDevice> GetDevicesInRange(ushort vendorId, ushort minDeviceID, ushort maxDeviceID, bool enabledOnly)
        {
            List<PciExDevice> returnList = new List<PciExDevice>();
            foreach (PciExDevice device in _devList)
            {
                // Disabled devices are skipped only when enabledOnly is set. The device ID bounds
                // are inclusive, so a range of 0x1D40 to 0x1D41 returns devices with either
                // Patsburg ID.
                if (enabledOnly && !device.IsEnabled)
                    continue;
                if ((device.VendorID == vendorId) &&
                    (device.DeviceID >= minDeviceID && device.DeviceID <= maxDeviceID))
                {
                    // Adds new PciExDevice objects built from the listed ones rather than the
                    // shared instances; GetEnabledDevices does the same.
                    returnList.Add(new PciExDevice(device));
                }
            }
            return returnList;
        }

        /// <summary>
        /// Returns list of devices that are currently enabled in the FIT
        /// </summary>
        /// <returns></returns>
        public IList<PciExDevice> GetEnabledDevices()
        {
            List<PciExDevice> returnList = new List<PciExDevice>();
            foreach (PciExDevice device in _devList)
            {
                if (device.IsEnabled)
                {
                    returnList.Add(new PciExDevice(device));
                }
            }
            return returnList;
        }

        /// <summary>
        /// Returns a list of all devices that match the passed in parameters
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="deviceId"></param>
        /// <param name="subFunc"></param>
        /// <returns></returns>
        public IList<PciExDevice> GetDevices(
            Nullable<ushort> vendorId,
            Nullable<ushort> deviceId,
            Nullable<ushort> subFunc)
        {
            // Null arguments are wildcards, and Match checks only the vendor, device and subsystem
            // IDs, so (0x8086, null, null) returns every Intel device.
            PciSearchPredicate search = new PciSearchPredicate(vendorId, deviceId, subFunc);
            IList<PciExDevice> searchResults = FindDevices(search.Match);
            return searchResults;
        }

        /// <summary>
        /// For chipsets older than Haswell, get the rcrb which must be decoded for devices like SPI.
        /// In Haswell, use the PCR framework instead.
        /// </summary>
        /// <returns></returns>
        public uint GetRCRB()
        {
            // Reads the register from the chipset device, so GetCurrentChipset's rules apply and
            // this throws when it doesn't find exactly one chipset.
            uint rcba = GetCurrentChipset().GetRegVal32(REGOFFSET_RCBA);
            Logger.Write(string.Format("GetRCRB, LPC.RCBA= 0x{0:X8}", rcba), GetThisModuleString, 3);

            // Bit 0 is the enable flag; when it is clear the method returns 0, which callers must
            // take as no RCRB.
            if ((rcba & 0x01) != 0x01)
            {
                Logger.Write("GetRCRB, RCBA enable (bit 0) not set, can't use RCRB.", GetThisModuleString, 1);
                return 0;
            }

            // Clearing bits 0 to 13 gives the 16 KB-aligned base: an RCBA of 0xFED1C001 yields
            // 0xFED1C000.
            uint rcrb = rcba & 0xFFFFC000;
            Logger.Write(string.Format("GetRCRB, RCRB (rcba bits 14-31)= 0x{0:X}", rcrb), GetThisModuleString, 3);

            return rcrb;
        }

        /// <summary>
        /// Returns a list of all matching devices with the specified class codes. Setting a value
        /// to -1 will make it a wildcard for that value.
        /// </summary>
        /// <param name="classCode"></param>
        /// <param name="subClass"></param>
        /// <param name="progIf"></param>
        /// <returns></returns>
        public IList<PciExDevice> GetDevices(
            Nullable<byte> classCode,
            Nullable<byte> subClass,
            Nullable<byte> progIf)
        {
            // Uses Find, which checks only class, subclass and programming interface. Null matches
            // anything, and so does 0 for progIf, so (0x0C, 0x03, null) returns every device with
            // that class and subclass.
            PciSearchPredicate search = new PciSearchPredicate(classCode, subClass, progIf);
            IList<PciExDevice> searchResults = FindDevices(search.Find);
            return searchResults;
        }


        /// <summary>
        /// Returns the information of the current set of chipsets, 
        /// this method has been added to assist with the legacy code
        /// Detection for datacenter chipset has been added
        /// </summary>
        /// <returns></returns>
        public PciExDevice GetCurrentChipset()
        {
            // try to find the chipset with requested parameters
            IList<PciExDevice> deviceList = FindDevices(dev => dev.VendorID == INTEL_VENDORID &&
                (dev.DeviceID == PCI_DEVID_PATSBURG1 || dev.DeviceID == PCI_DEVID_PATSBURG2)
                                                        );

            // The Patsburg ID search takes precedence, and the fixed BDF is tried only when it
            // finds nothing. Both searches scan first if the list is empty.
            if ((deviceList == null) || (deviceList.Count <= 0))
            {
                var lpcBdf = new BdfEx(0, PCI_BUSNUM_DEF_LPCBUS, PCI_DEVNUM_DEF_LPCBUS, PCI_FUN_DEF_LPCBUS);
                deviceList = FindDevices(dev => dev.Bdf.Equals(lpcBdf));
            }

            if (deviceList == null)
            {
                throw new DetectionException("GetCurrentChipset no chipsets found at BDF(0,0,31,0) or with Patsburg DID.");
            }

            // Exactly one device must match: no device at the fallback BDF throws, and so do
            // devices with both Patsburg IDs being present, which gives a count of 2.
            if (deviceList.Count != 1)
            {
                throw new DetectionException(string.Format("GetCurrentChipset incorrect number of chipsets detected = {0}, should be 1", deviceList.Count));
            }

            return deviceList[0];

        }
        #endregion

        #region Helpers

        protected bool IsDevlistEmpty
        {
            // A null list also counts as empty, so callers treat it as needing a scan.
            get { return (_devList == null || _devList.Count == 0); }
        }        

        protected void Initialize()
        {
            // Lets the search methods fill the list on first use; once it holds devices, no
            // further scan happens until Flush or ReEnumerate.
            if (IsDevlistEmpty)
            {
                Enumerate();
            }            
        }

        protected bool IsDuplicateDevice(PciExDevice device)
        {
            bool duplicate = false;

            // Compares all four BDF fields, logs the first duplicate at priority 1 and stops; a
            // device not yet in the list returns false.
            foreach (PciExDevice device2 in _devList)
            {
                if (device2.Bdf.Segment == device.Bdf.Segment
                    && device2.Bdf.Bus == device.Bdf.Bus
                    && device2.Bdf.Device == device.Bdf.Device
                    && device2.Bdf.Function == device.Bdf.Function)
                {
                    Logger.Write(string.Format("Found duplicated device {0}", device2.Bdf.AsString()), GetThisModuleString, 1);
                    duplicate = true;
                    break;
                }
            }
            return duplicate;
        }
        #endregion

        /// <summary>
        /// Helper class to hold comparison information and function to compare device to the data
        /// </summary>
        protected class PciSearchPredicate
        {
            /// <summary>
            /// Each constructor sets only its own three fields and leaves the other three null.
            /// </summary>
            Nullable<ushort> _vendorId;
            Nullable<ushort> _deviceId;
            Nullable<ushort> _subFunc;
            Nullable<byte> _classCode;
            Nullable<byte> _subClass;
            Nullable<byte> _programIf;

            public PciSearchPredicate(Nullable<ushort> vendorId, Nullable<ushort> deviceId, Nullable<ushort> subFunc)
            {
                _vendorId = vendorId;
                _deviceId = deviceId;
                _subFunc = subFunc;
            }

            public PciSearchPredicate(Nullable<byte> classCode, Nullable<byte> subClass, Nullable<byte> progIf)
            {
                _classCode = classCode;
                _subClass = subClass;
                _programIf = progIf;
            }

            public bool Match(PciExDevice info)
            {
                // A null field is a wildcard, so a predicate built with the class-code constructor
                // leaves these three null and Match accepts every device.
                if (_vendorId.HasValue && _vendorId.Value != info.VendorID)
                    return false;
                if (_deviceId.HasValue && _deviceId.Value != info.DeviceID)
                    return false;
                if (_subFunc.HasValue && _subFunc.Value != info.SubsystemId)
                    return false;
                return true;
            }

            public bool Find(PciExDevice info)
            {
                if (_classCode.HasValue && _classCode.Value != info.ClassCode)
                    return false;
                if (_subClass.HasValue && _subClass.Value != info.SubclassCode)
                    return false;
                // Because a progIf of 0 is treated like null, devices whose programming interface
                // is exactly 0 can't be selected without also matching all the others.
                if (_programIf.HasValue && (_programIf.Value != info.ProgIf) && _programIf.Value != 0) // ignore cases when progIF is 0 - this is OK as we have not provided a value of progIf
                    return false;
                return true;
            }
        }
    }
}

/*
 * Exposes chipset facts as properties carrying the Pvt attribute, all read from PCI configuration
 * space through an enumerator and a config accessor. GetCurrentChipset locates the PCH once and
 * caches it. GetControllerHubs builds, on first use, a map keyed by device number: it holds the
 * MCH at key 0 when exactly one device matches, and the current chipset at key 31. MCH-based
 * properties go through GetControllerHub, which falls back to another hub when the requested one
 * has an unknown model. Most getters turn driver or detection errors into a fixed string or false.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using System;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Resources;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Chipset Singleton that provides access to chipset device via the PCI enumerator
    /// based on vendor/device ID on the BUS.
    /// </summary>
    public class Chipset
    {
        private const uint INTEL_VENDOR_ID    = 0x00008086;
        private const string UNKNOWN         = "Unknown";
        private const string INTEL_VENDOR     = "Intel";
        private const ushort MCH_DEVICE_NUMBER     = 0;
        private const ushort ICH_DEVICE_NUMBER     = 31;
        private const string THIS_MODULE = "Chipset";
        private const string CHIPSET_MANUFACTURER_ERROR = "CHIPSET_MANUFACTURER_ERROR";
        private const string UNKNOWN_CHIPSET = "Unknown Chipset";

        private const UInt16 PCI_DEVID_PATSBURG1 = 0x1D40;
        private const UInt16 PCI_DEVID_PATSBURG2 = 0x1D41;
        private const UInt16 PCI_DEVID_WELLSBURG_PREPROD = 0x8D40;
        private const UInt16 PCI_DEVID_WELLSBURG_G = 0x8D44;
        private const UInt16 PCI_DEVID_WELLSBURG_X = 0x8D47;

        /// <summary>
        /// Device IDs accepted as a supported PCH by GetCurrentChipset; the fixed LPC location is
        /// tried only when no device with INTEL_VENDOR_ID matches one of these.
        /// </summary>
        private static readonly List<UInt16> ChipsetDeviceIDs = new List<UInt16>
            {
                PCI_DEVID_PATSBURG1,
                PCI_DEVID_PATSBURG2,
                PCI_DEVID_WELLSBURG_PREPROD,
                PCI_DEVID_WELLSBURG_G,
                PCI_DEVID_WELLSBURG_X,
            };


        /// <summary>
        /// Keyed by device number, MCH_DEVICE_NUMBER for the MCH and ICH_DEVICE_NUMBER for the
        /// current chipset; filled by GetControllerHubs only while it is empty and never refreshed.
        /// </summary>
        private readonly Dictionary<uint, ControllerHub> _controllerHubs = new Dictionary<uint, ControllerHub>();

        private const uint VTBAR_INVALID_ALL_FFs                      = 0xFFFFFFFF;
        private const uint VTBAR_INVALID_ALL_ZEROES                   = 0x00000000;
        /// <summary>
        /// Bit 0 of VTBAR marks it enabled; the all-ones and all-zero values are rejected
        /// separately, because an all-ones read also has bit 0 set.
        /// </summary>
        private const uint VTBAR_ENABLED_MASK                  = 0x00000001;
        private const uint SANDYBRIDGE_EP_CORE_DEVID                  = 0x3C28;
        private const uint IVYTOWN_EP_CORE_DEVID                      = 0x0E28;
        private const uint HASWELL_EP_CORE_DEVID                      = 0x2f28;
        private const uint BROADWELL_EP_CORE_DEVID                    = 0x6F28;
        private const uint SKYLAKE_SP_CORE_DEVID                      = 0x2024;
        private const uint CASCADE_LAKE_SP_CORE_DEVID                 = 0x2034;
        private const byte EP_PROCESSOR_CORE_DEVICE_NUM               = 5;
        private const byte EP_PROCESSOR_CORE_FUNC_NUM                 = 0;
        private const uint VTBAR_OFFSET                               = 0x180;

        /// <summary>
        /// Added to the 4-bit field in bits 7:4 of the register at VTGENCTRL_OFFSET to give the
        /// address width in bits.
        /// </summary>
        private const uint VTGENCTRL_DECIMAL_PADDING_FOR_HPA_LIMIT    = 36;
        private const uint VTGENCTRL_OFFSET                           = 0x184;
        private const byte VTGENCTRL_DEVICE                           = 5;
        private const byte VTGENCTRL_FUNC                             = 0;

        private const byte PCI_BUSNUM_DEF_LPCBUS                      = 0;
        private const byte PCI_DEVNUM_DEF_LPCBUS                      = 31;
        private const byte PCI_FUN_DEF_LPCBUS                         = 0;

        /// <summary>
        /// Lock for the double-checked creation of _instance.
        /// </summary>
        private static object syncRoot = new Object();
        private readonly IDriverLibAPI _drvLib;//Driver library API
        private readonly IPciExEnumerator _pciEnumerator;
        private readonly IPciExpressCfg _pciExCfg;

        private static Chipset _instance;
        private ControllerHub _currentChipset;
        /// <summary>
        /// Paired with _pchDeviceNumber; a flag is needed because zero is a valid device number and
        /// cannot mean "not yet read".
        /// </summary>
        private bool _isPchDevNumSet;
        private ushort _pchDeviceNumber;
        
        //Private constructor to prevent instantiation.
        private Chipset()
        {
            // Takes the shared DetectionEngine accessors, so the singleton uses whatever the
            // engine holds when Instance is first read.
            _drvLib = DetectionLibFactory.GetPvtDriverLib();
            _pciExCfg = DetectionEngine.PciExpressCfg;
            _pciEnumerator = DetectionEngine.PciExEnumerator;
        }

        /// <summary>
        /// Allows for unit testing of private functions and injecting mock or stub dependencies
        /// </summary>
        /// <param name="drvLib"></param>
        /// <param name="enumerator"></param>
        /// <param name="cfg"></param>
        internal Chipset(IDriverLibAPI drvLib,IPciExEnumerator enumerator, IPciExpressCfg cfg)
        {
            _drvLib = drvLib;
            _pciExCfg = cfg;
            _pciEnumerator = enumerator;
        }
        

        /// <summary>
        /// Instance property for double-check singleton
        /// </summary>
        public static Chipset Instance
        {
            get
            {
                // The outer check avoids locking once the instance exists. The inner check, under
                // the lock, stops two threads that both saw null from each creating an instance.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new Chipset();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Chipset Model
        /// Returns the Name of the chipset, such as G45
        /// </summary>
        [Pvt("/Chipset/MCH/Model", "Retrieves the MCH model info")]
        public string Model
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // When the MCH model is unknown, GetControllerHub may hand back the PCH
                        // hub instead, so the model reported here can come from either device.
                        ControllerHub hub = GetControllerHub(MCH_DEVICE_NUMBER);

                        if (hub.IsUnknown)
                        {
                            // Unknown hubs report their device ID in lowercase hex with no prefix,
                            // so 0x2A00 gives "Unknown DeviceID: 2a00".
                            return "Unknown DeviceID: " + Convert.ToString(hub.DeviceID, 16);
                        }

                        return hub.GetModelString();
                    }
                    catch (DriverLibException ex)
                    {
                        // Only DriverLibException becomes UNKNOWN_CHIPSET; any other exception
                        // leaves the getter.
                        Logger.Write("Model exception, ex = " + ex.Message, THIS_MODULE, (int)LogType.L1);
                        return UNKNOWN_CHIPSET;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the hub from GetCurrentChipset directly, without the MCH fallback done by
        /// GetControllerHub.
        /// </summary>
        [Pvt("/Chipset/PCH/Model", "Retrieves the PCH model information")]
        public string PchModel
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // After the first successful call, GetCurrentChipset returns the cached
                        // hub, so all three calls here read one object.
                        if (GetCurrentChipset().IsUnknown)
                        {
                            return "Unknown DeviceID: " + Convert.ToString(GetCurrentChipset().DeviceID, 16);
                        }

                        return GetCurrentChipset().GetModelString();
                    }
                    catch (DriverLibException ex)
                    {
                        Logger.Write("PchModel exception, ex = " + ex.Message, THIS_MODULE, (int)LogType.L1);
                        return UNKNOWN_CHIPSET;
                    }
                }
            }
        }

        /// <summary>
        /// Chipset Manufacturer
        /// Returns the Manufacturer Name of the chipset, such as Intel
        /// </summary>
        [Pvt("/Chipset/MCH/Manufacturer", "retrieves the MCH manufacturer information")]
        public string Manufacturer
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Only the vendor ID is compared; any other vendor yields UNKNOWN rather
                        // than a name.
                        return GetControllerHub(MCH_DEVICE_NUMBER).VendorID == INTEL_VENDOR_ID ? INTEL_VENDOR : UNKNOWN;
                    }
                    catch (DriverLibException ex)
                    {
                        Logger.Write("Manufacturer exception, ex = " + ex.Message, THIS_MODULE, (int)LogType.L1);
                        return CHIPSET_MANUFACTURER_ERROR;
                    }
                }
            }
        }

        [Pvt("/Chipset/PCH/Manufacturer", "Retrieves PCH manufacturer information")]
        public string PchManufacturer
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        return GetCurrentChipset().VendorID == INTEL_VENDOR_ID ? INTEL_VENDOR : UNKNOWN;
                    }
                    catch (DriverLibException ex)
                    {
                        Logger.Write("Manufacturer exception, ex = " + ex.Message, THIS_MODULE, (int)LogType.L1);
                        return CHIPSET_MANUFACTURER_ERROR;
                    }
                }
            }
        }

        /// <summary>
        /// returns the 8-bit PCI Revision ID from B0:D31:F0 +08h
        /// </summary>
        [Pvt("/Chipset/PCH/RevisionID", "Returns the 8-bit PCI Revision ID from B0:D31:F0 +08h")]
        public string RevisionID
        {
            get
            {
                // Takes only the segment from the detected chipset; bus, device and function are
                // always the LPC location 0:31:0, whatever device GetCurrentChipset found.
                BdfEx addr = new BdfEx(Instance.GetChipsetBdf().Segment, PCI_BUSNUM_DEF_LPCBUS,
                                                PCI_DEVNUM_DEF_LPCBUS, PCI_FUN_DEF_LPCBUS);
                const UInt32 PCI_BASE_OFFSET_FOR_REVISION_ID = 0x08;
                UInt32 chipsetId = _pciExCfg.GetPciRegVal08(addr, PCI_BASE_OFFSET_FOR_REVISION_ID);
                // Formats the byte as upper-case hex padded to two digits, so revision 5 becomes
                // "05" and 0xA1 stays "A1".
                return String.Format("{0:X}", chipsetId).ToUpper().PadLeft(2, '0');
            }
        }

        /// <summary>
        /// Returns the current chipset's model only when it is flagged as an ICH; otherwise it
        /// builds a descriptive string from the chipset's IDs.
        /// </summary>
        [Pvt("/Chipset/ICH/Model", "Retrieves the ICH model information")]
        public string Ich
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    String model = UNKNOWN;

                    try
                    {
                        // GetCurrentChipset throws DetectionException when no single chipset is
                        // found, and the catch below turns that into ICHMODEL_ERROR.
                        var hub = GetCurrentChipset();

                        Logger.Write("ICH PCI Device ID: 0x" + hub.DeviceID.ToString("X"), THIS_MODULE, (int)LogType.L3);
                        
                        if (hub.IsICH)
                        {
                            model = hub.GetModelString();
                        }
                        else
                        {
                            // A non-ICH hub yields UNKNOWN followed by four-digit hex IDs; a
                            // DeviceID of 0x3A appears as "ICH ID: 0x003A".
                            model = String.Format("{0}, ICH ID: 0x{1:X4}, Vendor: 0x{2:X4}",
                                                  model, hub.DeviceID, hub.VendorID);
                        }
                    }
                    catch (DetectionException ex)
                    {

                        Logger.Write("/Chipset/ICH/Model.." + ex.Message, THIS_MODULE, (int)LogType.L1);
                        model = "ICHMODEL_ERROR";
                    }

                    return model;
                }
            }
        }

        [Pvt("/Chipset/TXTCapable", "Determines whether chipset is TXT capable")]
        public bool TxtCapable
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Any exception, including a failed lookup, reports not capable, and hubs
                        // that do not override IsTxtCapable also report false.
                        return GetControllerHub(MCH_DEVICE_NUMBER).IsTxtCapable;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        [Pvt("/Chipset/VTdCapable", "Determines whether chipeset is VTd capable")]
        public bool VTdCapable
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Same rule as TxtCapable: any error, or a hub without an override, gives
                        // false.
                        return GetControllerHub(MCH_DEVICE_NUMBER).IsVTdCapable;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the smallest host physical address width found, or throws TestFailureException
        /// when no width can be found.
        /// </summary>
        [Pvt("/Chipset/HPA", "Determines the size of the Host Physical Address for the chipset")]
        public ulong HostPhysicalAddressWidth
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    List<UInt64> vtdSupportedAddressWidths = new List<UInt64>();

                    // The first group of CPU families gets a fixed width of 39 without reading any
                    // register.
                    if (CPU.Instance.IsSandyBridge || CPU.Instance.IsIvyBridge || CPU.Instance.IsHaswell || CPU.Instance.IsBroadwell || CPU.Instance.IsSkylake || CPU.Instance.IsKabyLake || CPU.Instance.IsCoffeeLake || CPU.Instance.IsWhiskeyLake || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake)
                    {
                        vtdSupportedAddressWidths.Add(39);
                    }

                    // For Sandy Bridge EP/Ivy Bridge EP/Haswell EP/Broadwell EP/Skylake SP/Cascade Lake SP
                    else if (CPU.Instance.IsJaketown || CPU.Instance.IsIvyTown || CPU.Instance.IsHaswellEP || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        // For the second group, every matching processor core device is examined,
                        // so each processor whose VTBAR is enabled adds one width to the list.
                        foreach (PciExDevice device in _pciEnumerator.FindDevices(dev =>
                                                                                  dev.VendorID == INTEL_VENDOR_ID &&
                                                                                  (dev.DeviceID == SANDYBRIDGE_EP_CORE_DEVID || dev.DeviceID == IVYTOWN_EP_CORE_DEVID || dev.DeviceID == HASWELL_EP_CORE_DEVID || dev.DeviceID == BROADWELL_EP_CORE_DEVID || dev.DeviceID == SKYLAKE_SP_CORE_DEVID || dev.DeviceID == CASCADE_LAKE_SP_CORE_DEVID)))
                        {

                            //First: Check if VT-d andl HPA enabled
                            uint vtdVal = _pciExCfg.GetPciRegVal32(new BdfEx(device.Bdf.Segment,
                                device.Bdf.Bus, EP_PROCESSOR_CORE_DEVICE_NUM, EP_PROCESSOR_CORE_FUNC_NUM),
                                                                   VTBAR_OFFSET);

                            // The VTBAR register is read at device 5, function 0 on the matched
                            // device's bus; the VTGENCTRL register is read only when VTBAR passes
                            // all three tests.
                            if (((vtdVal & VTBAR_ENABLED_MASK) == VTBAR_ENABLED_MASK) 
                                    && (vtdVal != VTBAR_INVALID_ALL_FFs)
                                    && (vtdVal != VTBAR_INVALID_ALL_ZEROES))
                            {
                                //If so, get the Address width and add it to the list.
                                UInt32 hostAddressWidthVal = _pciExCfg.GetPciRegVal32(new BdfEx(device.Bdf.Segment,
                                device.Bdf.Bus, EP_PROCESSOR_CORE_DEVICE_NUM, EP_PROCESSOR_CORE_FUNC_NUM),
                                VTGENCTRL_OFFSET);
                                // Bits 7:4 plus 36: a register value of 0x30 gives 3 + 36 = 39
                                // bits, and 0x25 gives 2 + 36 = 38.
                                vtdSupportedAddressWidths.Add(
                                    (((hostAddressWidthVal & 0xF0) >> 4)) + VTGENCTRL_DECIMAL_PADDING_FOR_HPA_LIMIT);
                            }
                        }
                    }

                    // The list is empty when the CPU is in neither group or no processor has a
                    // usable VTBAR; that case throws instead of returning a default.
                    if (vtdSupportedAddressWidths.Count == 0)
                    {
                        throw new TestFailureException(TestFailures.NoProcessorHasValidEnabledVTBAR);
                    }

                    //Choose the least address width value among all processors - we support max. that address width
                    vtdSupportedAddressWidths.Sort();
                    // After the ascending sort the first entry is the smallest, so widths 46 and
                    // 39 give 39.
                    return vtdSupportedAddressWidths[0];
                }
            }
        }

        [Pvt("/Chipset/PCH/PCI/Model", "Retrieves PCH/PCI Model information (C600_series)")]
        public string PCH_PCIModel
        {
            get
            {
                // Unlike PchModel, this getter catches nothing, so a failed detection escapes as
                // DetectionException.
                return GetCurrentChipset().GetModelString();
            }
        }

        /// <summary>
        /// Returns the the Bus:Device:Function location of the current chipset
        /// </summary>
        /// <returns></returns>
        public BdfEx GetChipsetBdf()
        {
            var hub = GetCurrentChipset();
            return hub.Bdf;
        }

        /// <summary>
        /// Returns the current chipset based on the vendor ID/ Device ID combination over the bus.
        /// </summary>
        /// <returns>Current chipset</returns>
        public ControllerHub GetCurrentChipset()
        {
            if (_currentChipset == null)
            {
                // Matches on vendor ID plus the supported PCH device IDs first.
                var chipsets = _pciEnumerator.FindDevices(dev  => dev.VendorID == INTEL_VENDOR_ID &&
                                                                  ChipsetDeviceIDs.Contains(dev.DeviceID));

                // this list contains supported PCH SKUs,
                // if no chipsets found, use LPC BDF check
                if (chipsets == null || chipsets.Count <= 0)
                {
                    BdfEx lpcBdf = new BdfEx(0, PCI_BUSNUM_DEF_LPCBUS, PCI_DEVNUM_DEF_LPCBUS, PCI_FUN_DEF_LPCBUS);
                    chipsets = _pciEnumerator.FindDevices(dev => dev.Bdf.Equals(lpcBdf));
                }

                if (chipsets == null)
                {
                    throw new DetectionException("GetCurrentChipset no chipsets found at BDF(0,0,31,0) or with Patsburg DID.");
                }

                // Exactly one match is required, so no device at the fallback location throws
                // here, and so do two supported PCH devices.
                if (chipsets.Count != 1)
                {
                    throw new DetectionException(String.Format("GetCurrentChipset incorrect number of chipsets detected = {0}, should be 1", chipsets.Count));
                }

                var chipsetFactory = new ControllerHubFactory(_pciExCfg);
                // The result is cached only on success, so a failed detection is tried again on
                // the next call.
                _currentChipset = chipsetFactory.CreateControllerHub(chipsets[0]);
            }

            return _currentChipset;
        }

        /// <summary>
        /// This is a cached value that is set as the device number for the PCH device.
        /// </summary>
        public ushort PchDeviceNumber
        {
            get
            {
                // Computed once from the current chipset's BDF and reused afterwards.
                if (!_isPchDevNumSet)
                {
                    ControllerHub hub = GetCurrentChipset();
                    
                    _pchDeviceNumber = hub.Bdf.Device;

                    _isPchDevNumSet = true;
                }
                return _pchDeviceNumber;
            }

        }
        

        /// <summary>
        /// Fills the dictionary of controller hubs on the bus, when empty, with the MCH if it is
        /// detected and with the current chipset
        /// </summary>
        private void GetControllerHubs()
        {
            // Runs only while the dictionary is empty, so later calls reuse the first result.
            if (_controllerHubs.Count == 0)
            {
                _controllerHubs.Clear();
                ControllerHub currentChipset = GetCurrentChipset();
                var controllerHubFactory = new ControllerHubFactory(_pciExCfg);

                // Looks for the MCH at a BdfEx built from MCH_DEVICE_NUMBER, which is zero, in all
                // three positions.
                var mchHubs = _pciEnumerator.FindDevices(dev =>
                    dev.Bdf.Equals(new BdfEx(MCH_DEVICE_NUMBER, MCH_DEVICE_NUMBER, MCH_DEVICE_NUMBER)));

                // The MCH entry is added only when exactly one device matches; otherwise key 0 is
                // absent.
                if(mchHubs != null && mchHubs.Count == 1)
                {
                    ControllerHub mchHub = controllerHubFactory.CreateControllerHub(mchHubs[0]);
                    _controllerHubs.Add(MCH_DEVICE_NUMBER, mchHub);
                }
                
                
                // Key 31 always holds the same cached object that GetCurrentChipset returns.
                _controllerHubs.Add(ICH_DEVICE_NUMBER, currentChipset);
            }
        }

        /// <summary>
        /// Returns the controller hub based on the device number
        /// </summary>
        /// <param name="devNum"></param>
        /// <returns></returns>
        private ControllerHub GetControllerHub(uint devNum)
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    // A hub with a known model is returned as is. Otherwise, key 0 is used when
                    // the key 31 entry is an ICH, and PchDeviceNumber when it is not. So an
                    // unknown MCH with a PCH at device 31 yields the PCH hub, while an unknown MCH
                    // beside an ICH yields the same unknown MCH entry again.
                    var hub = ControllerHubs[devNum];//Store the current controller hub

                    //becomes valid if it is able to determine a detected controller hub 
                    if (!hub.IsUnknown)
                    {
                        return hub;
                    }

                    //Otherwise, figure out if it is ICH or some other
                    //To do that, check if the current device is ICH
                    devNum = ControllerHubs[ICH_DEVICE_NUMBER].IsICH
                                           ? (uint)MCH_DEVICE_NUMBER
                                           : PchDeviceNumber;
                    
                    //Now return the controller hub based on devNum
                    return ControllerHubs[devNum];
                }
                catch (DriverLibException ex)
                {
                    Logger.Write("GetControllerHub exception, ex = " + ex.Message, THIS_MODULE, (int)LogType.L1);
                    // Rethrows after logging, so callers keep their own handling of driver errors.
                    throw;
                }
            }

        }

        /// <summary>
        /// Returns a collection of all of the controller hubs hanging off the bus
        /// </summary>
        private Dictionary<uint, ControllerHub> ControllerHubs
        {
            get
            {
                // Each read makes sure the dictionary is filled before it is returned.
                GetControllerHubs();
                return _controllerHubs;
            }
        }

    }
}

/*
 * Gathers network hardware facts for validation queries from several sources: WMI adapter data and
 * PCI enumeration for the card list, and raw PCI configuration reads for fixed onboard Ethernet
 * controllers. Wireless, Bluetooth, WiGig and driver-version facts come from the APIs reached
 * through DetectionEngine. NIC is a lazily created singleton whose constructor captures the PCI
 * enumerator and NIC API, and Nics builds the Card list once and caches it. Card objects are fixed
 * snapshots built from either an API adapter or a PCI device, and they show their IDs as
 * four-digit uppercase hex. Version-typed getters turn missing or unparsable versions into
 * TestFailureException, while string getters mostly return an empty string or a fixed message.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Net.NetworkInformation;

using Intel.PVT.Detection.Platform.PlatformLib;

using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;

using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;

using Intel.PVT.Platform.Definitions;
using System.Linq;
using System.Management;
using Intel.PVT.Detection.Platform.PlatformLib.Bluetooth;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Detection.Platform.PlatformLib.SetupDi;
using Intel.PVT.Detection.Wireless;

namespace Intel.PVT.Detection
{
    public class NIC
    {
        #region enumNic Attribute

        /// <summary>
        /// One network adapter as a read-only record. Its fields are set once in a private
        /// constructor and never change afterwards.
        /// </summary>
        public class Card
        {
            #region constructors

            private Card()
            {
            }

            /// <summary>
            /// Pulls the device and subsystem IDs out of the hardware ID text with the two regexes,
            /// taking the four hex digits after each tag. For a hardware ID containing
            /// "DEV_1A2B&amp;SUBSYS_3C4D" this gives _dev 0x1A2B and _subfunc 0x3C4D. When a tag is
            /// absent, or its digits are lowercase so the case-sensitive pattern fails, that field
            /// stays 0 and Model or SubFunc reads "0000".
            /// </summary>
            private Card(NicDevice device)
            {
                using (new Tracer("NIC"))
                {
                    _description = device.Description;
                    Match m = DeviceFinder.Match(device.HwID);
                    if (m.Success)
                    {
                        string devID = m.Groups[1].Value;
                        _dev = ushort.Parse(devID, NumberStyles.HexNumber);
                    }
                    m = SubsysFinder.Match(device.HwID);
                    if (m.Success)
                    {
                        string subsysID = m.Groups[1].Value;
                        _subfunc = ushort.Parse(subsysID, NumberStyles.HexNumber);
                    }
                    _driverEnabled = device.DriverEnabled;
                    _driverVersion = device.DriverVersion;
                    _macAddress = device.MACAddress;
                }
            }

            /// <summary>
            /// Copies the IDs, driver state and MAC address directly from the adapter reported by
            /// the NIC API.
            /// </summary>
            private Card(Platform.PlatformLib.NICAdapter device)
            {
                using (new Tracer("NIC"))
                {
                    _description = device.Description;
                    _dev = device.Device;
                    _subfunc = device.SubFunction;
                    _driverEnabled = device.DriverEnabled;
                    _driverVersion = device.DriverVersion;
                    _macAddress = device.MACAddress;
                }
            }

            /// <summary>
            /// Builds a card for a PCI device that the NIC API did not report, so there is no
            /// driver data. The driver reads as disabled and the version is empty, which makes
            /// DriverVersion throw. The MAC address keeps its empty default. A known device gets an
            /// empty description; any other gets "Unknown NIC".
            /// </summary>
            private Card(PciExDevice device, bool known)
            {
                using (new Tracer("NIC"))
                {
                    _dev = device.DeviceID;
                    _subfunc = device.SubsystemId;

                    // WMI fields not supported right now.
                    _driverEnabled = false;
                    _driverVersion = String.Empty;

                    _description = known ? String.Empty : "Unknown NIC";
                }
            }
            #endregion

            #region properties

            [Pvt("/Model", "Returns the NIC model")]
            public string Model
            {
                get
                {
                    using (new Tracer("NIC"))
                    {
                        // Formats the ID as four uppercase hex digits, high byte first.
                        // BitConverter gives bytes in machine order, low byte first on
                        // little-endian hardware, so they are reversed before formatting. For
                        // example, 0x1A2B gives bytes 2B 1A, which reverse to 1A 2B, then the text
                        // "1A-2B", and finally "1A2B".
                        byte[] val = BitConverter.GetBytes(_dev);
                        Array.Reverse(val);
                        return BitConverter.ToString(val).Replace("-", string.Empty);
                    }
                }
            }

            [Pvt("/SubFunc", "Returns the NIC Subfunction")]
            public string SubFunc
            {
                get
                {
                    using (new Tracer("NIC"))
                    {
                        // Same formatting as Model; for example, 0x3C4D becomes "3C4D".
                        byte[] val = BitConverter.GetBytes(_subfunc);
                        Array.Reverse(val);
                        return BitConverter.ToString(val).Replace("-", string.Empty);
                    }
                }
            }

            [Pvt("/BrandString", "Returns NIC brand string")]
            public string BrandString
            {
                get
                {
                    return _description;
                }
            }

            [Pvt("/DriverEnabled", "Determines if the NIC driver is enabled")]
            public bool DriverEnabled
            {
                get
                {
                    return _driverEnabled;
                }
            }

            [Pvt("/DriverVersion", "Returns NIC driver version")]
            public string DriverVersionString
            {
                get
                {
                    return _driverVersion;
                }
            }

            [Pvt("/Driver_Version", "Returns NIC driver version")]
            public Version DriverVersion
            {
                get
                {
                    try
                    {
                        return new Version(_driverVersion);
                    }
                    catch (Exception)
                    {
                        throw new TestFailureException("The NIC driver version not found on this platform.");
                    }
                }
            }

            [Pvt("/MACAddress", "Physical Address")]
            public string MacAddress
            {
                get { return _macAddress; }
            }

            #endregion

            #region static methods

            /// <summary>
            /// Builds the card list in two passes. The first adds every adapter from the NIC API.
            /// The second adds every PCI device with the network-controller class code that those
            /// adapters did not already cover. The result may be empty but is never null.
            /// </summary>
            public static NIC.Card[] GetCards(IPciExEnumerator pciEnum, Platform.PlatformLib.INic nicApi)
            {
                List<Card> tmpList = new List<Card>();

                List<ushort> IntelDeviceIDs = new List<ushort>(IntelDevices);
                List<ushort> Adapters = new List<ushort>();
                
                List<Platform.PlatformLib.NICAdapter> nics = nicApi.GetNICAdapters();
                if (nics != null)
                {
                    foreach (Platform.PlatformLib.NICAdapter card in nics)
                    {
                        Card newCard = new Card(card);
                        tmpList.Add(newCard);
                        // Model round-trips _dev through hex text, so this number equals the
                        // card's device ID and can be matched against PCI device IDs below.
                        ushort model = ushort.Parse(newCard.Model, NumberStyles.HexNumber);
                        Adapters.Add(model);
                    }
                }

                // FindDevices takes a predicate; here it keeps only devices whose class code
                // equals BASE_CLASS_NETWORK_CONTROLLER.
                foreach (PciExDevice device in pciEnum.FindDevices(dev => dev.ClassCode ==
                    BASE_CLASS_NETWORK_CONTROLLER))
                {
                    // Do not include devices already refreshed from WMI.
                    if (Adapters.Contains(device.DeviceID))
                    {
                        // Removing one entry per match pairs duplicate models one to one. With two
                        // API adapters of ID 0x1A2B and three matching PCI devices, the first two
                        // PCI devices are skipped and the third is added as its own card.
                        Adapters.Remove(device.DeviceID);
                        continue; 
                    }

                    Card newCard;
                    
                    // Check the vendor first.
                    if (device.VendorID == 0x8086)
                    {
                        // If the DeviceID is in our list of known cards, return 
                        // a full card.
                        if (IntelDeviceIDs.Contains(device.DeviceID))
                        {
                            // Only a vendor 0x8086 device whose ID appears in IntelDevices gets
                            // the known flag. Every other device, whichever branch it takes, is
                            // built as "Unknown NIC".
                            newCard = new Card(device, true);

                        }
                        else
                        {
                            newCard = new Card(device, false);
                        }
                    }
                    else
                    {
                        // For non-Intel devices with base class NIC.
                        newCard = new Card(device, false);
                    }
                    tmpList.Add(newCard);
                }
                
                return tmpList.ToArray();
            }

            #endregion

            #region private data

            public static Chuck.IPlatformLib PlatformLib = DetectionLibFactory.GetPlatformLib();
            private const ushort BASE_CLASS_NETWORK_CONTROLLER = 0x02;
            private readonly ushort _dev;
            private readonly ushort _subfunc;
            private readonly bool _driverEnabled;
            private readonly string _description = String.Empty;
            private readonly string _driverVersion = String.Empty;
            private readonly string _macAddress = String.Empty;
            /// <summary>
            /// Both patterns are case-sensitive and capture exactly four uppercase hex digits after
            /// the tag.
            /// </summary>
            private static readonly Regex DeviceFinder = new Regex(@"DEV_([0-9A-F]{4})");
            private static readonly Regex SubsysFinder = new Regex(@"SUBSYS_([0-9A-F]{4})");
            /// <summary>
            /// Device IDs counted as known when the vendor is 0x8086. GetCards copies this list
            /// before reading it.
            /// </summary>
            private static readonly List<ushort> IntelDevices = new List<ushort>
                                                                    {
                                                                        0x1502,
                                                                        0x10DE,
                                                                        0x10F5,
                                                                        0x4232,
                                                                        0x4235,
                                                                        0x4236,
                                                                        0x4237,
                                                                        0x423A,
                                                                        0x423B,
                                                                        0x423C,
                                                                        0x423D,
                                                                        0x10EF,
                                                                        0x10EA,
                                                                        0x0086,
                                                                        0x0088,
                                                                        0x422B,
                                                                        0x4238,
                                                                        0x0082,
                                                                        0x0085
                                                                    };
            #endregion
        }

        #endregion

        #region singleton support

        private readonly IPciExEnumerator _pciEnum;
        private readonly Platform.PlatformLib.INic _nic;
        private static object syncRoot = new object();
        private static NIC _instance = null;
        private const string THIS_MODULE = "NIC.cs";
        
        
        // This implementation is lock safe.
        public static NIC Instance
        {
            get
            {
                // The outer test skips the lock once the instance exists. The inner test stops a
                // second thread from building another NIC while the first holds the lock.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new NIC();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// The shared instance takes its PCI enumerator and NIC API from DetectionEngine on first
        /// access.
        /// </summary>
        private NIC()
        {
            _pciEnum = DetectionEngine.PciExEnumerator;
            _nic = DetectionEngine.NicApi;
        }

        /// <summary>
        /// Lets callers supply their own enumerator and NIC API in place of the DetectionEngine
        /// ones.
        /// </summary>
        internal NIC(IPciExEnumerator mockEnum, Platform.PlatformLib.INic mockNic)
        {
            _pciEnum = mockEnum;
            _nic = mockNic;
        }

        internal NIC(IPciExEnumerator mockEnum)
        {
            _pciEnum = mockEnum;
        }

        #endregion

        #region Properties
       
        /// <summary>
        /// Fixed PCI locations probed by GbEExistsAndIsEnabled. The Skl one is used for the PCH
        /// families listed there, and this one for every other chipset.
        /// </summary>
        private readonly BdfEx _bdfdeviceEthernet = 
            new BdfEx(0x0000, 0, 0x19, 0);
        private readonly BdfEx _bdfdeviceEthernetSkl =
            new BdfEx(0x0000, 0, 0x1F, 6);
        private NIC.Card[] _nics;
        [Pvt("/NIC/NICs", "Returns a list of NICs", Countable = true)]
        public NIC.Card[] Nics
        {
            get
            {
                using (new Tracer("NIC"))
                {
                    // Built on first read and kept for the instance's lifetime, so adapters added
                    // or removed later are not seen. Count also goes through here.
                    return _nics ?? (_nics = NIC.Card.GetCards(_pciEnum, _nic));
                }
            }
        }

        /// <summary>
        /// Returns the number of NICs found
        /// </summary>
        [Pvt("/NIC/NICs/Count", "Returns number of NICs on platform")]
        public UInt64 Count
        {
            get
            {
                using (new Tracer("NIC"))
                {
                    return (UInt64)Nics.Length;
                }
            }
        }

        /// <summary>
        /// True if the LM82579 device exists and is enabled, false otherwise
        /// </summary>
        [Pvt("/NIC/LM82579ExistsAndIsEnabled", "Returns true if there is a PCI device with VendorID = 8086h, DeviceID == 1502h, and it is enabled (PCI offset 04h, bit 0 or bit 1 are set")]
        public bool Lm82579ExistsAndIsEnabled
        {
            get
            {
                // Looks the device up by vendor and device ID, then reads the byte at
                // configuration offset 4.
                PciExDevice lm82579NicDevice = DetectionEngine.PciExEnumerator.FindDevice(0x8086, 0x1502);
                if(lm82579NicDevice == null)
                {
                    // A missing device is reported as false, not as an error.
                    return false;
                }
                uint cmdReg = DetectionEngine.PciExpressCfg.GetPciRegVal08(lm82579NicDevice.Bdf, 4u);
                // Masks the two lowest bits: a value of 0x06 gives 2 and so true, while 0x04 gives
                // 0 and so false.
                return ((cmdReg & 0x3) > 0);
            }
        }

        /// <summary>
        /// True if the i217-LM device exists and is enabled, false otherwise
        /// </summary>
        [Pvt("/NIC/i217LMExistsAndIsEnabled", "Returns true if there is a PCI device with VendorID = 8086h, DeviceID == 153Ah, and it is enabled (PCI offset 04h, bit 0 or bit 1 are set")]
        public bool i217LMExistsAndIsEnabled
        {
            get
            {
                // Same test as Lm82579ExistsAndIsEnabled, only with device ID 0x153A.
                PciExDevice lm82579NicDevice = DetectionEngine.PciExEnumerator.FindDevice(0x8086, 0x153A);
                if (lm82579NicDevice == null)
                {
                    return false;
                }
                uint cmdReg = DetectionEngine.PciExpressCfg.GetPciRegVal08(lm82579NicDevice.Bdf, 4u);
                return ((cmdReg & 0x3) > 0);
            }
        }

        /// <summary>
        /// True if there is a NIC Adapter with type Wireless
        /// </summary>
        [Pvt("/NIC/Wireless/IsPresent", "Returns true a wireless profile is found, false otherwise")]
        public bool WirelessPresent
        {
            get
            {
                List<WirelessAdapter> wirelessList = DetectionEngine.WirelessApi.GetWirelessAdapters();
                // Asks the wireless API afresh on every read, and is true as soon as at least one
                // adapter is listed.
                return wirelessList.Count > 0;
            }
        }

        /// <summary>
        /// Return the Wireless Adapter Name
        /// </summary>
        [Pvt("/NIC/Wireless/Description", "Returns a description of the wireless interface")]
        public string WirelessDescription
        {
            get
            {
                // With no adapter, GetFirstWirelessAdapter returns a default WirelessAdapter, so
                // this returns whatever Name that default holds instead of throwing.
                WirelessAdapter wirelessAdapter = GetFirstWirelessAdapter();
                return wirelessAdapter.Name;
            }
        }

        /// <summary>
        /// Return the Wireless Adapter Name of 2nd wireless adapter
        /// </summary>
        [Pvt("/NIC/Wireless/Type2_Description", "Returns a description of the wireless interface")]
        public string Type2_WirelessDescription
        {
            get
            {
                // Reads the second adapter only when the API lists exactly two. With one, or three
                // or more, a default WirelessAdapter is used.
                WirelessAdapter wirelessAdapter = GetSecondWirelessAdapter();
                return wirelessAdapter.Name;
            }
        }

        /// <summary>
        /// Return the Wireless Adapter Driver Version String
        /// </summary>
        [Pvt("/NIC/Wireless/WirelessDeviceDriverVersion", "Returns driver version of the wireless adapter interface")]
        public string WirelessDeviceDriverVersion
        {
            get
            {
                // A null version is logged and turned into an empty string.
                string version = DetectionEngine.SoftwareVersionApi.GetWirelessDeviceDriverVersion().Version;
                if (version != null)
                    return version;
                else
                {
                    Logger.Write(String.Format("Device class doesnt match wireless adapter name provided by wireless api"));
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Return the Wireless Adapter Driver Version
        /// </summary>
        [Pvt("/NIC/Wireless/WirelessDeviceDriver_Version", "Returns driver version of the wireless adapter interface")]
        public Version WirelessDeviceDriverVersion2
        {
            get
            {
                try
                {
                    // Any failure, including a null or malformed version string rejected by the
                    // Version constructor, ends as TestFailureException.
                    SoftwareVersion version = DetectionEngine.SoftwareVersionApi.GetWirelessDeviceDriverVersion();
                    return new Version(version.Version);
                }
                catch (Exception)
                {
                    Logger.Write(String.Format("Device class doesnt match wireless adapter name provided by wireless api"));
                    throw new TestFailureException("The wireless device driver version not found on this platform.");
                }
            }
        }

        /// <summary>
        /// Returns the manufacturer of the wireless adapter that we have
        /// </summary>
        [Pvt("/NIC/Wireless/Manufacturer", "Returns manufacturer name for the wireless interface")]
        public string WirelessManufacturer
        {
            get
            {
                string wm = GetFirstWirelessAdapter().Manufacturer;
                // Logs the result under the THIS_MODULE category with priority 3 before returning
                // it.
                Logger.Write("/NIC/Wireless/Manufacturer result: " + wm, THIS_MODULE, 3);
                return wm;
            }
        }

        /// <summary>
        /// Returns the manufacturer name of the 2nd wireless adapter
        /// </summary>
        [Pvt("/NIC/Wireless/Type2_Manufacturer", "Returns manufacturer name for the wireless interface")]
        public string Type2_WirelessManufacturer
        {
            get
            {
                WirelessAdapter wirelessAdapter = GetSecondWirelessAdapter();
                return wirelessAdapter.Manufacturer;
            }
        }

        /// <summary>
        /// Returns the pnpdevice id of the wireless adapter that we have
        /// </summary>
        [Pvt("/NIC/Wireless/PNPDeviceID", "Returns pnpdevice id for the wireless interface")]
        public string WirelessPnpDeviceID
        {
            get
            {
                return GetFirstWirelessAdapter().PnPDeviceID;
            }
        }

        /// <summary>
        /// True if the Intel Wi-Fi driver is present, false otherwise
        /// </summary>
        [Pvt("/NIC/Wireless/IntelWifiDriverPresentAndEnabled", "Returns true if Intel WiFi driver is present and enabled")]
        public bool IntelWifiDriverPresentAndEnabled
        {
            get
            {
                // Delegates entirely to the software version API; no caching or error translation
                // happens here.
                return DetectionEngine.SoftwareVersionApi.IsWifiPresentAndEnabled();
            }
        }

        /// <summary>
        /// The version of the Intel Wi-Fi driver
        /// </summary>
        [Pvt("/NIC/Wireless/IntelWifiDriverVersion", "Returns Intel Wi-Fi driver version, returns empty string if not present")]
        public string IntelWifiDriverVersionString
        {
            get
            {
                // Returns the API's version text, or an empty string when that text is null.
                string version = DetectionEngine.SoftwareVersionApi.GetIntelWifiDriverVersion().Version;
                if (version != null)
                    return version;
                return String.Empty;
            }
        }

        /// <summary>
        /// The version of the Intel Wi-Fi driver
        /// </summary>
        [Pvt("/NIC/Wireless/IntelWifiDriver_Version", "Returns Intel Wi-Fi driver version, returns empty string if not present")]
        public Version IntelWifiDriverVersion
        {
            get
            {
                try
                {
                    // Parsing fails for null or malformed text, and every failure, whether from
                    // the API or the parse, becomes TestFailureException.
                    SoftwareVersion version = DetectionEngine.SoftwareVersionApi.GetIntelWifiDriverVersion();
                    return new Version(version.Version);
                }
                catch (Exception)
                {
                    throw new TestFailureException("The Intel Wi-Fi device was not found on this platform.");
                }
            }
        }

        /// <summary>
        /// True if the Intel Bluetooth driver is present, false otherwise
        /// </summary>
        [Pvt("/NIC/BT/IntelBTDriverPresentAndEnabled", "Returns true if Intel Bluetooth driver is present and enabled")]
        public bool IntelBTDriverPresentAndEnabled
        {
            get
            {
                try
                {
                    // Convert.ToBoolean accepts only "True" or "False" in any letter case. Other
                    // text throws FormatException, which the catch turns into
                    // TestFailureException. Null data or an empty flag gives false.
                    BluetoothAdapterData data = DetectionEngine.BluetoothApi.GetIntelBtDeviceInfo();
                    if (data != null && !string.IsNullOrEmpty(data.BtEnabled))
                        return Convert.ToBoolean(data.BtEnabled);
                    return false;
                }
                catch(Exception e)
                {
                    Logger.Write("IntelBTDriverPresentAndEnabled Path---" + e.Message);
                    throw new TestFailureException("The Intel Bluetooth device was not found on this platform.");
                }
            }
        }

        /// <summary>
        /// The version of the Intel Bluetooth driver
        /// </summary>
        [Pvt("/NIC/BT/IntelBTDriverVersion", "Returns Intel Bluetooth driver version, returns empty string if not present")]
        public string IntelBTDriverVersionString
        {
            get
            {
                try
                {
                    // Missing data gives an empty string. Any exception from the Bluetooth API is
                    // logged with this getter's name and rethrown as TestFailureException.
                    BluetoothAdapterData data = DetectionEngine.BluetoothApi.GetIntelBtDeviceInfo();
                    if (data != null && !string.IsNullOrEmpty(data.Version))
                        return data.Version;
                    return String.Empty;
                }
                catch (Exception e)
                {
                    Logger.Write("IntelBTDriverVersionString Path---" + e.Message);
                    throw new TestFailureException("The Intel Bluetooth device was not found on this platform.");
                }
            }
        }

        /// <summary>
        /// The version of the Intel Bluetooth driver
        /// </summary>
        [Pvt("/NIC/BT/IntelBTDriver_Version", "Returns Intel Bluetooth driver version, returns empty string if not present")]
        public Version IntelBTDriverVersion
        {
            get
            {
                try
                {
                    // With no version text, new Version(String.Empty) throws. So this getter also
                    // ends in TestFailureException when the version is absent, after logging the
                    // message.
                    BluetoothAdapterData data = DetectionEngine.BluetoothApi.GetIntelBtDeviceInfo();
                    if (data != null && !string.IsNullOrEmpty(data.Version))
                        return new Version(data.Version);
                    return new Version(String.Empty);
                }
                catch (Exception e)
                {
                    Logger.Write("IntelBTDriverVersion Path---" + e.Message);
                    throw new TestFailureException("The Intel Bluetooth device was not found on this platform.");
                }
            }
        }

        /// <summary>
        /// The description of the Intel Bluetooth driver
        /// </summary>
        [Pvt("/NIC/BT/IntelBTDriverDescription", "Returns Intel Bluetooth driver description, returns empty string if not present")]
        public string IntelBTDriverDescription
        {
            get
            {
                try
                {
                    // Same error handling as IntelBTDriverVersionString, but returning the
                    // description text.
                    BluetoothAdapterData data = DetectionEngine.BluetoothApi.GetIntelBtDeviceInfo();
                    if (data != null && !string.IsNullOrEmpty(data.Description))
                        return data.Description;
                    return String.Empty;
                }
                catch (Exception e)
                {
                    Logger.Write("IntelBTDriverDescription Path---" + e.Message);
                    throw new TestFailureException("The Intel Bluetooth device was not found on this platform.");
                }
            }
        }


        /// <summary>
        /// True if the GbE device exists and is enabled, false otherwise
        /// </summary>
        [Pvt("/NIC/GbeExistsAndIsEnabled", "Returns true if GbE exists and is enabled ")]
        public bool GbEExistsAndIsEnabled
        {
            get
            {
                // The five PCH checks choose which fixed PCI location to probe. Any other chipset
                // uses _bdfdeviceEthernet.
                if (PchFactory.IsSunrisePointPCH() || 
                    PchFactory.IsLewisburgPCH() || 
                    PchFactory.IsKabyPointPCH() ||
                    PchFactory.IsCannonPointPch() ||
                    PchFactory.IsCometPointPch())
                {
                    // On either location, a 16-bit read of 0xFFFF at offset 0 makes the getter
                    // report false. So does a command register at offset 4 that
                    // IsCommandRegSetToDisabled rejects.
                    if (DetectionEngine.PciExpressCfg.GetPciRegVal16(_bdfdeviceEthernetSkl, 0) == 0xFFFF)
                        return false;
                    if (PciExDevice.IsCommandRegSetToDisabled(DetectionEngine.PciExpressCfg.GetPciRegVal16(_bdfdeviceEthernetSkl, 4)))
                        return false;
                }
                else
                {
                    if (DetectionEngine.PciExpressCfg.GetPciRegVal16(_bdfdeviceEthernet, 0) == 0xFFFF)
                        return false;
                    if (PciExDevice.IsCommandRegSetToDisabled(DetectionEngine.PciExpressCfg.GetPciRegVal16(_bdfdeviceEthernet, 4)))
                        return false;
                }
                // Reached only when both reads on the chosen location passed.
                return true;
            }
        }

        /// <summary>
        /// True if there is a wired Ethernet service and is detected, false otherwise
        /// </summary>
        [Pvt("/NIC/WiredEthernetExists", "Returns true if a wired ethernet exists, false otherwise")]
        public bool WiredEthernetExists
        {
            get
            {
                // True when some physical SD, USB or PCI adapter from WMI has a matching
                // NetworkInterface of type Ethernet.
                using (ManagementObject wiredAdapter = GetWiredNetworkAdapter())
                {
                    return wiredAdapter != null;
                }
            }
        }

        /// <summary>
        /// Returns the wired ethernet name
        /// </summary>
        [Pvt("/NIC/WiredEthernetName", "Returns wired ethernet name")]
        public string WiredEthernetName
        {
            get
            {
                try
                {
                    // Runs the WMI search and the interface matching. Any exception in either step
                    // becomes TestFailureException.
                    NetworkInterface adapter = GetWiredNetworkInterface();
                    if (adapter == null)
                    {
                        // A fixed message is returned rather than null when no wired adapter
                        // matched.
                        return "No Wired Network Interface/Adapter Detected";
                    }
                    return adapter.Description;
                }
                catch (Exception)
                {
                    throw new TestFailureException("Unable to retrieve the name. The adapter may not be enabled.");
                }
            }
        }

        /// <summary>
        /// Returns true the adapter has a device ID that is confirmed to work with WiGig
        /// </summary>
        [Pvt("/NIC/Wigig/IsPresent", "Returns true if a WiGig adapter is present")]
        public bool WigigPresent
        {
            get
            {
                // The WiGig API is asked on every read, and a device ID of 0 is treated as no
                // adapter.
                if (DetectionEngine.WigigApi.GetWigigAdapter().Device != 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Returns the device id of the first WiGig adapter present
        /// </summary>
        [Pvt("/NIC/Wigig/WigigDeviceID", "Returns the device id of the WiGig adapter present")]
        public string WigigDeviceID
        {
            get
            {
                PVT.Detection.Platform.PlatformLib.WigigData.WigigAdapter wigigAdapter = DetectionEngine.WigigApi.GetWigigAdapter();
                if (wigigAdapter.Device != 0)
                    return (wigigAdapter.Device).ToString("x4").Substring(0, 4).ToUpper();
                return null;
            }
        }

        /// <summary>
        /// Returns the SubSystem ID of the first WiGig adapter present
        /// </summary>
        [Pvt("/NIC/Wigig/WigigSubSystemID", "Returns the device id of the WiGig adapter present")]
        public string WigigSubSystemID
        {
            get
            {
                PVT.Detection.Platform.PlatformLib.WigigData.WigigAdapter wigigAdapter = DetectionEngine.WigigApi.GetWigigAdapter();
                // Same formatting as WigigDeviceID, applied to the SubFunction value; 0 returns
                // null.
                if (wigigAdapter.SubFunction != 0)
                    return (wigigAdapter.SubFunction).ToString("x4").Substring(0, 4).ToUpper();
                return null;
            }
        }

        /// <summary>
        /// Returns the Description of the driver for the first WiGig adapter detected. The description tends to be short as it is the friendly name
        /// of the driver
        /// </summary>
        [Pvt("/NIC/Wigig/WigigAdapterDescription", "Returns the WiGig adapter description for the Wigig device driver")]
        public string WigigAdapterDescription
        {
            get
            {
                PVT.Detection.Platform.PlatformLib.WigigData.WigigAdapter wigigAdapter = DetectionEngine.WigigApi.GetWigigAdapter();
                // An empty description is replaced by a fixed not-detected message.
                if (wigigAdapter.Description == "")
                    return "WiGig Adapter driver was not detected";
                return wigigAdapter.Description;
            }
        }

        /// <summary>
        /// Returns the Driver version
        /// </summary>
        [Pvt("/NIC/Wigig/WigigDriverVersion", "Returns the WiGig driver version for the Wigig device driver")]
        public string WigigDriverVersion
        {
            get
            {
                PVT.Detection.Platform.PlatformLib.WigigData.WigigAdapter wigigAdapter = DetectionEngine.WigigApi.GetWigigAdapter();
                // An empty driver version is likewise replaced by the not-detected message.
                if (wigigAdapter.DriverVersion == "")
                    return "WiGig Adapter driver was not detected";
                return wigigAdapter.DriverVersion;
            }
        }

        /// <summary>
        /// Returns the driver version in a Version format
        /// </summary>
        [Pvt("/NIC/Wigig/WigigDriverVersionTernary", "Returns the WiGig driver version for the Wigig device driver in ulong format")]
        public Version WigigDriverVersionTernary
        {
            get
            {
                // Starts from new Version(), which is 0.0, and replaces it with the parsed
                // driver version text of the WiGig adapter when that text is not empty.
                string driverVersion = DetectionEngine.WigigApi.GetWigigAdapter().DriverVersion;
                Version v = new Version();
                if (driverVersion != "")
                {
                    v = new Version(driverVersion);
                }
                return v;
            }
        }

        #endregion

        #region private methods

        private IEnumerable<ManagementObject> GetAllPhysicalNetworkAdapters()
        {
            // Asks WMI only for adapters flagged as physical, so virtual adapters never reach the
            // filter below.
            List<ManagementObject> networkAdapters = new List<ManagementObject>();

            using (ManagementObjectCollection adaptors = Common.WmiHelper.QueryWmi("root\\CIMV2", "Select * From Win32_NetworkAdapter WHERE PhysicalAdapter = 'True'"))
            {
                foreach (ManagementObject adaptor in adaptors)
                {
                    // Splits the PNPDeviceID on backslashes and tests the first segment. For example,
                    // "PCI\X\Y" gives "PCI" and is kept, while a prefix such as "ROOT" is dropped.
                    string[] deviceID = adaptor.Properties["PNPDeviceID"].Value.ToString().Split('\\');

                    // Check the device id to make sure we are only interested
                    // in system devices, usb devices, and pci devices.
                    if (deviceID[0] == "SD" || deviceID[0] == "USB"
                        || deviceID[0] == "PCI")
                    {
                        networkAdapters.Add(adaptor);
                    }
                    else
                    {
                        adaptor.Dispose();
                    }
                }
            }

            return networkAdapters;
        }

        /// <summary>
        /// Links a WMI adapter to its .NET NetworkInterface by comparing the adapter's GUID
        /// property with NetworkInterface.Id. Returns null when no interface matches.
        /// </summary>
        private NetworkInterface GetNetworkInterface(ManagementObject networkAdapter)
        {
            // The full interface list is fetched afresh for every adapter checked.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            string deviceGuid = networkAdapter.Properties["GUID"].Value.ToString();
            return adapters.FirstOrDefault(nic => nic.Id == deviceGuid);
        }

        /// <summary>
        /// Walks the filtered adapters in WMI order and logs each matched interface type. Returns
        /// the first whose interface is Ethernet, or null when none qualifies.
        /// </summary>
        private ManagementObject GetWiredNetworkAdapter()
        {
            IEnumerable<ManagementObject> networkAdapters = GetAllPhysicalNetworkAdapters();
            foreach (var networkAdapter in networkAdapters)
            {
                var adapter = GetNetworkInterface(networkAdapter);
                if (adapter != null)
                {
                    Logger.Write("Network Interface Type Detected: " + adapter.NetworkInterfaceType);
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        return networkAdapter;
                    }
                }
                networkAdapter.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Finds the wired adapter and then looks its interface up again by GUID, so the WMI search
        /// and interface listing run again on each call. Returns null when no wired adapter is
        /// found.
        /// </summary>
        private NetworkInterface GetWiredNetworkInterface()
        {
            using (ManagementObject networkAdapter = GetWiredNetworkAdapter())
            {
                if (networkAdapter == null)
                {
                    return null;
                }
                return GetNetworkInterface(networkAdapter);
            }
        }

        /// <summary>
        /// Returns a default WirelessAdapter rather than null when the API lists none, so callers
        /// can read its properties without a null check. Otherwise returns the first listed
        /// adapter.
        /// </summary>
        public static WirelessAdapter GetFirstWirelessAdapter()
        {
            List<WirelessAdapter> wirelessList = DetectionEngine.WirelessApi.GetWirelessAdapters();
            Logger.Write("Number of wireless adapters: " + wirelessList.Count, THIS_MODULE, 3);
            if (wirelessList.Count == 0)
            {
                return new WirelessAdapter();
            }
            return wirelessList[0];
        }
        /// <summary>
        /// Uses index 1 only when exactly two adapters are listed; any other count gives a default
        /// WirelessAdapter.
        /// </summary>
        public static WirelessAdapter GetSecondWirelessAdapter()
        {
            List<WirelessAdapter> wirelessList = DetectionEngine.WirelessApi.GetWirelessAdapters();
            if (wirelessList.Count == 2)
            {
                return wirelessList[1];
            }
            return new WirelessAdapter();
        }

        /// <summary>
        /// Pairs a wireless adapter whose Manufacturer exactly equals one of the two literals
        /// tested below with the device whose description exactly equals that adapter's Name. The
        /// inner break ends the device scan and the outer check ends the adapter scan, so the first
        /// pairing wins. Returns null when no pairing exists.
        /// </summary>
        private static Device GetIntelWifiDevice()
        {
            var wirelessAdapterDetector = new WirelessAdapterDetector();
            var wirelessAdapters = wirelessAdapterDetector.GetWirelessAdapters();

            var devicesDetector = Device.GetAllDevices();
            Device intelWifiDevice = null;

            foreach (var adapter in wirelessAdapters)
            {
                // String.Equals here is ordinal and case-sensitive, so any other spelling or
                // casing of the manufacturer is skipped.
                if (adapter.Manufacturer.Equals("Intel Corporation") || adapter.Manufacturer.Equals("Intel"))
                {
                    foreach (var device in devicesDetector)
                    {
                        if (device.GetDescription().Equals(adapter.Name))
                        {
                            intelWifiDevice = device;
                            break;
                        }
                    }
                }
                if (intelWifiDevice != null)
                    break;
            }

            return intelWifiDevice;
        }

        /// <summary>
        /// True when the PCI enumerator finds a device with exactly this vendor and device ID.
        /// </summary>
        private bool isWigigAdapterPresent(ushort vendorId, ushort deviceId)
        {
            bool result = false;
            if (DetectionEngine.PciExEnumerator.FindDevice(vendorId, deviceId) != null)
                result = true;
            return result;
        }
        
        #endregion
    }
}

/*
 * Collects a one-time snapshot of the platform's firmware tables, PCI configuration space,
 * chipset, processor and security registers, flash layout, adapters, power, battery and OS details
 * into the container's properties, then writes them out as XML. DumpAllPlatformData drives it:
 * GetTheData calls each private collector in a fixed order, each wrapped in its own try/catch so
 * one failure is only logged. The inherited Serialize then runs with a file name, and WriteXml
 * emits one element per collected set in its own fixed order. Most collectors either fill a list
 * created by the constructor or replace a property with what a DetectionEngine API or factory
 * returns. When WriteXml writes a set, it also passes a flag saying whether the API that supplied
 * that set is a simulated implementation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Microsoft.Practices.EnterpriseLibrary.Logging;

using Intel.PVT.Detection;
using Intel.PVT.Common;
using Intel.PVT.Common.Interfaces;

using Intel.PVT.Detection.Driver.DriverLib.PciBus;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.Usb;
using static Intel.PVT.Detection.Platform.PlatformLib.AcpiNamespaceParser;
using Intel.PVT.Detection.Platform.PlatformLib.USB;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Intel.PVT.Detection.Platform.PlatformLib.Authenticate;
using Intel.PVT.Detection.USB;
using Intel.PVT.Detection.Wireless;
using Intel.PVT.Detection.Tpm;
using ICpu = Intel.PVT.Common.Interfaces.ICpu;

using Intel.PVT.Detection.Platform.PlatformLib.Bluetooth;
using Intel.PVT.Detection.Platform.PlatformLib.WigigData;
using Intel.PVT.Detection.Platform.PlatformLib.NIC;
using Intel.PVT.Detection.Platform.PlatformLib.OsData;
using Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData;
using Intel.PVT.Detection.PCH;

namespace PlatformDump
{
    /// <summary>
    /// Holds every collected data set as a public property and acts as its own IXmlSerializable
    /// root. Data is only ever collected in this class and written out through WriteXml; ReadXml
    /// does nothing.
    /// </summary>
    public class PlatformDumpContainer : PlatformDumpSerialization, IXmlSerializable
    {
        /// <summary>
        /// This constructor supports Partial initialization.  It allows the caller to instantiate this object without generating any Platform info.
        /// This constructor is intended to be used just for deserialization.
        /// </summary>
        public PlatformDumpContainer(bool partialInitialization)
        {
            // The boolean argument is never read, so true and false give the same object. Only
            // PciDevices is created here and every other property stays null.
            PciDevices = new List<PCIDevice>();
        }
        /// <summary>
        /// Creates the containers that the collectors fill with Add or by setting members.
        /// FitTable, SensorsList, Cameras, MicrophoneArrays, BroadbandAdapters and WirelessAdapters
        /// are not created here, so they stay null until their collector assigns them.
        /// </summary>
        public PlatformDumpContainer()
        {
            SmbiosTables = new SmbiosTablesContainer();
            PciDevices = new List<PCIDevice>();
            TxtData = new List<Mmio>();
            CpuIdInfoList = new List<CpuIdInfo.CpuPkgIds>();
            PchRegisters = new List<Mmio>();
            ProcessorRegisters = new List<Mmio>();
            AcpiTables = new List<AcpiTable>();
            try
            {
                TpmCmdRsp = new List<TPMData>();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error creating SerializableTPMCmdRsp object, error= {0}", e.Message), "PlatformDump", 1);
            }
            AcmData = new SerializableACMData();
            IoReadList = new List<IoRead>();
            MsrList = new List<MSR>();
            SpiFlashData = new SpiFlashInfo();
            SpiFlashRegions = new List<SpiFlashRegion>();
            SoftwareVersions = new List<SoftwareVersion>();
            SystemMetricsInfo = new SystemMetricsInfo();
            BatteryInfos = new List<BatteryInfo>();
            OsDataInfo = new OsInfo();
            AmtCmdRsp = new List<AMTData>();
            PowerInfo = new AlwaysOnAlwaysConnected();
            NicAdapters = new List<NICAdapter>();
            WigigAdapter = new WigigAdapter();
            TbControllerInfo = new TbControllerInfo();
            PnPInfoList = new List<PnPInfo>();
            AuthenticateInfo = new AuthenticateData();
            BluetoothInfo = new BluetoothAdapterData();
            AcpiNamespaceData = new AcpiNamespaceInfo();
        }

        public SmbiosTablesContainer SmbiosTables { get; set; }
        public List<PCIDevice> PciDevices { get; set; }
        public List<MSR> MsrList { get; set; }
        public List<Mmio> TxtData { get; set; }
        public List<Mmio> PchRegisters { get; set; }
        public List<CpuIdInfo.CpuPkgIds> CpuIdInfoList { get; set; }
        public List<Mmio> ProcessorRegisters { get; set; }
        public List<TPMData> TpmCmdRsp { get; set; }
        public SerializableACMData AcmData { get; set; }
        public List<IoRead> IoReadList { get; set; }
        public List<Sensor> SensorsList { get; set; }
        public List<CameraDevice> Cameras { get; set; }
        public List<MicrophoneArrayDevice> MicrophoneArrays { get; set; }
        public List<BroadbandAdapter> BroadbandAdapters { get; set; }
        /// <summary>
        /// Null until GetFitTable succeeds, because the constructor does not create it.
        /// </summary>
        public List<Mmio> FitTable { get; set; }
        public List<WirelessAdapter> WirelessAdapters { get; set; }
        public List<AcpiTable> AcpiTables { get; set; }
        public AlwaysOnAlwaysConnected PowerInfo { get; set; }
        public SpiFlashInfo SpiFlashData { get; set; }
        public List<SpiFlashRegion> SpiFlashRegions { get; set; }
        public List<SoftwareVersion> SoftwareVersions { get; set; }
        public SystemMetricsInfo SystemMetricsInfo { get; set; }
        public List<BatteryInfo> BatteryInfos { get; set; }
        public OsInfo OsDataInfo { get; set; }
        public List<AMTData> AmtCmdRsp { get; set; }
        public List<NICAdapter> NicAdapters { get; set; }
        public WigigAdapter WigigAdapter { get; set; }
        public TbControllerInfo TbControllerInfo { get; set; }
        public AuthenticateData AuthenticateInfo { get; set; }
        public BluetoothAdapterData BluetoothInfo { get; set; }
        public AcpiNamespaceInfo AcpiNamespaceData { get; set; }
        /// <summary>
        /// A public field, not a property, created empty by the full constructor and replaced by a
        /// sorted list in GetPnPInfo.
        /// </summary>
        public List<PnPInfo> PnPInfoList;

        /// <summary>
        /// Collects everything first and only then passes filename to the inherited Serialize.
        /// Collection failures are logged inside GetTheData, so a file is still written with
        /// whatever data was gathered.
        /// </summary>
        public void DumpAllPlatformData(string filename)
        {
            GetTheData();
            Serialize(filename);
        }

        /// <summary>
        /// Same as the overload above, but always uses the fixed file name PlatformDump.xml in the
        /// current directory.
        /// </summary>
        public void DumpAllPlatformData()
        {
            GetTheData();
            Serialize("PlatformDump.xml");
        }

        /// <summary>
        /// Runs only the PCI collector. It appends to PciDevices without clearing it, so calling it
        /// after a full dump adds a second set of devices.
        /// </summary>
        public void ReEnumeratePciConfigSpace()
        {
            GetPciDevicesData();
        }

        /// <summary>
        /// Each collector has its own try/catch, so an exception in one is logged at priority 1
        /// under the PlatformDump category and the rest still run. A property that a failing
        /// collector would have replaced keeps its constructor value, which is either an empty
        /// object or null.
        /// </summary>
        private void GetTheData()
        {
            try
            {
                GetBiosTables();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting BiosTables, error= {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetAcpiTables();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting AcpiTables, error= {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetPciDevicesData();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting PciDevices data, error= {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetMsRs();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting MSRs, error= {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetTxtData();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting TxtData, error= {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetPchRegisters();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting PCHRegisters, error= {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetCpuIdInfo();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting CpuId data, error= {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetProcessorRegisters();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting ProcessorRegisters, error= {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetTpmData();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting TPM data, error= {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetAcmData();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting ACM Date information, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetIoReadRegisters();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting IO registers, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetFitTable();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting FIT Table, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                // The camera, microphone and broadband collectors run only when the host
                // executable matches IsUltrabookVt or IsOqmt. WriteXml uses the same test, so
                // those null lists are never written for any other host.
                if (IsUltrabookVt() || IsOqmt())
                {
                    GetCameras();
                }
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting Cameras, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                if (IsUltrabookVt() || IsOqmt())
                {
                    GetMicrophoneArrays();
                }
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting Microphone Arrays, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetWirelessAdapters();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting WirelessAdapter, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                if (IsUltrabookVt() || IsOqmt())
                {
                    GetBroadbandAdapters();
                }
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting broadband adapters, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetNicAdapters();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting NicAdapter, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetWigigAdapter();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting WigigAdapter, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetThunderboltController();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting Thunderbolt Controller Info, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetAoAcData();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting system power capability data, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetSpiFlashData();
            }
            catch (Exception e)
            {
                Logger.Write(
                    string.Format("Error getting SPI Flash data, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetSoftwareVersionData();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting Software Version data, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetSystemMetricsData();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting digitizer data, error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetBatteryInfo();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting battery info , error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetOsInfo();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting OS info , error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetAmtData();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting TPM data, error= {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetPnPInfo();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting USB info , error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetAuthenticateInfo();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting Authenticate info , error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetBluetoothInfo();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting Bluetooth info , error = {0}", e.Message), "PlatformDump", 1);
            }

            try
            {
                GetAcpiNamespaceData();
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting AcpiNamespaceData info , error = [{0}]", e.Message), "PlatformDump", 1);
            }
        }

        /// <summary>
        /// The two digitizer values are read independently, so a failure in the first still allows
        /// the touch-point count to be stored.
        /// </summary>
        private void GetSystemMetricsData()
        {
            try
            {
                SystemMetricsInfo.DigitizerCapabilitiesBitField = DetectionEngine.SystemMetricsApi.GetDigitizerCapabilities();
            }
            catch (Exception e)
            {
                Logger.Write(
                    string.Format("Error getting touch digitizer capabilities, error = {0}", e.Message),
                    "PlatformDump", 1);
            }

            try
            {
                SystemMetricsInfo.MaxDigitizerTouchPoints = DetectionEngine.SystemMetricsApi.GetMaxDigitizerTouchPoints();
            }
            catch (Exception e)
            {
                Logger.Write(
                    string.Format("Error getting digitizer max touch points, error = {0}", e.Message),
                    "PlatformDump", 1);
            }
        }

        /// <summary>
        /// Each SPI region is read in its own try/catch and added to SpiFlashRegions in a fixed
        /// order: descriptor map, then component, region and master sections, then SFDP tables. A
        /// failed read simply leaves that region out. PchFactory.GetPch is called again for each
        /// read.
        /// </summary>
        private void GetSpiFlashData()
        {
            try
            {
                // The first argument is the XML name constant from SpiFlashSim that labels the
                // region. The second argument is the raw data returned for the current PCH.
                SpiFlashRegions.Add(new SpiFlashRegion(
                                        SpiFlashSim.XmlNameForDescriptorMap,
                                        DetectionEngine.SpiFlashApi.GetSpiDescriptorMap((IPch)PchFactory.GetPch())));
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting SPI Descriptor Map, error = {0}", e.Message),
                             "PlatformDump", 1);
            }

            try
            {
                SpiFlashRegions.Add(new SpiFlashRegion(
                                        SpiFlashSim.XmlNameForComponentSection,
                                        DetectionEngine.SpiFlashApi.GetSpiComponentSection((IPch)PchFactory.GetPch())));
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting SPI Component Section, error = {0}", e.Message),
                             "PlatformDump", 1);
            }

            try
            {
                SpiFlashRegions.Add(new SpiFlashRegion(
                                        SpiFlashSim.XmlNameForRegionSection,
                                        DetectionEngine.SpiFlashApi.GetSpiRegionSection((IPch)PchFactory.GetPch())));
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting SPI Region Section, error = {0}", e.Message),
                             "PlatformDump", 1);
            }

            try
            {
                SpiFlashRegions.Add(new SpiFlashRegion(
                                        SpiFlashSim.XmlNameForMasterSection,
                                        DetectionEngine.SpiFlashApi.GetSpiMasterSection((IPch)PchFactory.GetPch())));
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting SPI Master Section, error = {0}", e.Message),
                             "PlatformDump", 1);
            }
            try
            {
                // Each SFDP table becomes its own region, and its list position is passed as the
                // third argument. For example, two tables produce entries with indices 0 and 1.
                List<byte[]> sfdpTables = DetectionEngine.SpiFlashApi.GetSfdpData((IPch)PchFactory.GetPch());
                // If GetSfdpData returns an empty list nothing is added, because the empty
                // placeholder below is added only when the call throws.
                for (int tableIndex = 0; tableIndex < sfdpTables.Count; ++tableIndex)
                {
                    SpiFlashRegions.Add(new SpiFlashRegion(
                        SpiFlashSim.XmlNameForSfdpTable,
                        sfdpTables[tableIndex],
                        (ulong)tableIndex));
                }
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Error getting SPI SFDP Table(s), error = {0}", e.Message),
                             "PlatformDump", 1);
                // Ensure at least 1 element so that the SFDP table container gets created                 
                SpiFlashRegions.Add(new SpiFlashRegion(SpiFlashSim.XmlNameForSfdpTable, new byte[] { }, 0));
            }


            try
            {
                SpiFlashData.NumberOfFlashDevices = DetectionEngine.SpiFlashApi.GetNumberOfFlashComponents((IPch)PchFactory.GetPch());
            }
            catch (Exception e)
            {
                Logger.Write(
                    string.Format("Failed to get number of SPI flash devices, error = {0}", e.Message),
                    "PlatformDump", 1);
            }

            try
            {
                // The vendor values are truncated to their low byte by the cast.
                SpiFlashData.ManufacturerID0Val = (byte)Intel.PVT.Detection.SPI.Instance.VendorDevice0;
            }
            catch (Exception e)
            {
                Logger.Write(
                    string.Format("Failed to get SPI device 0 vendor, error = {0}", e.Message),
                    "PlatformDump", 1);
            }

            try
            {
                // TypeCapacityDevice0 packs two fields. The byte above the low byte becomes the
                // memory type and the low byte becomes the capacity; for example, 0x1234 gives
                // memory type 0x12 and capacity 0x34. Device 1 is split the same way below.
                SpiFlashData.MemoryType0Val = (byte)(Intel.PVT.Detection.SPI.Instance.TypeCapacityDevice0 >> 8);
            }
            catch (Exception e)
            {
                Logger.Write(
                    string.Format("Failed to get SPI device 0 memory type, error = {0}", e.Message),
                    "PlatformDump", 1);
            }

            try
            {
                SpiFlashData.Capacity0Val = (byte)Intel.PVT.Detection.SPI.Instance.TypeCapacityDevice0;
            }
            catch (Exception e)
            {
                Logger.Write(
                    string.Format("Failed to get SPI device 0 capacity, error = {0}", e.Message),
                    "PlatformDump", 1);
            }

            try
            {
                SpiFlashData.ManufacturerID1Val = (byte)Intel.PVT.Detection.SPI.Instance.VendorDevice1;
            }
            catch (Exception e)
            {
                Logger.Write(
                    string.Format("Failed to get SPI device 1 vendor, error = {0}", e.Message),
                    "PlatformDump", 1);
            }

            try
            {
                SpiFlashData.MemoryType1Val = (byte)(Intel.PVT.Detection.SPI.Instance.TypeCapacityDevice1 >> 8);
            }
            catch (Exception e)
            {
                Logger.Write(
                    string.Format("Failed to get SPI device 1 memory type, error = {0}", e.Message),
                    "PlatformDump", 1);
            }

            try
            {
                SpiFlashData.Capacity1Val = (byte)Intel.PVT.Detection.SPI.Instance.TypeCapacityDevice1;
            }
            catch (Exception e)
            {
                Logger.Write(
                    string.Format("Failed to get SPI device 1 capacity, error = {0}", e.Message),
                    "PlatformDump", 1);
            }
        }

        /// <summary>
        /// Adds six entries in a fixed order with no local try/catch. If one call throws, the
        /// entries already added stay and the remaining ones are skipped, and GetTheData logs the
        /// error.
        /// </summary>
        private void GetSoftwareVersionData()
        {
            SoftwareVersions.Add(DetectionEngine.SoftwareVersionApi.GetIntelGraphicsDriverVersion());
            SoftwareVersions.Add(DetectionEngine.SoftwareVersionApi.GetIntelWifiDriverVersion());
            SoftwareVersions.Add(DetectionEngine.SoftwareVersionApi.GetWirelessDeviceDriverVersion());
            SoftwareVersions.Add(DetectionEngine.SoftwareVersionApi.GetOsVersion());
            SoftwareVersions.Add(DetectionEngine.SoftwareVersionApi.GetOsServicePackVersion());
            SoftwareVersions.Add(DetectionEngine.SoftwareVersionApi.GetOsBuildVersion());
        }

        /// <summary>
        /// Always adds exactly two entries, battery one and then battery two, as returned by the
        /// API, unless a call throws.
        /// </summary>
        private void GetBatteryInfo()
        {
            BatteryInfos.Add(DetectionEngine.BatteryInfoApi.GetBatteryOneData());
            BatteryInfos.Add(DetectionEngine.BatteryInfoApi.GetBatteryTwoData());
        }

        private void GetFitTable()
        {
            FitTable = FitTableMmioFactory.GetFitTableDataForPlatformDump();
        }

        private void GetAcmData()
        {
            AcmData = new SerializableACMData(true);
        }

        /// <summary>
        /// This and the similar collectors below replace the constructor's empty list with the
        /// factory's list. If the factory throws, the empty list stays in place.
        /// </summary>
        private void GetTpmData()
        {
            TpmCmdRsp = TpmCmdRspListFactory.GetTpmCmdRspList();
        }

        private void GetProcessorRegisters()
        {
            ProcessorRegisters = CpuMmioFactory.GetCpuRegistersForPlatformDump();
        }

        private void GetCpuIdInfo()
        {
            CpuIdInfoList = CpuIdInfo.GetCpuIdInfo();
        }

        private void GetPchRegisters()
        {
            PchRegisters = PchMmioFactory.GetPchRegistersForPlatformDump();
        }

        private void GetTxtData()
        {
            TxtData = TxtMmioFactory.GetTxtDataForPlatformDump();
        }

        private void GetPnPInfo()
        {
            // Sorting by DeviceId makes the order of the written list depend only on the device
            // set, not on the order in which the API enumerates devices.
            PnPInfoList = DetectionEngine.PnPApi.GetPnPInfoList().OrderBy(p => p.DeviceId).ToList();
        }

        private void GetAcpiNamespaceData()
        {

            AcpiNamespaceData = AcpiNamespaceParser.GetAcpiNamespaceData();
        }

        /// <summary>
        /// Fills the existing OsDataInfo object field by field, so an exception leaves the earlier
        /// fields set and the later ones at their previous values.
        /// </summary>
        private void GetOsInfo()
        {
            OsDataInfo.ComputerName = DetectionEngine.OsInfoApi.GetComputerName();
            OsDataInfo.OSName = DetectionEngine.OsInfoApi.GetOsName();
            OsDataInfo.OSLanguage = DetectionEngine.OsInfoApi.GetOsLanguage();
            OsDataInfo.OSBitSize = DetectionEngine.OsInfoApi.GetOsBitSize();
        }

        private void GetAmtData()
        {
            AmtCmdRsp = AmtCmdRspListFactory.GetAmtCmdRspList();
        }

        /// <summary>
        /// Both results are stored as the text of the bool returned by the API, not as bool values.
        /// </summary>
        private void GetAoAcData()
        {
            PowerInfo.aoac = DetectionEngine.PowerInfoApi.IsConnectedStandbySupported().ToString();
            PowerInfo.HasS3State = DetectionEngine.PowerInfoApi.HasS3State.ToString();
        }

        /// <summary>
        /// Each flag falls back to the string "false" when its query throws. A successful query
        /// stores bool.ToString(), which gives "True" or "False", so readers of these values should
        /// compare without regard to case.
        /// </summary>
        private void GetAuthenticateInfo()
        {
            try
            {
                AuthenticateInfo.DalEnabled = DetectionEngine.AuthenticateApi.IsDalEnabled().ToString();
            }
            catch (Exception)
            {
                // This reg key not present probably means it is not enabled.
                AuthenticateInfo.DalEnabled = "false";
            }

            try
            {
                AuthenticateInfo.JhiEnabled = DetectionEngine.AuthenticateApi.IsJhiRunning().ToString();
            }
            catch (Exception)
            {
                AuthenticateInfo.JhiEnabled = "false";
            }

            try
            {
                AuthenticateInfo.PtdEnabled = DetectionEngine.AuthenticateApi.IsPtdEnabled().ToString();
            }
            catch (Exception)
            {
                // Older platforms do not have peer to peer.  The call throws an exception
                // This causes the string to be false.
                AuthenticateInfo.PtdEnabled = "false";
            }

            try
            {
                AuthenticateInfo.TlsEnabledInMe = DetectionEngine.AuthenticateApi.IsTlsEnabledInMe().ToString();
            }
            catch (Exception)
            {
                // This ME call is not supported on all ME firmware versions.
                // This causes the string to be false.
                AuthenticateInfo.TlsEnabledInMe = "false";
            }

            try
            {
                // This is the only query here with no fallback value. A failure propagates to
                // GetTheData, which logs it, and the flags set above are kept.
                AuthenticateInfo.MeCapabilities = DetectionEngine.AuthenticateApi.GetMeCapabilities();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// On any failure the property gets a fresh, empty BluetoothAdapterData, so WriteXml always
        /// has an object to write.
        /// </summary>
        private void GetBluetoothInfo()
        {
            try
            {
                BluetoothInfo = DetectionEngine.BluetoothApi.GetIntelBtDeviceInfo();
            }
            catch (Exception)
            {
                BluetoothInfo = new BluetoothAdapterData();
            }

        }

        /// <summary>
        /// Builds one PCIDevice per enumerated device. Its address and IDs come from the device,
        /// and its Data comes from the raw configuration-space table at the same position in a
        /// second list.
        /// </summary>
        private void GetPciDevicesData()
        {
            ICpu iCpu = CPU.Instance;
            Logger.Write("Is Skylake Y stepping 0/1?: " + iCpu.IsSkylake_Y_U_ES01.ToString(), "PCIDEVICE DUMP", 3);

            // When the skip setting is on, the power command and its wait are skipped, so a device
            // that is powered down may be missing from the enumeration.
            if (DetectionEngine.TbApi.IsThunderboltForcePowerSetToSkip)
            {
                Logger.Write("Run Thunderbolt force_power [disabled]", "PCIDEVICE DUMP", 3);
            }
            else
            {
                Logger.Write("Run Thunderbolt force_power [enabled]", "PCIDEVICE DUMP", 3);
                // Need to wake up the Thunderbolt device to make known to OS..
                DetectionEngine.TbApi.ExecutePowerCommand("true");
                // The 5-second pause comes after the power command and before ReEnumerate, so a
                // device just woken has time to appear before the bus is enumerated.
                System.Threading.Thread.Sleep(5000);
            }

            // The two lists must stay parallel in count and order, because entries are matched by
            // position rather than by address.
            List<PciExDevice> pciExDevices = DetectionEngine.PciExEnumerator.ReEnumerate();
            IList<byte[]> rawPciDevConfigSpaceList = DetectionEngine.PciExEnumerator.GetPciDataTables(iCpu);

            // If rawPciDevConfigSpaceList is shorter than pciExDevices, indexing throws. Devices
            // already added remain in PciDevices and GetTheData logs the error.
            int configSpaceIndex = 0;
            foreach (PciExDevice pciDev in pciExDevices)
            {
                PCIDevice dev = new PCIDevice
                {
                    Segment = pciDev.Bdf.Segment,
                    Bus = pciDev.Bdf.Bus,
                    Device = pciDev.Bdf.Device,
                    Function = pciDev.Bdf.Function,
                    DeviceId = pciDev.DeviceID,
                    VendorId = pciDev.VendorID,
                    Data = new TableData(rawPciDevConfigSpaceList[configSpaceIndex])
                };
                ++configSpaceIndex;

                PciDevices.Add(dev);
            }
        }

        /// <summary>
        /// Stores the SMBIOS major and minor version, then wraps each raw table in an SMBIOSTable.
        /// </summary>
        private void GetBiosTables()
        {
            SmbiosTables.MajorVersion = DetectionEngine.SmbiosApi.GetSMBIOSMajorVersion();
            SmbiosTables.MinorVersion = DetectionEngine.SmbiosApi.GetSMBIOSMinorVersion();
            // Replaces any previous list, so running this collector again does not duplicate
            // tables.
            SmbiosTables.ListSmbiosTable = new List<SMBIOSTable>();
            foreach (byte[] rawSmbiosTable in DetectionEngine.SmbiosApi.GetBiosTables())
            {
                SmbiosTables.ListSmbiosTable.Add(
                    new SMBIOSTable(new TableData(rawSmbiosTable)));
            }

            // The order comes from SMBIOSTable's own CompareTo, not from the order the API
            // returned the tables.
            SmbiosTables.ListSmbiosTable.Sort(
                (thisTable, otherTable) => thisTable.CompareTo(otherTable));
        }

        /// <summary>
        /// Copies every table from the ACPI registry API, drops tables whose Length exceeds 131072
        /// (logging them first), removes MCFG and FACP, then appends one MCFG rebuilt by
        /// GetCorrectMcfgTable.
        /// </summary>
        private void GetAcpiTables()
        {
            List<AcpiTable> tables = new List<AcpiTable>(DetectionEngine.AcpiRegistryApi.GetAllTables());
            // The oversize set is found and logged before RemoveAll runs with the same test, so
            // the log lists exactly the tables that are removed.
            var oversizeList = tables.FindAll(t => t.Length > 131072u);
            if (oversizeList.Count > 0)
            {
                StringBuilder oversizeStr = new StringBuilder();
                foreach (var oversize in oversizeList)
                {
                    oversizeStr.Append(string.Format("TableName [{0}] signature [{1}] length [{2}]. ",
                        oversize.TableName, oversize.Signature, oversize.Length));
                }

                Logger.Write(string.Format("Oversize tables to remove [{0}]", oversizeStr),
                             "PlatformDump GetAcpiTables", 3);
            }

            tables.RemoveAll(t => t.Length > 131072u);

            //
            // Remove MCFG and FACP tables; the MCFG table is added separately.
            //
            tables.RemoveAll(t => t.TableName == "MCFG");
            // FACP is removed and, unlike MCFG, nothing replaces it, so the dump never contains an
            // FACP entry.
            tables.RemoveAll(t => t.TableName == "FACP");

            // If building the MCFG throws, the exception leaves before AddRange, so AcpiTables
            // stays as it was (empty on a first run) and GetTheData logs the error.
            tables.Add(GetCorrectMcfgTable());

            // Appends to AcpiTables rather than replacing it, so a second call would add a second
            // copy of every table.
            AcpiTables.AddRange(tables);
        }

        /// <summary>
        /// Builds the MCFG entry through AcpiTableFactory and casts it to McfgTable, which relies
        /// on the factory returning that type for the name MCFG.
        /// </summary>
        private AcpiTable GetCorrectMcfgTable()
        {
            byte[] mcfgTableData = GetMcfgTableData();
            // The simulated attribute is true unless both the PCI configuration source is
            // PciExpressCfgHw and the ACPI registry API is not AcpiApiSim. A hardware PCI source
            // combined with a simulated registry therefore still marks the table as simulated.
            AcpiTable mcfgTable = AcpiTableFactory.CreateTable("MCFG", mcfgTableData);
            ( (McfgTable) mcfgTable ).AddSimulatedAttribute = !( DetectionEngine.PciExpressCfg is PciExpressCfgHw )
                || ( DetectionEngine.AcpiRegistryApi is AcpiApiSim );

            return mcfgTable;
        }

        /// <summary>
        /// The MCFG from the ACPI registry APIs can't be trusted.  The reason being ACPI\MCFG can be Simulated (set by PVT code).
        /// This is specially true when Real Time Simulation is turned on so a recorded platform can be loaded.
        /// The real live MCFG is used for real time simulation log generation.
        /// If we did it only for HW log generation we would end up recording the canned ACPI\MCFG the PVT code may have set in the past.
        /// We only want the real thing from the OS to get recorded.
        /// </summary>
        static byte[] GetMcfgTableData()
        {
            // With the hardware PCI configuration source the bytes come from PciExpressCfgHw.Mcfg.
            // Otherwise they come from the first MCFG the registry API returns, and an empty
            // result throws there.
            byte[] mcfgTableData = ( DetectionEngine.PciExpressCfg as PciExpressCfgHw != null ) ?
                ((AcpiTable)PciExpressCfgHw.Mcfg).RawBytes : DetectionEngine.AcpiRegistryApi.GetTable("MCFG")[0].RawBytes;

            return mcfgTableData;
        }

        private void GetMsRs()
        {
            MsrList = MsrListFactory.GetMsrList();
        }

        /// <summary>
        /// Adds byte-wide IO port reads for the SMI control register and the TCO1 control register,
        /// two bytes each (low byte, then high byte). The reads use bases taken from the Security
        /// instance.
        /// </summary>
        private void GetIoReadRegisters()
        {
            // The PCH flags read here are checked several times below. Three of them pick both the
            // ABASE validity check and the PMBASE layout for TCO.
            GenericPch pch = PchFactory.GetPch();
            BdfEx lpcBdf = Chipset.Instance.GetChipsetBdf();

            // Only these three PCH types run the validity check. Other types go straight to
            // GetAbase with no all-ones test.
            if (pch.IsLynxPointPch || pch.IsWildcatPointPch || pch.IsWellsburgPch)
            {
                // Some platforms can have an invalid abase address.
                // When the address is all F's (0xFFFFFFFF) then we should not attempt to read from ABASE
                // as the address is invalid.
                BdfEx lpcBdfSmbOffset = new BdfEx(lpcBdf.Segment, lpcBdf.Bus, 0x1F, 0);

                // Get the ABASE register from PCI Configuration space.
                UInt32 AbaseValue = DetectionEngine.PciExpressCfg.GetPciRegVal32(lpcBdfSmbOffset, 0x40);

                // Returning here skips the SMI reads and the TCO reads as well, so IoReadList gets
                // no entries at all.
                if (AbaseValue == 0xffffffff)
                {
                    Logger.Write("ABASE address is all F's, not capturing IoReads to the platformDump",
                                "IoReadDump", 3);
                    return;
                }
            }

            // tempVal is reused below as the base for TCO reads on the three PCH types, where it
            // is labelled PMBASE.
            uint tempVal = (uint)Intel.PVT.Detection.Security.Instance.GetAbase();
            if (tempVal != 0)
            {
                uint offset;
                string attribute;
                // Both branches use offset 0x30 and differ only in the label text.
                if (pch.IsLynxPointPch || pch.IsWildcatPointPch || pch.IsWellsburgPch || pch.IsSunrisePointPch || pch.IsKabyPointPch)
                {
                    attribute = "ABASE";
                    offset = 0x30;
                }
                else
                {
                    attribute = "BAR2";
                    offset = 0x30;
                }

                // For example, with a base of 0x1800 this reads port 0x1830 for bits 7-0 and port
                // 0x1831 for bits 15-8.
                IoReadList.Add(new IoRead(tempVal + offset, DetectionEngine.IoReadApi.ReadIoPort_8(tempVal + offset),
                                                string.Format("SMI Control and Enable Register; bits 7-0; {0} + 0x{1:X}", attribute, offset), true));

                IoReadList.Add(new IoRead((tempVal + offset + 1), DetectionEngine.IoReadApi.ReadIoPort_8(tempVal + offset + 1),
                                                string.Format("SMI Control and Enable Register; bits 15-8; {0} + 0x{1:X}", attribute, offset), true));
            }
            else
            {
                Logger.Write("ABASE address is all zeros, not capturing SMI IO reads to the platformDump", "IoReadDump", 3);
            }

            // PCH types other than the three named earlier read TCO registers from a separate TCO
            // base, and only when IsTcoBaseEnabled returns true.
            if (!(pch.IsLynxPointPch || pch.IsWildcatPointPch || pch.IsWellsburgPch))
            {
                if (Intel.PVT.Detection.Security.Instance.IsTcoBaseEnabled())
                {
                    tempVal = (uint)Intel.PVT.Detection.Security.Instance.GetTcoBase();
                    if (tempVal != 0)
                    {
                        // For example, with a TCO base of 0x400 this reads ports 0x408 and 0x409.
                        IoReadList.Add(new IoRead(tempVal + 8, DetectionEngine.IoReadApi.ReadIoPort_8(tempVal + 8),
                                                string.Format("TCO1 Control Register; bits 7-0; TCOBASE + 0x{0:X}", 0x8), true));

                        IoReadList.Add(new IoRead((tempVal + 8 + 1), DetectionEngine.IoReadApi.ReadIoPort_8(tempVal + 8 + 1),
                                                string.Format("TCO1 Control Register; bits 15-8; TCOBASE + 0x{0:X}", 0x9), true));
                    }
                    else
                    {
                        Logger.Write("TCO base address is all zeros, not capturing TCO IO registers to the platformDump", "IoReadDump", 3);
                    }
                }
            }
            else
            {
                // tempVal still holds the GetAbase value here. Offset 104 is 0x68, so a base of
                // 0x1800 reads ports 0x1868 and 0x1869.
                if (tempVal != 0)
                {
                    IoReadList.Add(new IoRead(tempVal + 104, DetectionEngine.IoReadApi.ReadIoPort_8(tempVal + 104),
                                            string.Format("TCO1 Control Register; bits 7-0; PMBASE + 0x{0:X}", 0x68), true));

                    IoReadList.Add(new IoRead((tempVal + 104 + 1), DetectionEngine.IoReadApi.ReadIoPort_8(tempVal + 104 + 1),
                                            string.Format("TCO1 Control Register; bits 15-8; PMBASE + 0x{0:X}", 0x69), true));
                }
                else
                {
                    Logger.Write("PMBASE address is all zeros, not capturing TCO IO registers to the platformDump", "IoReadDump", 3);
                }
            }
        }

        /// <summary>
        /// The collectors from here on replace their property with the API's result. Camera,
        /// microphone and broadband start as null, because the constructor does not create them.
        /// </summary>
        private void GetCameras()
        {
            Cameras = DetectionEngine.CameraApi.GetCameras();
        }

        private void GetMicrophoneArrays()
        {
            MicrophoneArrays = DetectionEngine.MicrophoneArrayApi.GetMicrophoneArrays();
        }

        private void GetBroadbandAdapters()
        {
            BroadbandAdapters = BroadbandApiFactory.MakeBroadbandApi().GetBroadbandInfo();
        }

        private void GetWirelessAdapters()
        {
            WirelessAdapters = DetectionEngine.WirelessApi.GetWirelessAdapters();
        }

        private void GetNicAdapters()
        {
            NicAdapters = DetectionEngine.NicApi.GetNICAdapters();
        }

        private void GetWigigAdapter()
        {
            WigigAdapter = DetectionEngine.WigigApi.GetWigigAdapter();
        }

        private void GetThunderboltController()
        {
            TbControllerInfo = DetectionEngine.TbApi.GetThunderboltInfo();
        }

        /// <summary>
        /// Compares the current process's main module name with two exact names. The comparison is
        /// ordinal and case-sensitive.
        /// </summary>
        private static bool IsUltrabookVt()
        {
            return ( "UVTWizard.exe" == Process.GetCurrentProcess().MainModule.ModuleName ||
                        Process.GetCurrentProcess().MainModule.ModuleName == "UVTWizard.vshost.exe");
        }

        private static bool IsOqmt()
        {
            return ( "OQMTool.exe" == Process.GetCurrentProcess().MainModule.ModuleName );
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Returns null, so no schema is supplied for this type.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
        }

        /// <summary>
        /// Writes the child elements in a fixed order. For most sets, the last argument tells the
        /// serializer whether the API that supplied that set is a simulated implementation.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // The attributes must be written before any child element, because XmlWriter rejects
            // attributes once element content has started.
            writer.WriteAttributeString("App", System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName);
            writer.WriteAttributeString("Version", System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion);

            // The flag depends only on the registry API type. The MCFG table carries its own
            // simulated attribute, set in GetCorrectMcfgTable.
            PlatformDataSerializer.Serialize<AcpiTable>(writer, AcpiTables, "AcpiTables",
                                    DetectionEngine.AcpiRegistryApi is AcpiApiSim, null);
            PlatformDataSerializer.Serialize(writer, AcpiNamespaceData);

            // Invariant culture keeps the version numbers written the same way regardless of the
            // machine's locale settings.
            var SMBIOSAttr = new Dictionary<string, string>
            {
                {"MajorVersion", SmbiosTables.MajorVersion.ToString(CultureInfo.InvariantCulture)},
                {"MinorVersion", SmbiosTables.MinorVersion.ToString(CultureInfo.InvariantCulture)}
            };

            PlatformDataSerializer.Serialize<SMBIOSTable>(writer, SmbiosTables.ListSmbiosTable, "SMBIOSTables",
                                            DetectionEngine.SmbiosApi is SmbiosApiSim, SMBIOSAttr);

            // PciConfig is marked simulated only when the PCI source is PciExpressCfgSim.
            PlatformDataSerializer.Serialize<PCIDevice>(writer, PciDevices, "PciConfig",
                                    DetectionEngine.PciExpressCfg is PciExpressCfgSim, null);

            PlatformDataSerializer.Serialize<Mmio>(writer, TxtData, "TXTStructureData",
                                    DetectionEngine.IsAnyTxtRegistersSimulated());
            PlatformDataSerializer.Serialize<Mmio>(writer, PchRegisters, "ChipsetMMIORegisters",
                                    DetectionEngine.IsAnyChipsetRegistersSimulated());
            // The CPUMMIORegisters element is left out entirely when no processor registers were
            // collected, while empty lists for the other sets are still passed to the serializer.
            if(ProcessorRegisters.Count>0)
            {
                PlatformDataSerializer.Serialize<Mmio>(writer, ProcessorRegisters, "CPUMMIORegisters",
                                    DetectionEngine.IsAnyProcessorRegistersSimulated());
            }
            PlatformDataSerializer.SerializeIoRead(writer, IoReadList, "IORegisters", DetectionEngine.IoReadApi is IoReadSim);

            // CPUID data is written by the static CpuIdInfo.WriteXml, not from the CpuIdInfoList
            // property.
            CpuIdInfo.WriteXml(writer);
            PlatformDataSerializer.Serialize<TPMData>(writer, TpmCmdRsp, "TPMCommandResponsePairs",
                                    DetectionEngine.TpmCmdRsp is TpmSim);
            PlatformDataSerializer.Serialize<AMTData>(writer, AmtCmdRsp, "AMTCommandResponsePairs",
                                    DetectionEngine.AmtCmdRsp is AmtSim);

            PlatformDataSerializer.Serialize<MSR>(writer, MsrList, "MSRs", DetectionEngine.Msr is MsrSim);

            AcmData.WriteXml(writer);
            PlatformDataSerializer.Serialize<WirelessAdapter>(writer, WirelessAdapters, "WirelessAdapters");

            // Uses the same executable test as GetTheData, so these three lists are written only
            // when they were collected.
            if (IsUltrabookVt() || IsOqmt())
            {
                PlatformDataSerializer.Serialize<MicrophoneArrayDevice>(writer, MicrophoneArrays, "MicrophoneArrayDevices");
                PlatformDataSerializer.Serialize<CameraDevice>(writer, Cameras, "CameraDevices");
                PlatformDataSerializer.Serialize<BroadbandAdapter>(writer, BroadbandAdapters, "BroadbandAdapters");
            }

            // The serializers called without a list name write single objects, which GetTheData
            // always leaves in place through constructor defaults or fallbacks.
            PlatformDataSerializer.Serialize<BatteryInfo>(writer, BatteryInfos, "Battery_Info", DetectionEngine.BatteryInfoApi is BatteryInfoSim);
            PlatformDataSerializer.Serialize(writer, PowerInfo);
            PlatformDataSerializer.Serialize<NICAdapter>(writer, NicAdapters, "NicAdapters", DetectionEngine.NicApi is NicInfoSim);
            PlatformDataSerializer.Serialize(writer, WigigAdapter);
            PlatformDataSerializer.Serialize(writer, TbControllerInfo);
            PlatformDataSerializer.Serialize(writer, AuthenticateInfo);
            PlatformDataSerializer.Serialize(writer, BluetoothInfo);
            // PnPInfoList is written in the DeviceId order set by GetPnPInfo.
            PlatformDataSerializer.Serialize<PnPInfo>(writer, PnPInfoList, "PNP_INFO", DetectionEngine.PnPApi is PnPInfoSim);
            PlatformDataSerializer.Serialize<Mmio>(writer, FitTable, "FIT_Table",
                                    DetectionEngine.IsFitTableSimulated());
            PlatformDataSerializer.Serialize(writer, SpiFlashData);
            // Includes the empty SFDP placeholder when reading the SFDP tables failed.
            PlatformDataSerializer.Serialize<SpiFlashRegion>(writer, SpiFlashRegions, "SPI_Flash",
                                    DetectionEngine.SpiFlashApi is SpiFlashSim);

            PlatformDataSerializer.Serialize<SoftwareVersion>(writer, SoftwareVersions, "Software_Versions",
                                    DetectionEngine.SoftwareVersionApi is SoftwareVersionSim);

            PlatformDataSerializer.Serialize(writer, SystemMetricsInfo);

            // The OS details are the last element written.
            PlatformDataSerializer.Serialize(writer, OsDataInfo);
        }

        #endregion
    }
}

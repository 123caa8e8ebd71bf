/*
 * Loads a saved hardware and firmware snapshot from XML into one container object, which detection
 * code then reads as if it were live data. The constructor gives most sections empty defaults.
 * ReadXml then walks the top-level elements one at a time, matching each by name. A matching
 * element goes to a section-specific deserializer, or to the section's own ReadXml, and unknown
 * elements are stepped over and logged. Two sections also call AcpiNamespaceParser's static
 * methods, so reading a file changes parser state outside this object. Writing is not supported,
 * so the container can be loaded but never saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Intel.PVT.Detection.Platform.PlatformLib.Authenticate;
using Intel.PVT.Detection.Platform.PlatformLib.Bluetooth;
using Intel.PVT.Detection.Platform.PlatformLib.OsData;
using Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData;
using Intel.PVT.Detection.Platform.PlatformLib.WigigData;
using Intel.PVT.Detection.Wireless;
using System.Xml.Schema;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Net.NetworkInformation;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Container for the platform data read from a simulator input file
    /// </summary>
    [XmlRoot(ElementName = "PlatformDumpContainer", DataType = "string")]
    public class SimulationInputContainer : PlatformDump.PlatformDumpSerialization, IXmlSerializable
    {
        #region public properties
        /// <summary>
        /// SMBIOS tables
        /// </summary>
        public SmbiosTablesContainer SmbiosTables { get; set; }
        /// <summary>
        /// List of all PCI Devices
        /// </summary>
        public List<PCIDevice> PciDevices { get; set; }
        /// <summary>
        /// Model-Specific Registers
        /// </summary>
        public List<MSR> MsrList { get; set; }
        /// <summary>
        /// CpuId Info
        /// </summary>
        public CpuIdInfo CpuIdInfo { get; set; }
        /// <summary>
        /// TXT data
        /// </summary>
        public List<Mmio> TXTData { get; set; }
        /// <summary>
        /// PCH registers
        /// </summary>
        public List<Mmio> PCHRegisters { get; set; }
        /// <summary>
        /// Processor registers
        /// </summary>
        public List<Mmio> ProcessorRegisters { get; set; }
        /// <summary>
        /// Acm Data
        /// </summary>
        public DeserializedACMData AcmData { get; set; }
        /// <summary>
        /// TPM command-reply pairs
        /// </summary>
        public List<TPMData> TpmCmdRsp { get; set; }
        /// <summary>
        /// IO Reads
        /// </summary>
        public List<IoRead> IoReadList { get; set; }
        /// <summary>
        /// OsInfo 
        /// </summary>
        public OsInfo OsData { get; set; }
        /// <summary>
        /// CameraDevices  
        /// </summary>
        public List<CameraDevice> CameraDevices { get; set; }
        /// <summary>
        /// MicrophoneArrays
        /// </summary>
        public List<MicrophoneArrayDevice> MicrophoneArrays { get; set; }
        /// <summary>
        /// BroadbandAdapters
        /// </summary>
        public List<BroadbandAdapter> BroadbandAdapters { get; set; }
        /// <summary>
        /// FitTable
        /// </summary>
        public List<Mmio> FitTable { get; set; }
        /// <summary>
        ///  WirelessAdapters
        /// </summary>
        public List<WirelessAdapter> WirelessAdapters { get; set; }
        /// <summary>
        ///  The list of acpi tables
        /// </summary>

        public List<AcpiTable> AcpiTables { get; set; }
        /// <summary>
        ///  SPI Flash Attribtues
        /// </summary>
        public SpiFlashInfo SpiFlashData { get; set; }
        /// <summary>
        /// Regions read from the SPI_Flash element. Like SpiFlashData, CameraDevices,
        /// MicrophoneArrays, BroadbandAdapters and WirelessAdapters, this is not set by the
        /// constructor, so it stays null when the input file has no such element.
        /// </summary>
        public List<SpiFlashRegion> SpiFlashRegions { get; set; }

        /// <summary>
        /// Software versions
        /// </summary>
        public List<SoftwareVersion> SoftwareVersions { get; set; }

        /// <summary>
        /// System Metrics
        /// </summary>
        public SystemMetricsInfo SystemMetricsInfo { get; set; }

        /// <summary>
        /// Battery Attributes
        /// </summary>
        public List<BatteryInfo> BatteryInfos { get; set; }

        /// <summary>
        /// ALWAYS ON ALWAYS CONNECTED RESILIENCY(AOAC)
        /// </summary>
        public AlwaysOnAlwaysConnected PowerData { get; set; }

        /// <summary>
        /// Amt Support Attributes
        /// </summary>
        public List<AMTData> AmtCmdRspList { get; set; }

        /// <summary>
        /// Nic Adapter Attributes
        /// </summary>
        public List<NICAdapter> NicAdapters { get; set; }

        /// <summary>
        /// WiGig Adapter Attributes
        /// </summary>
        public WigigAdapter WigigAdapter { get; set; }
        /// <summary>
        /// Thunderbolt Controller Attributes
        /// </summary>
        public TbControllerInfo TbControllerInfo { get; set; }

        /// <summary>
        /// Plug And Play Info
        /// </summary>
        public List<PnPInfo> PnPInfoList { get; set; }

        /// <summary>
        /// List Of Authenticate Attribtues
        /// </summary>
        public AuthenticateData AuthenticateInfo { get; set; }

        /// <summary>
        /// List Of Bluetooth Attribtues
        /// </summary>
        public BluetoothAdapterData BluetoothInfo { get; set; }

        /// <summary>
        /// Acpi Namespace Info 
        /// </summary>
        public AcpiNamespaceParser.AcpiNamespaceInfo AcpiNamespaceData { get; set; }
        #endregion

        /// <summary>
        /// Creates an empty default for most sections, so a file that leaves a section out gives
        /// empty data for it rather than null. SmbiosTables, CpuIdInfo and AcmData must exist
        /// before ReadXml runs, because their sections are read into these instances rather than
        /// replacing them.
        /// </summary>
        public SimulationInputContainer()
        {
            SmbiosTables = new SmbiosTablesContainer();
            AcpiTables = new List<AcpiTable>();
            
            PciDevices = new List<PCIDevice>();
            MsrList = new List<MSR>();
            CpuIdInfo = new CpuIdInfo();
            TXTData = new List<Mmio>();
            PCHRegisters = new List<Mmio>();
            ProcessorRegisters = new List<Mmio>();
            AcmData = new DeserializedACMData();
            TpmCmdRsp = new List<TPMData>();
            IoReadList = new List<IoRead>();
            FitTable = new List<Mmio>();
            SoftwareVersions = new List<SoftwareVersion>();
            SystemMetricsInfo = new SystemMetricsInfo();
            BatteryInfos = new List<BatteryInfo>();
            OsData = new OsInfo();
            AmtCmdRspList = new List<AMTData>();
            PowerData = new AlwaysOnAlwaysConnected();
            NicAdapters = new List<NICAdapter>();
            WigigAdapter = new WigigAdapter();
            TbControllerInfo = new TbControllerInfo();
            PnPInfoList = new List<PnPInfo>();
            AuthenticateInfo = new AuthenticateData();
            BluetoothInfo = new BluetoothAdapterData();
            AcpiNamespaceData = new AcpiNamespaceParser.AcpiNamespaceInfo();
            
        }

        #region IXmlSerializable Members


        /// <summary>
        /// The GetSchema method is reserved and must return null.
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            return null;
        }


        /// <summary>
        /// Deserialize container objects from XML read by reader given in parameter.
        /// Pass contained objects to respective serializer.
        /// </summary>
        /// <param name="reader">XmlReader object produced from XML</param>
        public void ReadXml(XmlReader reader)
        {
            // XmlSerializer calls this method with the reader on the root element. The first Read
            // steps off the root start tag, and the loop keeps reading until it reaches an element
            // node, where section handling begins.
            reader.Read();
            while (reader.NodeType != XmlNodeType.Element && reader.Read()) ;

            // Runs until the end of the stream. Every branch must move the reader forward: a
            // branch that left the reader on the same element would match it again on every pass
            // and never finish.
            while (!reader.EOF)
            {
                // Between sections the reader can be on whitespace, comments or end tags, so it
                // skips ahead to the next element. If it reaches the end instead, LocalName is
                // empty and the default branch handles it without logging.
                if (reader.NodeType != XmlNodeType.Element) //skip whitespace
                {
                    while (reader.Read() && reader.NodeType != XmlNodeType.Element) ;
                }

                // The switch compares exact, case-sensitive element names, which often differ from
                // the property names. For example, a "PciConfig" element fills PciDevices and an
                // "MSRs" element fills MsrList.
                switch (reader.LocalName)
                {
                    case "AcpiTables":
                        AcpiTables = PlatformDataSerializer.DeserializeCollection<AcpiTable>(reader, reader.LocalName);
                        // Runs right after every AcpiTables section is loaded, before any later
                        // section is handled.
                        AcpiNamespaceParser.DeleteExistingAcpiFiles();
                        break;
                    case "SMBIOSTables":
                        // Read through the section's own ReadXml into the instance built by the
                        // constructor, rather than assigned a new object. CpuIdInfo and
                        // ACMDataInfo work the same way.
                        SmbiosTables.ReadXml(reader);
                        break;
                    case "PciConfig":
                        PciDevices = PlatformDataSerializer.DeserializeCollection<PCIDevice>(reader, reader.LocalName);
                        break;
                    case "MSRs":
                        MsrList = PlatformDataSerializer.DeserializeCollection<MSR>(reader, reader.LocalName);
                        break;
                    case "TXTStructureData":                        
                        // TXT structures, chipset registers, processor registers and the FIT table
                        // all use the MMIO collection reader and each produce a List<Mmio>.
                        TXTData = PlatformDataSerializer.DeserializeMmioCollection(reader, reader.LocalName);
                        break;
                    case "ChipsetMMIORegisters":
                        PCHRegisters = PlatformDataSerializer.DeserializeMmioCollection(reader, reader.LocalName);
                        break;
                    case "CpuIdInfo":
                        CpuIdInfo.ReadXml(reader);
                        break;
                    case "CPUMMIORegisters":
                        ProcessorRegisters = PlatformDataSerializer.DeserializeMmioCollection(reader, reader.LocalName);
                        break;
                    case "ACMDataInfo":
                        AcmData.ReadXml(reader);
                        break;
                    case "TPMCommandResponsePairs":
                        TpmCmdRsp = PlatformDataSerializer.DeserializeCollection<TPMData>(reader, reader.LocalName);
                        break;
                    case "IORegisters":
                        // IO register reads have their own collection reader rather than the
                        // generic DeserializeCollection.
                        IoReadList = PlatformDataSerializer.DeserializeIoReadCollection(reader, reader.LocalName);
                        break;
                    case "CameraDevices":
                        CameraDevices = PlatformDataSerializer.DeserializeCollection<CameraDevice>(reader, reader.LocalName);
                        break;
                    case "BroadbandAdapters":
                        BroadbandAdapters = PlatformDataSerializer.DeserializeCollection<BroadbandAdapter>(reader, reader.LocalName);
                        break;
                    case "MicrophoneArrayDevices":
                        MicrophoneArrays = PlatformDataSerializer.DeserializeCollection<MicrophoneArrayDevice>(reader, reader.LocalName);
                        break;
                    case "FIT_Table":
                        FitTable = PlatformDataSerializer.DeserializeMmioCollection(reader, reader.LocalName);
                        break;
                    case "WirelessAdapters":
                        WirelessAdapters = PlatformDataSerializer.DeserializeCollection<WirelessAdapter>(reader, reader.LocalName);
                        break;
                    case "SpiFlashInfo":
                        // Sections that hold a single object use Deserialize<T>, which replaces
                        // the constructor's default instance, if there is one, with the object
                        // read from the file.
                        SpiFlashData = PlatformDataSerializer.Deserialize<SpiFlashInfo>(reader);
                        break;
                    case "SPI_Flash":
                        SpiFlashRegions = PlatformDataSerializer.DeserializeCollection<SpiFlashRegion>(reader, reader.LocalName);
                        break;
                    case "SystemMetricsInfo":                        
                        SystemMetricsInfo = PlatformDataSerializer.Deserialize<SystemMetricsInfo>(reader);
                        break;
                    case "Software_Versions":
                        SoftwareVersions = PlatformDataSerializer.DeserializeCollection<SoftwareVersion>(reader, reader.LocalName);
                        break;
                    case "Battery_Info":
                        BatteryInfos = PlatformDataSerializer.DeserializeCollection<BatteryInfo>(reader, reader.LocalName);
                        break;
                    case "OsInfo":
                        OsData = PlatformDataSerializer.Deserialize<OsInfo>(reader); 
                        break;
                    case "AMTCommandResponsePairs":
                        AmtCmdRspList = PlatformDataSerializer.DeserializeCollection<AMTData>(reader, reader.LocalName);
                        break;
                    case "AlwaysOnAlwaysConnected":
                        PowerData = PlatformDataSerializer.Deserialize<AlwaysOnAlwaysConnected>(reader);
                        break;
                    case "NicAdapters":
                        NicAdapters = PlatformDataSerializer.DeserializeCollection<NICAdapter>(reader, reader.LocalName);
                        break;
                    case "WigigAdapter":
                        WigigAdapter = PlatformDataSerializer.Deserialize<WigigAdapter>(reader);
                        break;
                    case "TbControllerInfo":
                        TbControllerInfo = PlatformDataSerializer.Deserialize<TbControllerInfo>(reader);
                        break;
                    case "AuthenticateData":
                        AuthenticateInfo = PlatformDataSerializer.Deserialize<AuthenticateData>(reader);
                        break;
                    case "BluetoothAdapterData":
                        BluetoothInfo = PlatformDataSerializer.Deserialize<BluetoothAdapterData>(reader);
                        break;
                    case "PNP_INFO":
                        // LINQ OrderBy sorts by DeviceId in ascending order and is stable, so
                        // entries with equal ids keep their file order. For example, ids read as
                        // B, A, C are stored as A, B, C.
                        PnPInfoList = PlatformDataSerializer.DeserializeCollection<PnPInfo>(reader, reader.LocalName)
                            .OrderBy(n => n.DeviceId).ToList();
                        break;
                    case "AcpiNamespaceInfo":
                        // The namespace data is stored here and also handed to
                        // AcpiNamespaceParser. The data is set before simulation state is switched
                        // on, and both settings live in the parser, so they remain after this
                        // method returns.
                        AcpiNamespaceData = PlatformDataSerializer.Deserialize<AcpiNamespaceParser.AcpiNamespaceInfo>(reader);
                        AcpiNamespaceParser.SetAcpiNamespaceData(AcpiNamespaceData);
                        AcpiNamespaceParser.SetAcpiNamespaceSimulationState(true);
                        break;
                    default:
                        // For an unrecognized element, the reader steps one node forward, usually
                        // into the element's content. If that content holds child elements, the
                        // skip loop then reaches them and dispatches each by its own name.
                        // The name logged is that of the unrecognized element, taken before the
                        // Read. At the end of the stream LocalName is empty, so nothing is logged.
                        if (reader.LocalName.Length != 0)
                        {
                            // Uses Enterprise Library's Logger.Write overload that takes a
                            // message, category and priority: here the category is "Simulator" and
                            // the priority is 3.
                            Logger.Write(String.Format("XML element {0} in Simulator input file not recognized, ignoring", reader.LocalName), "Simulator", 3);
                        }
                        reader.Read();
                        break;
                }

            }
        }

        /// <summary>
        /// Writing this container to XML is not supported
        /// </summary>
        /// <param name="writer">XmlWriter object to produce XML</param>
        public void WriteXml(XmlWriter writer)
        {
            // Because writing always throws, serializing this container with XmlSerializer fails;
            // the type supports loading only.
            throw new NotSupportedException();
        }
        #endregion
    }

}

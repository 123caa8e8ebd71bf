/*
 * Keeps one access object per kind of platform data (SMBIOS, ACPI, CPUID, MSR, PCI Express, MMIO,
 * I/O ports, devices, battery, software versions and more) in public static fields that detection
 * code reads. LoadSimFile fills SimulationInput from an XML file. InitializeSimInterfaces then
 * passes each part of that input to the matching factory, and falls back to the hardware object
 * when the part is empty or null. InitializeInterfaces(bool) builds hardware objects only. The
 * factories cache their first object, so ResetInterfaces must run before switching paths. Dispose
 * closes the CPUID/MSR service and unloads the driver.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib.ME;
using Intel.PVT.Detection.Platform.PlatformLib.Authenticate;
using Intel.PVT.Detection.Platform.PlatformLib.SystemMetrics;
using Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData;
using Intel.PVT.Detection.Platform.PlatformLib.Bluetooth;
using Intel.PVT.Detection.Wireless;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.SPI;
using Intel.PVT.Detection.Platform.PlatformLib.WigigData;
using Intel.PVT.Detection.Driver.DriverLib;
using System.IO;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Has only static members, so every caller in the process shares one set of interfaces; the
    /// Initialize methods assign the fields and detection code reads them directly.
    /// </summary>
    public class DetectionEngine
    {
        // simulation data container
        public static SimulationInputContainer SimulationInput;

        /// <summary>
        /// Also the guard for InitializeInterfaces(string): once it is set, by either the hardware
        /// or the simulated path, a later call with a file name returns without reading the file.
        /// </summary>
        public static ISmbios SmbiosApi;

        /// <summary>
        /// ProcessorModel, CpuIdApi and Msr are always assigned together, so they are either all
        /// simulated or all from hardware.
        /// </summary>
        public static IProcessorModel ProcessorModel;

        public static ICpuId CpuIdApi;

        public static IMsr Msr;

        /// <summary>
        /// PciExpressCfg and PciExEnumerator are always assigned as a pair; on the hardware path
        /// both stay unassigned when IsDriverLoaded is false.
        /// </summary>
        public static IPciExpressCfg PciExpressCfg;

        public static IPciExEnumerator PciExEnumerator;

        public static IACMData AcmData;

        public static ITpmCmdRsp TpmCmdRsp;

        public static IMmio Mmio;

        /// <summary>
        /// Also the guard for InitializeInterfaces(bool); only the full hardware setup and
        /// InitializeSimInterfaces assign it.
        /// </summary>
        public static IIoRead IoReadApi;

        public static ICameraApi CameraApi;

        public static IMicrophoneArrayApi MicrophoneArrayApi;

        public static IWirelessApi WirelessApi;

        /// <summary>
        /// On the hardware path this stays unassigned when IsDriverLoaded is false.
        /// </summary>
        public static IAcpiApi AcpiRegistryApi;

        public static IBroadbandApi BroadbandApi;

        public static ISpiFlashApi SpiFlashApi;

        public static ISoftwareVersion SoftwareVersionApi;

        public static ISystemMetricsApi SystemMetricsApi;

        public static IBatteryInfo BatteryInfoApi;

        public static IOsApi OsInfoApi;

        public static INic NicApi;

        public static IWigig WigigApi;

        public static ITbApi TbApi;

        public static IPnPApi PnPApi;

        public static IAmtCmdResponseApi AmtCmdRsp;

        public static IPowerApi PowerInfoApi;

        public static IAuthenticateApi AuthenticateApi;

        public static IBluetoothApi BluetoothApi;

        /// <summary>
        /// Static function to do all the setup for the simulator
        /// </summary>
        /// <param name="simFilename"></param>
        public static void LoadSimFile(string simFilename)
        {
            // A missing file is logged and raised as FileNotFoundException, and any earlier
            // SimulationInput stays in place.
            if (File.Exists(simFilename))
            {
                // The container is replaced before deserializing, so after a parse failure
                // SimulationInput holds the new, partly filled container rather than the previous
                // data.
                SimulationInput = new SimulationInputContainer();
                try
                {
                    SimulationInput.Deserialize(simFilename);
                }
                catch (Exception e)
                {
                    // Only the message of the caught exception is kept; the exception itself is
                    // not passed on as InnerException.
                    throw new XmlException(string.Format("Xml error in simulator input file: {0}, error msg = {1}", simFilename, e.Message));
                }
            }
            else
            {
                Logger.Write(string.Format("Simulator input file not found: {0}", simFilename), "Simulator", 1);
                throw new FileNotFoundException(string.Format("Simulator input file not found: {0} ", simFilename));
            }
        }

        /// <summary>
        /// Init interfaces
        /// </summary>
        /// <param name="simulatorInputFilename"></param>
        public static void InitializeInterfaces(string simulatorInputFilename)
        {
            // The check looks only at SmbiosApi, so if InitializeInterfaces(bool) already ran, the
            // simulation file is neither checked nor loaded and the hardware objects stay in use.
            if (SmbiosApi != null)
                return; // already initialized

            // LoadSimFile has to come first, because InitializeSimInterfaces reads SimulationInput
            // without a null check.
            LoadSimFile(simulatorInputFilename);

            InitializeSimInterfaces();
        }

        /// <summary>
        /// which function calls get Simulated at run time
        /// </summary>
        public static void InitializeSimInterfaces()
        {
            // Needs LoadSimFile to have run, since every step here reads SimulationInput. SMBIOS,
            // ACPI, TPM and AMT are chosen by whether their collection has entries, so those
            // collections must be non-null; most later choices test for null alone. Because
            // SmbiosApiFactory caches, a hardware SMBIOS object made earlier is returned even when
            // tables are supplied.
            SmbiosApi = SimulationInput.SmbiosTables.ListSmbiosTable.Count > 0
                        ? SmbiosApiFactory.MakeSmbios(SimulationInput.SmbiosTables)
                        : SmbiosApiFactory.MakeSmbios();

            // MSR simulation must be set as a whole set; if even one MSR is off, then all MSRs simulated must be off.
            InitMSRsAndCpuId(SimulationInput);
            AcpiRegistryApi = SimulationInput.AcpiTables.Count > 0 ?
                AcpiApiFactory.MakeAcpiApi(SimulationInput.AcpiTables) : AcpiApiFactory.MakeAcpiApi();
            TpmCmdRsp = SimulationInput.TpmCmdRsp.Count > 0
               ? TPMFactory.GetTpmCmdRsp(SimulationInput.TpmCmdRsp) : TPMFactory.GetTpmCmdRsp();
            AmtCmdRsp = SimulationInput.AmtCmdRspList.Count > 0
                       ? AmtFactory.MakeAmtCmdRspApi(SimulationInput.AmtCmdRspList)
                       : AmtFactory.MakeAmtCmdRspApi();

            // InitPciConfig finds the MCFG table in SimulationInput.AcpiTables, so it depends on
            // the ACPI data but not on AcpiRegistryApi having been made.
            InitPciConfig();
            InitMmio();
            // AcmData has no null or count test here; the factory always receives
            // SimulationInput.AcmData as it stands.
            AcmData = ACMDataFactory.MakeAcmDataApi(SimulationInput.AcmData);

            // all the driver IO access functions
            IoReadApi = SimulationInput.IoReadList != null ? IoReadFactory.MakeIoRead(SimulationInput.IoReadList) : IoReadFactory.MakeIoRead();

            // Create sim interface for Windows Media Foundation
            CameraApi = SimulationInput.CameraDevices != null
                ? CameraApiFactory.MakeCameraApi(SimulationInput.CameraDevices)
                : CameraApiFactory.MakeCameraApi();

            // wireless sim
            WirelessApi = SimulationInput.WirelessAdapters != null
                ? new WirelessAdapterDetector(SimulationInput.WirelessAdapters)
                : new WirelessAdapterDetector();

            // broadband modem adapters
            BroadbandApi = SimulationInput.BroadbandAdapters != null
                ? BroadbandApiFactory.MakeBroadbandApi(SimulationInput.BroadbandAdapters)
                : BroadbandApiFactory.MakeBroadbandApi();

            // mic array sim
            MicrophoneArrayApi = SimulationInput.MicrophoneArrays != null
                ? MicrophoneArrayApiFactory.MakeMicrophoneArrayApi(SimulationInput.MicrophoneArrays)
                : MicrophoneArrayApiFactory.MakeMicrophoneArrayApi();

            // Both the region list and the raw flash data are needed; if either is null the
            // hardware SPI flash object is used.
            SpiFlashApi = SimulationInput.SpiFlashRegions != null && SimulationInput.SpiFlashData != null
                ? SpiFlashApiFactory.MakeSpiFlashApi(SimulationInput.SpiFlashRegions, SimulationInput.SpiFlashData)
                : SpiFlashApiFactory.MakeSpiFlashApi();

            SoftwareVersionApi = SimulationInput.SoftwareVersions != null
                ? SoftwareVersionApiFactory.MakeSofwareVersionApi(SimulationInput.SoftwareVersions)
                : SoftwareVersionApiFactory.MakeSofwareVersionApi();

            // system metrics info api
            SystemMetricsApi = SimulationInput.SystemMetricsInfo != null
                ? SystemMetricsApiFactory.MakeSystemMetricsApi(SimulationInput.SystemMetricsInfo)
                : SystemMetricsApiFactory.MakeSystemMetricsApi();

            BatteryInfoApi = SimulationInput.BatteryInfos != null
               ? BatteryInfoApiFactory.MakeBatteryApi(SimulationInput.BatteryInfos)
                : BatteryInfoApiFactory.MakeBatteryApi();

            // OsData Display
            OsInfoApi = SimulationInput.OsData != null
                ? OsInfoApiFactory.MakeOsInfoApi(SimulationInput.OsData)
                : OsInfoApiFactory.MakeOsInfoApi();

            //PowerData Simulation
            PowerInfoApi = SimulationInput.PowerData != null
                ? PowerInfoApiFactory.MakePowerInfoApi(SimulationInput.PowerData)
                : PowerInfoApiFactory.MakePowerInfoApi();

            //NIC info Simulation
            NicApi = SimulationInput.NicAdapters != null
                ? NicApiFactory.MakeNicInfoApi(SimulationInput.NicAdapters)
                : NicApiFactory.MakeNicInfoApi();

            //Wigig info simulation
            WigigApi = SimulationInput.WigigAdapter != null
                ? Intel.PVT.Detection.WigigAdapterData.WigigApiFactory.MakeWigigInfoApi(SimulationInput.WigigAdapter)
                : Intel.PVT.Detection.WigigAdapterData.WigigApiFactory.MakeWigigInfoApi();

            //Thunderbolt info simulation
            TbApi = SimulationInput.TbControllerInfo != null
                ? Intel.PVT.Detection.ThunderboltController.TbApiFactory.MakeTbInfoApi(SimulationInput.TbControllerInfo)
                : Intel.PVT.Detection.ThunderboltController.TbApiFactory.MakeTbInfoApi();

            //Generic PnP info simulation
            PnPApi = SimulationInput.PnPInfoList != null
                ? PnPInfoApiFactory.MakePnPApi(SimulationInput.PnPInfoList)
                : PnPInfoApiFactory.MakePnPApi();

            //Authenticate info simulation
            AuthenticateApi = SimulationInput.AuthenticateInfo != null
                ? Intel.PVT.Detection.AuthenticateInfo.AuthenticateApiFactory.MakeAuthenticateInfoApi(SimulationInput.AuthenticateInfo)
                : Intel.PVT.Detection.AuthenticateInfo.AuthenticateApiFactory.MakeAuthenticateInfoApi();

            //Bluetooth info simulation
            BluetoothApi = SimulationInput.BluetoothInfo != null
                ? Intel.PVT.Detection.Bluetooth.BluetoothApiFactory.MakeBluetoothInfoApi(SimulationInput.BluetoothInfo)
                : Intel.PVT.Detection.Bluetooth.BluetoothApiFactory.MakeBluetoothInfoApi();
        }

        /// <summary>
        /// Init interfaces to hardware
        /// </summary>
        public static void InitializeInterfaces(bool doFullInterfaceSetup)
        {
            // IoReadApi is assigned only by the full setup below, so after a call with
            // doFullInterfaceSetup false it stays null and the next call repeats the basic setup.
            // After InitializeSimInterfaces it is set, so this returns at once.
            if (IoReadApi != null)
                return; // already initialized

            // These four are created before and regardless of the driver check.
            SmbiosApi = SmbiosApiFactory.MakeSmbios();
            ProcessorModel = ProcessorModelFactory.MakeProcessorModel();
            CpuIdApi = CpuIdFactory.MakeCpuId();
            Msr = MsrFactory.MakeMsr();

            // When IsDriverLoaded is false, PciExpressCfg and PciExEnumerator keep whatever they
            // held before, which is null on a first call.
            if (IsDriverLoaded)
                InitPciToHardware();

            Mmio = MmioFactory.MakeMmio();

            BatteryInfoApi = BatteryInfoApiFactory.MakeBatteryApi();

            // AMT
            AmtCmdRsp = AmtFactory.MakeAmtCmdRspApi();

            // Acpi   --
            if (IsDriverLoaded)
            {
                AcpiRegistryApi = AcpiApiFactory.MakeAcpiApi();
            }

            TpmCmdRsp = TPMFactory.GetTpmCmdRsp();
            TbApi = Intel.PVT.Detection.ThunderboltController.TbApiFactory.MakeTbInfoApi();

            // Everything above is the minimal set; with false, the remaining fields, IoReadApi
            // among them, are left unassigned.
            if (!doFullInterfaceSetup)
                return;

            IoReadApi = IoReadFactory.MakeIoRead();
            AcmData = ACMDataFactory.MakeAcmDataApi();

            CameraApi = CameraApiFactory.MakeCameraApi();

            MicrophoneArrayApi = MicrophoneArrayApiFactory.MakeMicrophoneArrayApi();

            WirelessApi = new WirelessAdapterDetector();

            //Broadband/Mobile Data/cellular
            BroadbandApi = BroadbandApiFactory.MakeBroadbandApi();
            SpiFlashApi = SpiFlashApiFactory.MakeSpiFlashApi();
            SoftwareVersionApi = SoftwareVersionApiFactory.MakeSofwareVersionApi();

            // system metrics info api
            SystemMetricsApi = SystemMetricsApiFactory.MakeSystemMetricsApi();

            OsInfoApi = OsInfoApiFactory.MakeOsInfoApi();

            PowerInfoApi = PowerInfoApiFactory.MakePowerInfoApi();

            NicApi = NicApiFactory.MakeNicInfoApi();

            // Cached ME responses are cleared only on the full setup; a call with
            // doFullInterfaceSetup false keeps them.
            MECommunication.ClearCachedMeResponses(); //AMTInfo

            WigigApi = Intel.PVT.Detection.WigigAdapterData.WigigApiFactory.MakeWigigInfoApi();

            PnPApi = PnPInfoApiFactory.MakePnPApi();

            AuthenticateApi = Intel.PVT.Detection.AuthenticateInfo.AuthenticateApiFactory.MakeAuthenticateInfoApi();

            BluetoothApi = Intel.PVT.Detection.Bluetooth.BluetoothApiFactory.MakeBluetoothInfoApi();
        }

        /// <summary>
        /// Initializes only the interfaces needed for Battery data. Useful if tatistics shortcut is desired when those interfaces are not already initialized. Returns instantly if the interfaces have already been initialized.
        /// </summary>
        public static void InitializeInterfacesForBattery()
        {
            //App Version
            SoftwareVersionApi = SoftwareVersionApiFactory.MakeSofwareVersionApi();

            //Battery
            BatteryInfoApi = BatteryInfoApiFactory.MakeBatteryApi();
        }

        /// <summary>
        /// Initializes only the interfaces needed for Battery data. Useful if tatistics shortcut is desired when those interfaces are not already initialized. Returns instantly if the interfaces have already been initialized.
        /// </summary>
        public static void InitializeSimInterfacesForBattery(string simFilename)
        {
            // Has no already-initialized guard: every call reloads the file and replaces
            // SimulationInput. Both factories keep their first object, so if either interface was
            // already made, by hardware or by simulation, that object is returned and the new data
            // is not used.
            LoadSimFile(simFilename);

            SoftwareVersionApi = SimulationInput.SoftwareVersions != null ? SoftwareVersionApiFactory.MakeSofwareVersionApi(SimulationInput.SoftwareVersions) : SoftwareVersionApiFactory.MakeSofwareVersionApi();

            BatteryInfoApi = SimulationInput.BatteryInfos != null ? BatteryInfoApiFactory.MakeBatteryApi(SimulationInput.BatteryInfos) : BatteryInfoApiFactory.MakeBatteryApi();
        }

        /// <summary>
        /// Resets the interfaces to be initialized the when they are next needed
        /// This is helpful for switching between hw interfaces and sim
        /// </summary>
        public static void ResetInterfaces()
        {
            // The factories' cached objects are cleared, and so are SmbiosApi and IoReadApi, the
            // guards of the two InitializeInterfaces overloads, so the next call builds afresh.
            SmbiosApiFactory.Reset();
            AcpiApiFactory.Reset();
            TPMFactory.Reset();
            PciExpressCfgFactory.Reset();
            PciExEnumeratorFactory.Reset();
            MmioFactory.Reset();
            ACMDataFactory.Reset();
            IoReadFactory.Reset();
            CameraApiFactory.Reset();
            WirelessAdapterDetector.Reset();
            BroadbandApiFactory.Reset();
            MicrophoneArrayApiFactory.Reset();
            SpiFlashApiFactory.Reset();
            SoftwareVersionApiFactory.Reset();
            SystemMetricsApiFactory.Reset();
            BatteryInfoApiFactory.Reset();
            OsInfoApiFactory.Reset();
            PowerInfoApiFactory.Reset();
            NicApiFactory.Reset();
            Intel.PVT.Detection.WigigAdapterData.WigigApiFactory.Reset();
            Intel.PVT.Detection.ThunderboltController.TbApiFactory.Reset();
            PnPInfoApiFactory.Reset();
            Intel.PVT.Detection.AuthenticateInfo.AuthenticateApiFactory.Reset();
            Intel.PVT.Detection.Bluetooth.BluetoothApiFactory.Reset();
            ProcessorModelFactory.Reset();
            CpuIdFactory.Reset();
            MsrFactory.Reset();
            AmtFactory.Reset();
            SmbiosApi = null;
            IoReadApi = null;
        }

        // MSR simulation must be set as a whole set; if even one MSR is off, then all MSRs simulated must be off.
        // also may require sim cpuId data simulated if certain MSRs are simulated
        private static void InitMSRsAndCpuId(SimulationInputContainer input)
        {
            // Simulation is chosen only when the input has more than three MSR entries and
            // CpuIdInfo already reports at least one CPU package; otherwise all three come from
            // hardware. With exactly three MSRs listed, for example, hardware MSRs are used.
            if (input.MsrList.Count > 3 && CpuIdInfo.CpuPackages.Count > 0)
            {
                ProcessorModel = ProcessorModelFactory.MakeProcessorModel(input.MsrList);
                Msr = MsrFactory.MakeMsr(input.MsrList);
                // CPUID is simulated in the same branch, so simulated MSRs are never paired with
                // hardware CPUID.
                CpuIdApi = CpuIdFactory.MakeCpuIdSim();
            }
            else
            {
                ProcessorModel = ProcessorModelFactory.MakeProcessorModel();
                CpuIdApi = CpuIdFactory.MakeCpuId();
                Msr = MsrFactory.MakeMsr();
            }
        }

        private static void InitPciConfig()
        {
            // Takes the first ACPI table named MCFG when the input holds several, as AcpiApiSim and
            // the dump do; the explicit cast throws InvalidCastException if it is not an McfgTable.
            McfgTable pcieTable = (McfgTable)SimulationInput.AcpiTables.Where(acpiTable => acpiTable.TableName == "MCFG").FirstOrDefault();

            if (pcieTable != null)
            {
                // Simulation needs a non-empty MCFG table and at least one PCI device. An MCFG
                // without devices, or no MCFG at all, falls back to hardware with the same logged
                // warning.
                if (pcieTable.RawBytes.Length != 0 && SimulationInput.PciDevices.Count > 0)
                {
                    // Config space and enumeration are switched together, so the enumerator lists
                    // the same simulated devices that config reads return.
                    PciExpressCfg = PciExpressCfgFactory.MakePciEx(SimulationInput.PciDevices, pcieTable);
                    PciExEnumerator = PciExEnumeratorFactory.MakePciExEnumerator(SimulationInput.PciDevices);
                }
                else
                {
                    Logger.Write("The MCFG (ACPI) table must be present in the simulation input to simulate PciConfig", "Simulator", 3);
                    InitPciToHardware();
                }
            }
            else
            {
                Logger.Write("The MCFG (ACPI) table must be present in the simulation input to simulate PciConfig", "Simulator", 3);
                InitPciToHardware();
            }
        }

        /// <summary>
        /// Shared hardware fallback, used by InitPciConfig and by InitializeInterfaces(bool) when
        /// IsDriverLoaded is true.
        /// </summary>
        private static void InitPciToHardware()
        {
            PciExpressCfg = PciExpressCfgFactory.MakePciEx();
            PciExEnumerator = PciExEnumeratorFactory.MakePciExEnumerator();
        }

        private static void InitMmio()
        {
            // One Mmio object covers all areas, and it is the simulated one if there are any PCH
            // registers, any processor registers or more than four TXT entries. The FIT table is
            // passed along but does not trigger simulation by itself. With two PCH registers and
            // nothing else, for example, processor and TXT reads also go to the simulated object.
            if (SimulationInput.PCHRegisters.Count > 0 || SimulationInput.ProcessorRegisters.Count > 0
                    || SimulationInput.TXTData.Count > 4)
            {
                // sim mmio if any register area is to be simulated
                Mmio = MmioFactory.MakeMmio(SimulationInput.TXTData, SimulationInput.ProcessorRegisters,
                    SimulationInput.PCHRegisters, SimulationInput.FitTable);
            }
            else
            {
                Mmio = MmioFactory.MakeMmio();
            }
        }

        /// <summary>
        /// These checks use the same thresholds as InitMmio and return false while no simulation
        /// file has been loaded, so they report which register areas actually carry input data.
        /// </summary>
        public static bool IsAnyChipsetRegistersSimulated()
        {
            return SimulationInput != null && SimulationInput.PCHRegisters.Count > 0;
        }

        public static bool IsAnyProcessorRegistersSimulated()
        {
            return SimulationInput != null && SimulationInput.ProcessorRegisters.Count > 0;
        }

        public static bool IsAnyTxtRegistersSimulated()
        {
            // Same more-than-four threshold as InitMmio; four or fewer TXT entries count as not
            // simulated.
            return SimulationInput != null && SimulationInput.TXTData.Count > 4;
        }

        public static bool IsAnyIoRegisterSimulated()
        {
            // An IORegisters section without entries (the dump writes one when ABASE reads all
            // Fs) loads as a null list, which counts as not simulated.
            return SimulationInput != null && SimulationInput.IoReadList != null && SimulationInput.IoReadList.Count > 0;
        }

        public static bool IsFitTableSimulated()
        {
            // Can be true even though a FIT table alone does not make InitMmio choose simulation.
            return SimulationInput != null && SimulationInput.FitTable.Count > 0;
        }

        public static void Dispose()
        {
            // Static and not part of IDisposable, so it must be called explicitly; the CPUID/MSR
            // service is closed before the driver is forcibly unloaded.
            CpuIdMsr64BitService.CloseService(true);

            // this is a very important operation, which ensures that the driver will stop even if I1ASIO filter is enabled by somebody.
            ManagedDriverLib.ForceUnload();
            Logger.Write("DetectionEngine.Dispose unloaded driver", "DetectionEngine", 3);
        }

        /// <summary>
        /// Does not query the driver: it returns true when
        /// Resources\TwoInOneModeResultsFormatter.xslt is absent from the current working directory
        /// and false when it is present. The path is built from the process's current directory
        /// rather than the executable's folder, so changing the working directory changes the
        /// result.
        /// </summary>
        private static bool IsDriverLoaded
        {
            get
            {
                if (!File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "Resources\\TwoInOneModeResultsFormatter.xslt")))
                    return true;
                return false;
            }
        }
    }
}

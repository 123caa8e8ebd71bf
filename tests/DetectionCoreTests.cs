/*
 * The detection core's jobs: a simulation file loads through DetectionEngine.InitializeInterfaces
 * and the Sim objects answer from it, read through DetectionEngine's static interfaces as the
 * category code reads them; the hardware path runs on the stand-ins and ends in the project's
 * DetectionException or DriverLibException, and ResetInterfaces switches it to a simulation file.
 * DetectionEngine and its factories keep their objects in static fields for the whole process, so
 * each job runs in a fresh AppDomain and hands back what it read as name/value text.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Xunit;
using static Intel.PVT.Tests.SimulationTestHelpers;

namespace Intel.PVT.Tests
{
    public class DetectionCoreTests
    {
        // Indented, as the section readers need. MCFG: base E0000000, segment 0, buses 0-FF, valid
        // checksum. SMBIOS type 1 with the strings "Intel" and "PVT". Two cores of two threads,
        // told apart by their IA32_FEATURE_CONTROL values.
        private static readonly string SimFile = @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<AcpiTables>" + McfgTable + @"
	</AcpiTables>" + SmbiosType1 + @"
	<PciConfig>" + LpcBridge + @"
	</PciConfig>
	<ChipsetMMIORegisters>
		<Mmio_32 Address=""FED40F00"" Value=""15D18086"" Name=""TPM hardware Vendor ID"" />
	</ChipsetMMIORegisters>
	<IORegisters>
		<IoRead_8 Address=""1830"" Value=""3B"" Name=""SMI_EN"" />
	</IORegisters>
	<CpuIdInfo>
		<CpuPackage Package=""0"">
			<CpuId Function=""0"" Ecx_Input=""0"" EAX=""16"" EBX=""756E6547"" ECX=""6C65746E"" EDX=""49656E69"" />
		</CpuPackage>
	</CpuIdInfo>
	<MSRs>
		<MSR CpuPackage=""0"" Address=""CE"" Value=""80838F11900"" MSR_Name=""PLATFORM_INFO"" />" + FeatureControlMsrs("1") + @"
	</MSRs>
</PlatformDumpContainer>";

        // What a dump writes when ABASE reads all Fs: an IORegisters section without entries.
        private const string EmptyIoSimFile = @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<IORegisters />
</PlatformDumpContainer>";

        [Fact]
        public void SimulationFileAnswersThroughDetectionEngine()
        {
            Dictionary<string, string> read = RunInFreshDomain(LoadSimulationFile, SimFile);

            Assert.Equal("756E6547", read["cpuid leaf 0 EBX"]);
            Assert.Equal("80838F11900", read["MSR CE"]);
            Assert.Equal("4", read["threads"]);
            Assert.Equal("1", read["MSR 3A of core 1 thread 1"]);
            Assert.Equal("9D58", read["PCI 0:31:0 device id"]);
            Assert.Equal("FFFF", read["PCI 0:1:0 vendor id"]);
            Assert.Equal("True", read["enumerator finds 8086:9D58"]);
            Assert.Equal("15D18086", read["MMIO FED40F00"]);
            Assert.Equal("15D1", read["MMIO FED40F02 word"]);
            Assert.Equal("3B", read["IO 1830"]);
            Assert.Equal("3", read["SMBIOS major"]);
            Assert.Equal("PVT", read["SMBIOS type 1 string 2"]);
            Assert.Equal("60", read["ACPI MCFG length"]);
        }

        [Fact]
        public void EmptyIoSectionReadsAsNotSimulated()
        {
            Dictionary<string, string> read = RunInFreshDomain(LoadEmptyIoFile, EmptyIoSimFile);

            Assert.Equal("False", read["IO simulated"]);
        }

        [Fact]
        public void HardwarePathEndsInTheProjectsDetectionErrors()
        {
            Dictionary<string, string> read = RunInFreshDomain(InitializeHardware, SimFile);

            // Here the ACPI registry is missing (DetectionException); on Windows without the PVT
            // driver the stand-in's DriverLibException comes first.
            Assert.Contains(read["initialize"], new[] { typeof(DetectionException).Name, typeof(DriverLibException).Name });
            Assert.Equal(typeof(DriverLibException).Name, read["MSR CE"]);
            Assert.Equal("80838F11900", read["MSR CE after reset"]);
        }

        #region jobs run in the fresh domain

        private static void LoadSimulationFile()
        {
            DetectionEngine.InitializeInterfaces((string)AppDomain.CurrentDomain.GetData("file"));

            var threads = DetectionEngine.ProcessorModel.GetThreads();
            Report("cpuid leaf 0 EBX", DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.ZeroCall).B.ToString("X"));
            Report("MSR CE", DetectionEngine.Msr.ReadMSR(0xCE).ToString("X"));
            Report("threads", threads.Count.ToString());
            Report("MSR 3A of core 1 thread 1", DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(0x3A, threads[3]).ToString("X"));
            Report("PCI 0:31:0 device id", DetectionEngine.PciExpressCfg.GetPciRegVal16(new BdfEx(0, 31, 0), 2).ToString("X"));
            Report("PCI 0:1:0 vendor id", DetectionEngine.PciExpressCfg.GetPciRegVal16(new BdfEx(0, 1, 0), 0).ToString("X"));
            Report("enumerator finds 8086:9D58", (DetectionEngine.PciExEnumerator.FindDevice(0x8086, 0x9D58) != null).ToString());
            Report("MMIO FED40F00", DetectionEngine.Mmio.MMIoRead_32(0xFED40F00).ToString("X"));
            Report("MMIO FED40F02 word", DetectionEngine.Mmio.MMIoRead_16(0xFED40F02).ToString("X"));
            Report("IO 1830", DetectionEngine.IoReadApi.ReadIoPort_8(0x1830).ToString("X"));
            Report("SMBIOS major", DetectionEngine.SmbiosApi.GetSMBIOSMajorVersion().ToString());
            Report("SMBIOS type 1 string 2", DetectionEngine.SmbiosApi.GetTableString(1, 0, 8, 2));
            Report("ACPI MCFG length", DetectionEngine.AcpiRegistryApi.GetTable("MCFG")[0].RawBytes.Length.ToString());
        }

        private static void LoadEmptyIoFile()
        {
            DetectionEngine.LoadSimFile((string)AppDomain.CurrentDomain.GetData("file"));
            Report("IO simulated", DetectionEngine.IsAnyIoRegisterSimulated().ToString());
        }

        private static void InitializeHardware()
        {
            try
            {
                DetectionEngine.InitializeInterfaces(false);
                Report("initialize", "completed");
            }
            catch (Exception e)
            {
                Report("initialize", e.GetBaseException().GetType().Name);
            }
            try
            {
                Report("MSR CE", DetectionEngine.Msr.ReadMSR(0xCE).ToString("X"));
            }
            catch (Exception e)
            {
                Report("MSR CE", e.GetType().Name);
            }
            DetectionEngine.ResetInterfaces();
            DetectionEngine.InitializeInterfaces((string)AppDomain.CurrentDomain.GetData("file"));
            Report("MSR CE after reset", DetectionEngine.Msr.ReadMSR(0xCE).ToString("X"));
        }

        #endregion
    }
}

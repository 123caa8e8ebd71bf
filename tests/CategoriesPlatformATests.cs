/*
 * The platform categories of part A (CPU, MemRange, TXT, VTx, VTd), asked through the dispatcher
 * as the conformance engine joins it, on simulation files that hold only the registers, CPUID
 * leaves and MSRs each check reads. The categories are process-wide singletons over
 * DetectionEngine's static interfaces, so every file is loaded in a fresh AppDomain, which answers
 * each path with its value or with the type and message of what the getter threw.
 */
using System;
using System.Collections.Generic;
using Xunit;
using static Intel.PVT.Tests.SimulationTestHelpers;

namespace Intel.PVT.Tests
{
    public class CategoriesPlatformATests
    {
        private const string Skylake = "406E3";
        private const string Haswell = "306C3";
        private const string Locked = "5";      // IA32_FEATURE_CONTROL: lock and VMX outside SMX
        private const string Unlocked = "4";    // VMX outside SMX only

        /// <summary>
        /// The MAD register at MCHBAR + 5000h holds 2: the Skylake layout reads its DDR field (bits
        /// 1:0) as LPDDR3, the Haswell layout reads its LPDDR bit (bit 6) as clear, so DDR3.
        /// </summary>
        [Theory]
        [InlineData(Skylake, "LPDDR3")]
        [InlineData(Haswell, "DDR3")]
        public void CpuMemoryTypeLayoutFollowsTheFamily(string signature, string expected)
        {
            string sim = SimFile(signature, Locked, "", HostBridge(0x50), @"
	<CPUMMIORegisters>
		<Mmio_32 Address=""FED15000"" Value=""2"" Name=""MAD_DIMM_CH0"" />
	</CPUMMIORegisters>");

            Dictionary<string, string> answers = AskPaths(sim, "/CPU/MemoryType", "/CPU/MCHBAR/Enabled");

            Assert.Equal(expected, answers["/CPU/MemoryType"]);
            Assert.Equal("True", answers["/CPU/MCHBAR/Enabled"]);
        }

        /// <summary>
        /// The bridge window of 0:1:0 (MBASE/MLIMIT FED00000-FEDFFFFF) counts only when its command
        /// register enables both memory space and bus mastering (6); then it overlaps MCHBAR
        /// (FED10000-FED17FFF) and the LT space, and each check fails naming the first region it
        /// overlaps.
        /// </summary>
        [Theory]
        [InlineData(0x2, "True", "True")]
        [InlineData(0x6, "TestFailureException: Memory region MCHBAR at 0xFED10000 to 0xFED17FFF overlaps region D1F0MBASE at 0xFED00000 to 0xFEDFFFFF.",
            "TestFailureException: Memory region D1F0MBASE at 0xFED00000 to 0xFEDFFFFF overlaps region LTspace at 0xFED20000 to 0xFED7FFFF.")]
        public void MemRangeOverlapCountsOnlyEnabledWindows(ulong bridgeCommand, string mchbar, string d1f0Mbase)
        {
            string pci = HostBridge(0xC0, 0xBC, 0x80000001, 4)                  // TOLUD 2 GB
                + Pci(31, 2, 0x10, 0, 0x9D218086, 4)                            // PMC, visible
                + Pci(1, 0, 0x28, 0, 0x19018086, 4, 4, bridgeCommand, 2, 0x0E, 1, 1, 0x20, 0xFED0FED0, 4);
            string sim = SimFile(Skylake, Locked, "", pci, "");

            Dictionary<string, string> answers = AskPaths(sim, "/MemRange/NonOverlap/MCHBAR", "/MemRange/NonOverlap/D1F0MBASE");

            Assert.Equal(mchbar, answers["/MemRange/NonOverlap/MCHBAR"]);
            Assert.Equal(d1f0Mbase, answers["/MemRange/NonOverlap/D1F0MBASE"]);
        }

        /// <summary>
        /// DPR (FED30330) 7F000051: locked, size field 5 (MB), so the protected range starts at
        /// 7EB00000, at the SINIT base. 7F000040: unlocked, size 4, starting above the SINIT base.
        /// </summary>
        [Theory]
        [InlineData("7F000051", "5", "True", "True")]
        [InlineData("7F000040", "4", "False", "False")]
        public void TxtDprLockAndBaseAgainstSinit(string dpr, string size, string locked, string baseValid)
        {
            string sim = SimFile(Skylake, Locked, "", "", @"
	<TXTStructureData>
		<Mmio_64 Address=""FED30270"" Value=""7EB00000"" Name=""SINIT.BASE"" />
		<Mmio_32 Address=""FED30278"" Value=""20000"" Name=""SINIT.SIZE"" />
		<Mmio_64 Address=""FED30300"" Value=""7EB20000"" Name=""HEAP.BASE"" />
		<Mmio_32 Address=""FED30308"" Value=""E0000"" Name=""HEAP.SIZE"" />
		<Mmio_32 Address=""FED30330"" Value=""" + dpr + @""" Name=""DPR"" />
	</TXTStructureData>");

            Dictionary<string, string> answers = AskPaths(sim, "/TXT/DPRSize", "/TXT/DPRLocked", "/TXT/DPRBaseValid");

            Assert.Equal(size, answers["/TXT/DPRSize"]);
            Assert.Equal(locked, answers["/TXT/DPRLocked"]);
            Assert.Equal(baseValid, answers["/TXT/DPRBaseValid"]);
        }

        /// <summary>
        /// Every thread must have IA32_FEATURE_CONTROL locked; VMX enabled is read from its own bits
        /// whether or not the register is locked.
        /// </summary>
        [Theory]
        [InlineData(Locked, "True")]
        [InlineData(Unlocked, "TestFailureException: BIOS has not locked IA32_FEATURE_CONTROL (lock bit clear), so VT-x is not set up, on Package: 0 Core: 1 Thread:1")]
        public void VtxEveryThreadMustBeLocked(string lastThread, string capable)
        {
            string sim = SimFile(Skylake, lastThread, "", "", "");

            Dictionary<string, string> answers = AskPaths(sim, "/VTx/BiosVTxCapableMT", "/VTx/BiosVTxEnabledMT");

            Assert.Equal(capable, answers["/VTx/BiosVTxCapableMT"]);
            Assert.Equal("True", answers["/VTx/BiosVTxEnabledMT"]);
        }

        /// <summary>
        /// Without a DMAR table every VT-d check fails as not detected. With one (the header alone
        /// here), building the VT-d model goes on to read the resource maps of the Windows
        /// registry, which this machine lacks: a detection error instead of a test result.
        /// </summary>
        [Theory]
        [InlineData(false, "TestFailureException: The ACPI DMAR table was not found")]
        [InlineData(true, "DetectionException: Registry registration failue, error = Registry value HARDWARE\\RESOURCEMAP\\")]
        public void VtdDmarTableDecidesWhatIsRead(bool withDmar, string expected)
        {
            string dmar = !withDmar ? "" : @"
		<AcpiTable TableName=""DMAR"">
			<Data numBytes=""48"">
				44 4D 41 52 30 00 00 00 01 94 49 4E 54 45 4C 20
				4B 42 4C 2D 55 4C 54 20 01 00 00 00 49 4E 54 4C
				01 00 00 00 26 01 00 00 00 00 00 00 00 00 00 00
			</Data>
		</AcpiTable>";
            string sim = SimFile(Skylake, Locked, dmar, "", "");

            Dictionary<string, string> answers = AskPaths(sim, "/VTD/DMART", "/VTD/DMAR/InterruptRemappingEnabled");

            Assert.StartsWith(expected, answers["/VTD/DMART"]);
            Assert.StartsWith(expected, answers["/VTD/DMAR/InterruptRemappingEnabled"]);
        }

        #region simulation files

        /// <summary>
        /// A simulation file: MCFG (segment 0, buses 0-FF) plus the other ACPI tables given; CPUID
        /// leaf 1 EAX; one package of two cores of two threads, whose IA32_FEATURE_CONTROL is locked
        /// but for the last thread's value and whose local APIC is at FEE00000; a Sunrise Point LPC
        /// at 0:31:0 (with no PCI device the engine reads PCI from hardware), the PCI devices and
        /// the other sections given.
        /// </summary>
        private static string SimFile(string signature, string lastThreadFeatureControl, string acpiTables, string pci, string sections)
        {
            return @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<AcpiTables>" + McfgTable + acpiTables + @"
	</AcpiTables>
	<CpuIdInfo>
		<CpuPackage Package=""0"">
			<CpuId Function=""1"" Ecx_Input=""0"" EAX=""" + signature + @""" EBX=""0"" ECX=""0"" EDX=""0"" />
		</CpuPackage>
	</CpuIdInfo>
	<MSRs>" + FeatureControlMsrs(lastThreadFeatureControl) + @"
		<MSR CpuPackage=""0"" Core=""0"" Thread=""0"" Address=""1B"" Value=""FEE00900"" MSR_Name=""IA32_APIC_BASE"" />
		<MSR CpuPackage=""0"" Core=""0"" Thread=""1"" Address=""1B"" Value=""FEE00800"" MSR_Name=""IA32_APIC_BASE"" />
		<MSR CpuPackage=""0"" Core=""1"" Thread=""0"" Address=""1B"" Value=""FEE00800"" MSR_Name=""IA32_APIC_BASE"" />
		<MSR CpuPackage=""0"" Core=""1"" Thread=""1"" Address=""1B"" Value=""FEE00800"" MSR_Name=""IA32_APIC_BASE"" />
	</MSRs>
	<PciConfig>" + Pci(31, 0, 0x10, 0, 0x9D488086, 4) + pci + @"
	</PciConfig>" + sections + @"
</PlatformDumpContainer>";
        }

        /// <summary>
        /// Host bridge 0:0:0 with MCHBAR (offset 48h) FED10001, enabled at FED10000.
        /// </summary>
        private static string HostBridge(int size, params ulong[] registers)
        {
            var all = new List<ulong> { 0, 0x19048086, 4, 0x48, 0xFED10001, 8 };
            all.AddRange(registers);
            return Pci(0, 0, size, all.ToArray());
        }

        #endregion
    }
}

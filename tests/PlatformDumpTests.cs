/*
 * The platform dump's jobs: on a DetectionEngine set up from a simulation file, the dump writes
 * PlatformDump.xml, each section saying whether its API was simulated, and that file loads back
 * as a simulation file whose Sim objects answer what the first ones answered, every /TPM path
 * included. The file has two MCFG tables (the dump keeps the one PCI uses), no SPI flash (the
 * dump writes an empty SFDP blob), no I/O ports the dump can find (it writes an empty IORegisters
 * section), and a TPM 1.2 with four NV indices or a TPM 2.0 (TpmTests.Tpm20Pairs).
 * DetectionEngine's state is static, so each side runs in a fresh AppDomain (SimulationTestHelpers).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using PlatformDump;
using Xunit;
using static Intel.PVT.Tests.TpmTests;

namespace Intel.PVT.Tests
{
    public class PlatformDumpTests
    {
        // Kaby Lake U, one package of two cores with two threads, Sunrise Point-LP LPC bridge.
        // MCFG 1: base E0000000, buses 0-FF; MCFG 2: base F8000000, buses 0-3F. TXT: the heap ends
        // at DPR (7F000000 - 100000 = 7EF00000), so the dump also takes the BiosOSData range.
        // The TPM: its ACPI table (TCPA or TPM2), TXT STS.FTIF (LPC or SPI) and its recorded pairs.
        private static string SimFile(string tpmTable)
        {
            var tpm = tpmTable == "TCPA"
                ? new { Ftif = "10000", Pairs = Tpm12Pairs() }
                : new { Ftif = "50000", Pairs = (IEnumerable<string>)Tpm20Pairs() };
            return @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<AcpiTables>" + SimulationTestHelpers.McfgTable + TpmAcpiTable(tpmTable) + @"
		<AcpiTable TableName=""MCFG"">
			<Data numBytes=""60"">
				4D 43 46 47 3C 00 00 00 01 1E 49 4E 54 45 4C 20
				4B 42 4C 2D 55 4C 54 20 01 00 00 00 49 4E 54 4C
				27 05 16 20 00 00 00 00 00 00 00 00 00 00 00 F8
				00 00 00 00 00 00 00 3F 00 00 00 00
			</Data>
		</AcpiTable>
		<AcpiTable TableName=""HPET"">
			<Data numBytes=""56"">
				48 50 45 54 38 00 00 00 01 0E 49 4E 54 45 4C 20
				4B 42 4C 2D 55 4C 54 20 01 00 00 00 49 4E 54 4C
				27 05 16 20 01 A2 86 80 00 40 00 00 00 00 D0 FE
				00 00 00 00 00 80 00 00
			</Data>
		</AcpiTable>
	</AcpiTables>" + SimulationTestHelpers.SmbiosType1 + @"
	<PciConfig>" + SimulationTestHelpers.KabyLakeHostBridge + SimulationTestHelpers.LpcBridge + @"
	</PciConfig>
	<TXTStructureData>
		<Mmio_64 Address=""FED30270"" Value=""7EE00000"" Name=""SINIT.BASE"" />
		<Mmio_32 Address=""FED30278"" Value=""30000"" Name=""SINIT.Size"" />
		<Mmio_64 Address=""FED30300"" Value=""7EF00000"" Name=""HEAP.BASE"" />
		<Mmio_64 Address=""FED30308"" Value=""100000"" Name=""HEAP.SIZE"" />
		<Mmio_32 Address=""FED30330"" Value=""7F000005"" Name=""DPR"" />
		<Mmio_Range Address=""7EF00000"" Name=""BiosOSData"">
			<Data numBytes=""16"">
				10 00 00 00 00 00 00 00 01 02 03 04 05 06 07 08
			</Data>
		</Mmio_Range>
	</TXTStructureData>
	<ChipsetMMIORegisters>
		<Mmio_32 Address=""FED40F00"" Value=""15D18086"" Name=""TPM hardware Vendor ID"" />
		<Mmio_32 Address=""FED30800"" Value=""" + tpm.Ftif + @""" Name=""TXT STS FTIF"" />
	</ChipsetMMIORegisters>
	<TPMCommandResponsePairs>
" + string.Concat(tpm.Pairs) + @"	</TPMCommandResponsePairs>
	<CpuIdInfo>
		<CpuPackage Package=""0"">
			<CpuId Function=""0"" Ecx_Input=""0"" EAX=""16"" EBX=""756E6547"" ECX=""6C65746E"" EDX=""49656E69"" />
			<CpuId Function=""1"" Ecx_Input=""0"" EAX=""806E9"" EBX=""2100800"" ECX=""7FFAFBBF"" EDX=""BFEBFBFF"" />
		</CpuPackage>
	</CpuIdInfo>
	<MSRs>
		<MSR CpuPackage=""0"" Address=""CE"" Value=""80838F11900"" MSR_Name=""PLATFORM_INFO"" />" + SimulationTestHelpers.FeatureControlMsrs("1") + @"
	</MSRs>
</PlatformDumpContainer>";
        }

        /// <summary>
        /// A TPM 1.2 whose AUX2, AUX3, LCP and SGX indices each hold another size, recorded as
        /// the dump records them: public data, a read of the whole index and a read one byte over.
        /// </summary>
        private static IEnumerable<string> Tpm12Pairs()
        {
            yield return Pair("TPM_CAP_VERSION_INFO", GetCap12(0x1A), Rsp12(true, 0x00, 0x30, 1, 2, 0, 0, 0x00, 0x02, 2, (byte)'I', (byte)'N', (byte)'T', (byte)'C', 0, 0));
            yield return Pair("TPM_PERMANENT_FLAGS ", GetCap12(0x04, 0, 0, 1, 0x08), Rsp12(true, Flags(0x1F, 20, 1, 15)));
            yield return Pair("TPM_STCLEAR_FLAGS ", GetCap12(0x04, 0, 0, 1, 0x09), Rsp12(true, Flags(0x20, 5, 0)));
            foreach (var nv in new[] { Tuple.Create("AUX", 2u, 64u), Tuple.Create("AUX", 3u, 48u), Tuple.Create("LCP", 1u, 54u), Tuple.Create("SGX", 4u, 32u) })
            {
                uint index = 0x50000000 + nv.Item2, size = nv.Item3;
                yield return Pair("NV_PUBLIC_DATA_FOR_" + nv.Item1 + "_INDEX_" + index.ToString("X"), GetCap12(0x11, Be(index)), Rsp12(true, NvDataPublic(index, 0xA000, size)));
                yield return Pair("TPM_READ_DATA_AT_" + nv.Item1 + "_INDEX_" + index.ToString("X"), NvRead12(index, size), Rsp12(false, Be(size).Concat(Enumerable.Repeat((byte)nv.Item2, (int)size)).ToArray()));
                yield return Pair("FAILED_TPM_READ_DATA_AT_" + nv.Item1 + "_INDEX_" + index.ToString("X"), NvRead12(index, size + 1), Bytes(0x00, 0xC4, 0, 0, 0, 10, 0, 0, 0, 0x11), "00000001");
            }
        }

        [Theory]
        [InlineData("TCPA", "/TPM/LCP_Index/Size", "54")]
        [InlineData("TPM2", "/TPM/TPM2_PPI_Index/Exists", "False")]     // no reply: the index is absent
        public void DumpLoadsBackAndAnswersTheSameValues(string tpmTable, string tpmPath, string tpmAnswer)
        {
            Dictionary<string, string> first = SimulationTestHelpers.RunInFreshDomain(ReadAndDump, SimFile(tpmTable));
            string dump = File.ReadAllText(first["dump"]);
            File.Delete(first["dump"]);
            first.Remove("dump");
            Dictionary<string, string> reloaded = SimulationTestHelpers.RunInFreshDomain(Read, dump);

            // The first side answers from the file (PCI from the first MCFG), not from fallbacks.
            Assert.Equal("FF", first["PCI end bus"]);
            Assert.Equal("1", first["MSR 3A of thread 3"]);
            Assert.Equal("4030201", first["MMIO 7EF00008"]);
            Assert.Equal("2", first["dump re-enumerated PCI devices"]);
            Assert.Equal(tpmAnswer, first[tpmPath]);
            foreach (var pair in first.Where(p => !p.Key.StartsWith("dump ")))
            {
                Assert.Equal(pair.Key + "=" + pair.Value, pair.Key + "=" + reloaded[pair.Key]);
            }

            string[] simulated = first["dump simulated sections"].Split(' ');
            foreach (string section in new[] { "AcpiTables", "SMBIOSTables", "PciConfig", "TXTStructureData", "ChipsetMMIORegisters", "MSRs" })
            {
                Assert.Contains(section, simulated);
            }
            Assert.DoesNotContain("IORegisters", simulated);
        }

        #region jobs run in the fresh domain

        private static void ReadAndDump()
        {
            Read();
            // As the engine does for /notb: no Thunderbolt force-power and its five-second wait.
            DetectionEngine.TbApi.IsThunderboltForcePowerSetToSkip = true;

            var partial = new PlatformDumpContainer(false);
            partial.ReEnumeratePciConfigSpace();
            SimulationTestHelpers.Report("dump re-enumerated PCI devices", partial.PciDevices.Count.ToString());

            new PlatformDumpContainer().DumpAllPlatformData();
            string dump = (string)AppDomain.CurrentDomain.GetData("file") + ".dump.xml";
            File.Copy("PlatformDump.xml", dump, true);
            File.Delete("PlatformDump.xml");
            SimulationTestHelpers.Report("dump", dump);
            SimulationTestHelpers.Report("dump simulated sections", string.Join(" ",
                XDocument.Load(dump).Root.Elements().Where(e => (string)e.Attribute("Simulated") == "true").Select(e => e.Name.LocalName)));
        }

        private static void Read()
        {
            DetectionEngine.InitializeInterfaces((string)AppDomain.CurrentDomain.GetData("file"));

            var lpc = new BdfEx(0, 31, 0);
            Report("PCI 0:31:0 dword 0", DetectionEngine.PciExpressCfg.GetPciRegVal32(lpc, 0));
            Report("PCI 0:0:0 dword 8", DetectionEngine.PciExpressCfg.GetPciRegVal32(new BdfEx(0, 0, 0), 8));
            Report("PCI end bus", DetectionEngine.PciExpressCfg.GetEndBus(0));

            var threads = DetectionEngine.ProcessorModel.GetThreads();
            Report("threads", (ulong)threads.Count);
            Report("MSR CE", DetectionEngine.Msr.ReadMSR(0xCE));
            Report("MSR 3A of thread 3", DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(0x3A, threads[3]));
            Report("CPUID 0 EBX", DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.ZeroCall).B);
            Report("CPUID 1 EAX", DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.Type).A);

            foreach (ulong address in new ulong[] { 0xFED30270, 0xFED30300, 0xFED30308 })
            {
                Report("MMIO " + address.ToString("X"), DetectionEngine.Mmio.MMIoRead_64(address));
            }
            foreach (ulong address in new ulong[] { 0xFED30278, 0xFED30330, 0x7EF00000, 0x7EF00008, 0x7EF0000C })
            {
                Report("MMIO " + address.ToString("X"), DetectionEngine.Mmio.MMIoRead_32(address));
            }
            // The dump records the TPM vendor ID only (bits 15-0).
            Report("MMIO FED40F00 word", DetectionEngine.Mmio.MMIoRead_16(0xFED40F00));

            Report("SMBIOS version", (ulong)(DetectionEngine.SmbiosApi.GetSMBIOSMajorVersion() * 100 + DetectionEngine.SmbiosApi.GetSMBIOSMinorVersion()));
            SimulationTestHelpers.Report("SMBIOS tables", string.Join(" ", DetectionEngine.SmbiosApi.GetBiosTables().Select(t => t[0])));
            SimulationTestHelpers.Report("SMBIOS type 1 string 2", DetectionEngine.SmbiosApi.GetTableString(1, 0, 8, 2));

            SimulationTestHelpers.Report("ACPI MCFG", BitConverter.ToString(DetectionEngine.AcpiRegistryApi.GetTable("MCFG")[0].RawBytes));
            SimulationTestHelpers.Report("ACPI HPET", BitConverter.ToString(DetectionEngine.AcpiRegistryApi.GetTable("HPET")[0].RawBytes));

            SimulationTestHelpers.ReportPaths(typeof(TPM).GetProperties()
                .SelectMany(p => p.GetCustomAttributes(typeof(PvtAttribute), false).Cast<PvtAttribute>())
                .Select(a => a.Path).Where(path => path.StartsWith("/TPM/")));
        }

        private static void Report(string name, ulong value)
        {
            SimulationTestHelpers.Report(name, value.ToString("X"));
        }

        #endregion
    }
}

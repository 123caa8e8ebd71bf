/*
 * The Security, SPI, chipset and BIOS categories, asked through the dispatcher as the conformance
 * engine asks them, on simulation files that hold only the registers each check reads; and the FIT
 * table parse over the MMIO records a platform dump writes. PchFactory, Chipset and the category
 * singletons keep what they first read for the whole process, so each platform runs in a fresh
 * AppDomain and hands back, per path, the value or the name of the exception it ended in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Detection;
using Xunit;

namespace Intel.PVT.Tests
{
    public class CategoriesPlatformBTests
    {
        private const ushort SunrisePointLp = 0x9D58;
        private const ushort CannonPointLp = 0x9D84;

        [Theory]
        [InlineData(CannonPointLp, "True")]     // DMI port 88h: BILD set there
        [InlineData(SunrisePointLp, "False")]   // DMI port EFh: BILD clear there
        public void PchPcrDmiLockIsReadAtThePortOfThePchFamily(ushort lpcId, string locked)
        {
            // P2SB (31:1) visible, SBREG_BAR FD000000; GCS (274Ch) of both DMI port IDs.
            string sim = Sim(3, 1, Pci(31, 0, lpcId) + Pci(31, 1, 0xC5C5, 0, 0, 0, 0xFD000000, 0),
                Mmio(0xFD88274C, 0x1) + Mmio(0xFDEF274C, 0x2));

            Assert.Equal(locked, Detect(sim, "/Security/PchPcr/DMI/BILD")[0]);
        }

        [Theory]
        [InlineData(0x8000u, "True")]
        [InlineData(0x7FFFu, "False")]
        public void BiosFlashConfigurationLockDownIsHsfsBit15(uint hsfs, string locked)
        {
            // Sunrise Point: SPIBAR in 31:5 offset 10h, HSFS at SPIBAR + 4.
            string sim = Sim(3, 1, Pci(31, 0, SunrisePointLp) + Pci(31, 5, 0x9D24, 0, 0, 0, 0xFE010000),
                Mmio(0xFE010004, hsfs));

            Assert.Equal(locked, Detect(sim, "/SPI/BiosFlockDn")[0]);
        }

        [Theory]
        [InlineData(false, "True")]
        [InlineData(true, "TestFailureException")]
        public void CannonPointStrapLockComesFromThePowerManagementController(bool pmcHidden, string result)
        {
            // PWRMBASE FE000000 in 31:2 offset 10h; SSML at PWRMBASE + 104Ch with Set_Strap Lock
            // set. A hidden PMC reads as absent.
            string pmc = pmcHidden ? string.Empty : Pci(31, 2, 0x9DA1, 0, 0, 0, 0xFE000000);
            string sim = Sim(3, 1, Pci(31, 0, CannonPointLp) + pmc, Mmio(0xFE00104C, 0x1));

            Assert.Equal(result, Detect(sim, "/SPI/SRDL/SetStrapLock")[0]);
        }

        [Fact]
        public void ChipsetModelAndRevisionComeFromTheLpcDevice()
        {
            string sim = Sim(3, 1, Pci(31, 0, SunrisePointLp, 0, 0x21), string.Empty);

            Assert.Equal(new[] { "SPT_KBL_U_PREMIUM", "21" }, Detect(sim, "/Chipset/PCH/Model", "/Chipset/PCH/RevisionID"));
        }

        [Theory]
        [InlineData(3, 1, "True")]
        [InlineData(2, 3, "False")]    // 2.1 to 2.3 expect 19h
        public void Type1LengthIsCheckedAgainstTheSmbiosVersion(int major, int minor, string valid)
        {
            Assert.Equal(valid, Detect(Sim(major, minor, Pci(31, 0, SunrisePointLp), string.Empty), "/BIOS/Type1/Length")[0]);
        }

        [Fact]
        public void FitTableReadsHeaderAndEntriesFromTheDumpedRange()
        {
            // Header "_FIT_   " of 3 entries, version 1.00; a microcode entry; a type 2 entry.
            FitTable fit = Fit(0xFFFF0000, Bytes(
                "5F 5F 46 49 54 5F 20 20 03 00 00 00 00 01 00 00",
                "00 00 FE FF 00 00 00 00 00 00 00 00 00 01 01 00",
                "00 00 FD FF 00 00 00 00 00 00 00 00 00 01 02 00"));

            Assert.True(fit.IsTableValid);
            Assert.Equal(3u, fit.TableSize);
            Assert.Equal(0x100u, fit.FitHeader.GetVersion());
            Assert.Equal(new uint[] { 0, 1, 2 }, fit.Table.Select(e => e.GetFitType()));
            Assert.Equal(0xFFFE0000UL, fit.Table[1].GetAddress());
        }

        [Fact]
        public void FitTableStopsAtABadPointerOrSignature()
        {
            FitTable outOfRange = Fit(0xFEFFFF00, Bytes("5F 5F 46 49 54 5F 20 20 01 00 00 00 00 01 00 00"));
            FitTable noSignature = Fit(0xFFFF0000, Bytes("5F 5F 46 49 54 5F 20 21 01 00 00 00 00 01 00 00"));

            Assert.False(outOfRange.IsPointerValid);
            Assert.True(noSignature.IsPointerValid);
            Assert.False(noSignature.IsHeaderValid);
            Assert.Empty(noSignature.Table);
        }

        #region simulation files

        private static string Sim(int smbiosMajor, int smbiosMinor, string pci, string mmio)
        {
            // MCFG (base E0000000, buses 0-FF); SMBIOS type 1 of
            // length 1Bh. A register section without registers must be self-closing: the reader
            // does not get past an empty open/close pair.
            return @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<AcpiTables>" + SimulationTestHelpers.McfgTable + @"
	</AcpiTables>
	<SMBIOSTables MajorVersion=""" + smbiosMajor + @""" MinorVersion=""" + smbiosMinor + @""">
		<SMBIOSTable TableType=""1"">
			<Data numBytes=""29"">
				01 1B 01 00 " + string.Join(" ", Enumerable.Repeat("00", 25)) + @"
			</Data>
		</SMBIOSTable>
	</SMBIOSTables>
	<PciConfig>" + pci + @"
	</PciConfig>
	" + (mmio.Length == 0 ? "<ChipsetMMIORegisters />" : "<ChipsetMMIORegisters>" + mmio + @"
	</ChipsetMMIORegisters>") + @"
</PlatformDumpContainer>";
        }

        /// <summary>
        /// An Intel device at 0:dev:fn whose configuration space holds the given dwords from
        /// offset 4 on.
        /// </summary>
        private static string Pci(int dev, int fn, ushort deviceId, params uint[] dwordsFrom4)
        {
            var registers = new ulong[] { 0, 0x8086u | ((uint)deviceId << 16), 4 }
                .Concat(dwordsFrom4.SelectMany((dword, i) => new ulong[] { 4 + 4 * (ulong)i, dword, 4 })).ToArray();
            return SimulationTestHelpers.Pci(dev, fn, registers.Length / 3 * 4, registers);
        }

        private static string Mmio(ulong address, uint value)
        {
            return string.Format(@"
		<Mmio_32 Address=""{0:X}"" Value=""{1:X}"" Name=""register"" />", address, value);
        }

        private static byte[] Bytes(params string[] hexLines)
        {
            return string.Join(" ", hexLines).Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
        }

        /// <summary>
        /// The FIT read from MMIO records as a dump writes them: the pointer at FFFFFFC0 and the
        /// table bytes as one range.
        /// </summary>
        private static FitTable Fit(uint pointer, byte[] table)
        {
            var records = new List<Mmio> { new Mmio32(0xFFFFFFC0, pointer, "FIT Table Pointer"), new MmioRange(pointer, "FitTable", table) };
            return new FitTable(new MmioSim(records));
        }

        #endregion

        #region fresh domain

        /// <summary>
        /// Asks the dispatcher for each path on the simulation file (SimulationTestHelpers.AskPaths);
        /// returns per path the value as text or the name of the exception the getter threw (no
        /// value asked here holds a colon).
        /// </summary>
        private static string[] Detect(string sim, params string[] paths)
        {
            Dictionary<string, string> answers = SimulationTestHelpers.AskPaths(sim, paths);
            return paths.Select(path => answers[path].Split(':')[0]).ToArray();
        }

        #endregion
    }
}

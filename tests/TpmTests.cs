/*
 * /TPM paths asked through the dispatcher as the conformance engine joins it, on simulation files
 * that hold a TPM 2.0 or a TPM 1.2 platform: the ACPI table, the MMIO vendor ID and TXT status,
 * and the recorded TPM command/response pairs. Commands are written out per the TCG formats, so a
 * replay only matches when the library sends the same bytes. TPM is a singleton that cannot be
 * reset and DetectionEngine's state is static, so each platform runs in a fresh AppDomain
 * (SimulationTestHelpers.AskPaths) and hands back each path's value or the exception its
 * getter threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;
using static Intel.PVT.Tests.SimulationTestHelpers;

namespace Intel.PVT.Tests
{
    public class TpmTests
    {
        private const string OK = "00000000"; // TDDL_E_SUCCESS as the dump records it
        private const string BAD_INDEX = "00000002"; // TPM_E_BADINDEX
        private const string FAILED = "TestFailureException: ";

        private static readonly string[] Paths =
        {
            "/TPM/HWDetectedAndEnabledInBios", "/TPM/HwVendorID", "/TPM/DriverLoaded", "/TPM/BusType",
            "/TPM/Vendor", "/TPM/TpmMajorVersion", "/TPM/TpmMinorVersion", "/TPM/SpecRevision",
            // 1.2
            "/TPM/Enabled", "/TPM/Activated", "/TPM/NvmLockedEx", "/TPM/AUX_Index/Size",
            "/TPM/AUX5000003_IndexValid", "/TPM/AUX2or3_Index/Size", "/TPM/LCP_Index/Size",
            // 2.0
            "/TPM/TPM_2/SpecDayMonth", "/TPM/TPM_2/FirmwareVersion", "/TPM/TPM2_PS_Index/Size1C10103",
            "/TPM/TPM2_PS_Index/WriteLock1C10103", "/TPM/TPM2_AUX_Index/Exists", "/TPM/TPM2_SGX_Index/Exists",
            "/TPM/TPM2_PPI_Index/Exists",
        };

        [Fact]
        public void Tpm20PlatformAnswersFromItsRecordedResponses()
        {
            var read = AskPaths(Platform("TPM2", 0x00050000, Tpm20Pairs()), Paths);

            Assert.Equal("True", read["/TPM/HWDetectedAndEnabledInBios"]);
            Assert.Equal("32902", read["/TPM/HwVendorID"]); // 0x8086, the low half of FED40F00
            Assert.Equal("True", read["/TPM/DriverLoaded"]);
            Assert.Equal("TPM2 is enabled on SPI", read["/TPM/BusType"]);
            Assert.Equal("Intel(INTC)", read["/TPM/Vendor"]);
            Assert.Equal("2", read["/TPM/TpmMajorVersion"]);
            Assert.Equal("0", read["/TPM/TpmMinorVersion"]);
            Assert.Equal("138", read["/TPM/SpecRevision"]);
            Assert.Equal("14 February", read["/TPM/TPM_2/SpecDayMonth"]); // day 45
            Assert.Equal(0x000B000000000001UL.ToString(), read["/TPM/TPM_2/FirmwareVersion"]);
            Assert.Equal("70", read["/TPM/TPM2_PS_Index/Size1C10103"]);
            Assert.Equal("True", read["/TPM/TPM2_PS_Index/WriteLock1C10103"]);
            // A TPM_RC_HANDLE reply and a missing reply both mean the index is absent; a reply
            // cut short is TPM.cs's own failure.
            Assert.Equal("False", read["/TPM/TPM2_AUX_Index/Exists"]);
            Assert.Equal("False", read["/TPM/TPM2_PPI_Index/Exists"]);
            Assert.Equal(FAILED + "Failed to determine SGX Index exists.", read["/TPM/TPM2_SGX_Index/Exists"]);
            // A 1.2 query on a 2.0 platform
            Assert.StartsWith(FAILED, read["/TPM/Enabled"]);
        }

        [Fact]
        public void Tpm12PlatformAnswersFromItsRecordedResponses()
        {
            var read = AskPaths(Platform("TCPA", 0x00010000,
                Pair("TPM_CAP_VERSION_INFO", GetCap12(0x1A), Rsp12(true, 0x00, 0x30, 1, 2, 0, 0, 0x00, 0x02, 2, (byte)'I', (byte)'N', (byte)'T', (byte)'C', 0, 0)),
                Pair("TPM_PERMANENT_FLAGS ", GetCap12(0x04, 0, 0, 1, 0x08), Rsp12(true, Flags(0x1F, 20, 1, 15))),
                Pair("TPM_STCLEAR_FLAGS ", GetCap12(0x04, 0, 0, 1, 0x09), Rsp12(true, Flags(0x1F, 5))), // the tag of the permanent flags
                Pair("NV_PUBLIC_DATA_FOR_AUX_INDEX_50000002", GetCap12(0x11, 0x50, 0, 0, 2), Rsp12(true, NvDataPublic(0x50000002, 0xA000, 64))),
                Pair("TPM_READ_DATA_AT_AUX_INDEX_50000002", NvRead12(0x50000002, 64), Rsp12(false, new byte[] { 0, 0, 0, 64 }.Concat(new byte[64]).ToArray())),
                Pair("FAILED_TPM_READ_DATA_AT_AUX_INDEX_50000002", NvRead12(0x50000002, 65), Bytes(0x00, 0xC4, 0, 0, 0, 10, 0, 0, 0, 0x11), "00000001"),
                Pair("NV_PUBLIC_DATA_FOR_AUX_INDEX_50000003", GetCap12(0x11, 0x50, 0, 0, 3), Bytes(0x00, 0xC4, 0, 0, 0, 10, 0, 0, 0, 2), BAD_INDEX),
                Pair("NV_PUBLIC_DATA_FOR_LCP_INDEX_50000001", GetCap12(0x11, 0x50, 0, 0, 1), Bytes(0x00, 0xC4, 0, 0, 0, 10, 0, 0, 0, 2), BAD_INDEX)), Paths);

            Assert.Equal("True", read["/TPM/HWDetectedAndEnabledInBios"]);
            Assert.Equal("True", read["/TPM/DriverLoaded"]);
            Assert.Equal("TPM1 is enabled on LPC", read["/TPM/BusType"]);
            Assert.Equal("Intel(INTC)", read["/TPM/Vendor"]);
            Assert.Equal("1", read["/TPM/TpmMajorVersion"]);
            Assert.Equal("2", read["/TPM/TpmMinorVersion"]);
            Assert.Equal("103", read["/TPM/SpecRevision"]); // spec level 2, errata 2
            Assert.Equal("True", read["/TPM/Enabled"]);
            Assert.Equal("True", read["/TPM/NvmLockedEx"]);
            // The size the public data reports equals the size found by probing reads.
            Assert.Equal("64", read["/TPM/AUX_Index/Size"]);
            // AUX3 answers TPM_E_BADINDEX: not valid, so AUX2or3 falls back to AUX2; the same
            // answer for the LCP index fails the size query.
            Assert.Equal("False", read["/TPM/AUX5000003_IndexValid"]);
            Assert.Equal("64", read["/TPM/AUX2or3_Index/Size"]);
            Assert.Equal(FAILED + "Unable to extract LCP Index information from TPM.", read["/TPM/LCP_Index/Size"]);
            // Flags under a wrong structure tag: TPM.cs rewraps only library errors, so the
            // validator's DetectionException comes through as it is.
            Assert.StartsWith("DetectionException: ", read["/TPM/Activated"]);
            // A 2.0 query on a 1.2 platform
            Assert.StartsWith(FAILED, read["/TPM/TPM_2/SpecDayMonth"]);

            // An LCP index whose public data reports 70 bytes where 54 can be read, under the
            // global lock, on a TPM whose NV is not locked
            var lcp = new byte[54];
            lcp[0] = 2;     // major version
            lcp[3] = 1;     // policy type
            read = AskPaths(Platform("TCPA", 0x00010000,
                Pair("TPM_CAP_VERSION_INFO", GetCap12(0x1A), Rsp12(true, 0x00, 0x30, 1, 2, 0, 0, 0x00, 0x02, 2, (byte)'I', (byte)'N', (byte)'T', (byte)'C', 0, 0)),
                Pair("TPM_PERMANENT_FLAGS ", GetCap12(0x04, 0, 0, 1, 0x08), Rsp12(true, Flags(0x1F, 20, 1))),
                Pair("TPM_STCLEAR_FLAGS ", GetCap12(0x04, 0, 0, 1, 0x09), Rsp12(true, Flags(0x20, 5, 4))),
                Pair("NV_PUBLIC_DATA_FOR_LCP_INDEX_50000001", GetCap12(0x11, 0x50, 0, 0, 1), Rsp12(true, NvDataPublic(0x50000001, 0x8000, 70))),
                Pair("TPM_READ_DATA_AT_LCP_INDEX_50000001", NvRead12(0x50000001, 54), Rsp12(false, new byte[] { 0, 0, 0, 54 }.Concat(lcp).ToArray())),
                Pair("FAILED_TPM_READ_DATA_AT_LCP_INDEX_50000001", NvRead12(0x50000001, 55), Bytes(0x00, 0xC4, 0, 0, 0, 10, 0, 0, 0, 0x11), "00000001")),
                "/TPM/NvmLockedEx", "/TPM/LCP_Index/Size", "/TPM/LCP_Policy/Type", "/TPM/LCP_Index/WriteProtected");
            Assert.Equal("False", read["/TPM/NvmLockedEx"]);
            Assert.Equal(FAILED + "Incorrect size for LCP index.", read["/TPM/LCP_Index/Size"]);
            // The policy is read at the size that probing finds.
            Assert.Equal("1", read["/TPM/LCP_Policy/Type"]);
            Assert.Equal("False", read["/TPM/LCP_Index/WriteProtected"]);
        }

        #region simulation file

        /// <summary>
        /// A TPM 2.0 with its capabilities, the PS index 1C10103, an AUX index that answers
        /// TPM_RC_HANDLE, an SGX index whose reply is cut short and no reply for the PPI index
        /// </summary>
        internal static string[] Tpm20Pairs()
        {
            var properties = new uint[]
            {
                0x322E3000, 0, 138, 45, 2016, 0x494E5443, 0, 0, 0, 0, 0, 0x000B0000, 0x00000001,
            };
            var capReply = Bytes(0x01, 0, 0, 0, 6).Concat(Be((uint)properties.Length))
                .Concat(properties.SelectMany((v, i) => Be(0x100u + (uint)i).Concat(Be(v)))).ToArray();
            return new[]
            {
                Pair("TPM20_GET_CAP_ALL", Bytes(0x80, 0x01, 0, 0, 0, 0x16, 0, 0, 0x01, 0x7A, 0, 0, 0, 6, 0, 0, 0x01, 0, 0, 0, 0, 0x3F), Rsp20(capReply)),
                Pair("TPM20_NV_READ_PUBLIC_PS_1C10103", NvReadPublic20(0x01C10103), Rsp20(NvPublic20(0x01C10103, 0x00040802, 70))),
                Pair("TPM20_NV_READ_PUBLIC_AUX", NvReadPublic20(0x01800003), Bytes(0x80, 0x01, 0, 0, 0, 10, 0, 0, 0x01, 0x8B), "18B"),
                Pair("TPM20_NV_READ_PUBLIC_SGX", NvReadPublic20(0x01800004), Bytes(0x80, 0x01, 0, 0, 0, 10, 0, 0)),
            };
        }

        /// <summary>
        /// A platform with one TPM ACPI table (TCPA or TPM2), the vendor ID 8086 at FED40F00, the
        /// TXT status register at FED30800 and the given TPMData elements; the MCFG table and one
        /// PCI device keep PCI config space off the hardware path.
        /// </summary>
        private static string Platform(string acpiTable, uint txtStatus, params string[] pairs)
        {
            return @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<AcpiTables>" + TpmAcpiTable(acpiTable) + McfgTable + @"
	</AcpiTables>
	<PciConfig>" + LpcBridge + @"
	</PciConfig>
	<ChipsetMMIORegisters>
		<Mmio_32 Address=""FED40F00"" Value=""15D18086"" Name=""TPM hardware Vendor ID"" />
		<Mmio_32 Address=""FED30800"" Value=""" + txtStatus.ToString("X") + @""" Name=""TXT_STS_FTIF"" />
	</ChipsetMMIORegisters>
	<TPMCommandResponsePairs>
" + string.Concat(pairs) + @"	</TPMCommandResponsePairs>
</PlatformDumpContainer>";
        }

        /// <summary>
        /// A TPM ACPI table (TCPA or TPM2), a 36-byte header only, inside AcpiTables
        /// </summary>
        internal static string TpmAcpiTable(string acpiTable)
        {
            var table = Encoding.ASCII.GetBytes(acpiTable).Concat(Bytes(36, 0, 0, 0)).Concat(new byte[28]).ToArray();
            return @"
		<AcpiTable TableName=""" + acpiTable + @""">
			<Data numBytes=""36"">" + Hex(table) + @"</Data>
		</AcpiTable>";
        }

        /// <summary>
        /// One recorded command and response, as TPMData writes it
        /// </summary>
        internal static string Pair(string cmdType, byte[] cmd, byte[] rsp, string success = OK)
        {
            return "\t\t<TPMData CmdType=\"" + cmdType + "\" Success=\"" + success + "\">\n" +
                   "\t\t\t<CmdBuff>" + Hex(cmd) + "</CmdBuff>\n" +
                   "\t\t\t<RspBuff>" + Hex(rsp) + "</RspBuff>\n" +
                   "\t\t</TPMData>\n";
        }

        #endregion

        #region TPM commands and responses

        internal static byte[] Bytes(params int[] values)
        {
            return values.Select(v => (byte)v).ToArray();
        }

        internal static byte[] Be(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// TPM_GetCapability: TPM_TAG_RQU_COMMAND, paramSize, TPM_ORD_GetCapability, capArea, subCap
        /// </summary>
        internal static byte[] GetCap12(byte capArea, params byte[] subCap)
        {
            var body = Be(0x65).Concat(Be(capArea)).Concat(Be((uint)subCap.Length)).Concat(subCap).ToArray();
            return Bytes(0x00, 0xC1).Concat(Be((uint)body.Length + 6)).Concat(body).ToArray();
        }

        /// <summary>
        /// TPM_NV_ReadValue of size bytes from offset 0
        /// </summary>
        internal static byte[] NvRead12(uint index, uint size)
        {
            return Bytes(0x00, 0xC1, 0, 0, 0, 22, 0, 0, 0, 0xCF).Concat(Be(index)).Concat(Be(0)).Concat(Be(size)).ToArray();
        }

        /// <summary>
        /// A successful TPM 1.2 reply: TPM_TAG_RSP_COMMAND, paramSize, TPM_SUCCESS, then (for
        /// TPM_GetCapability) respSize and the payload
        /// </summary>
        internal static byte[] Rsp12(bool withRespSize, params byte[] payload)
        {
            var body = withRespSize ? Be((uint)payload.Length).Concat(payload).ToArray() : payload;
            return Bytes(0x00, 0xC4).Concat(Be((uint)body.Length + 10)).Concat(Be(0)).Concat(body).ToArray();
        }

        /// <summary>
        /// A flags structure: its tag, then count one-byte booleans with the given ones set
        /// </summary>
        internal static byte[] Flags(ushort tag, int count, params int[] set)
        {
            return new[] { (byte)(tag >> 8), (byte)tag }.Concat(Enumerable.Range(0, count).Select(i => (byte)(set.Contains(i) ? 1 : 0))).ToArray();
        }

        /// <summary>
        /// TPM_NV_DATA_PUBLIC with 3-byte PCR selections, the attributes and dataSize given, and
        /// bReadSTClear, bWriteSTClear and bWriteDefine clear
        /// </summary>
        internal static byte[] NvDataPublic(uint index, uint attributes, uint dataSize)
        {
            var pcrInfoShort = Bytes(0, 3, 0, 0, 0, 0x1F).Concat(new byte[20]).ToArray();
            return Bytes(0x00, 0x18).Concat(Be(index)).Concat(pcrInfoShort).Concat(pcrInfoShort)
                .Concat(Bytes(0x00, 0x17)).Concat(Be(attributes)).Concat(Bytes(0, 0, 0)).Concat(Be(dataSize)).ToArray();
        }

        /// <summary>
        /// TPM2_NV_ReadPublic: TPM_ST_NO_SESSIONS, commandSize 14, TPM_CC_NV_ReadPublic, nvIndex
        /// </summary>
        private static byte[] NvReadPublic20(uint index)
        {
            return Bytes(0x80, 0x01, 0, 0, 0, 14, 0, 0, 0x01, 0x69).Concat(Be(index)).ToArray();
        }

        /// <summary>
        /// A successful TPM 2.0 reply: TPM_ST_NO_SESSIONS, responseSize, TPM_RC_SUCCESS, parameters
        /// </summary>
        private static byte[] Rsp20(byte[] parameters)
        {
            return Bytes(0x80, 0x01).Concat(Be((uint)parameters.Length + 10)).Concat(Be(0)).Concat(parameters).ToArray();
        }

        /// <summary>
        /// TPM2B_NV_PUBLIC (SHA-256 name algorithm, a 32-byte policy) followed by a TPM2B_NAME
        /// </summary>
        private static byte[] NvPublic20(uint index, uint attributes, ushort dataSize)
        {
            var nvPublic = Be(index).Concat(Bytes(0x00, 0x0B)).Concat(Be(attributes)).Concat(Bytes(0, 32)).Concat(new byte[32])
                .Concat(Bytes(dataSize >> 8, dataSize & 0xFF)).ToArray();
            return Bytes(0, nvPublic.Length).Concat(nvPublic).Concat(Bytes(0, 34, 0x00, 0x0B)).Concat(new byte[32]).ToArray();
        }

        #endregion
    }
}

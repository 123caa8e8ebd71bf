using System;
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection;
using Intel.PVT.Detection.TpmModel;
using TpmLib;
using TpmLib.TddlAccess;
using TpmLib.TpmObjModel;
using Xunit;

namespace Intel.PVT.Tests
{
    /// <summary>
    /// TPM 1.2 and 2.0 values read through DetectionEngine.TpmCmdRsp from command/response pairs
    /// recorded the way a simulation file holds them. Commands are written out per the TCG
    /// formats, so a replay only matches when the library sends the same bytes.
    /// </summary>
    [Collection("DetectionEngine")]
    public class TpmTests
    {
        private const string OK = "00000000"; // TDDL_E_SUCCESS as the dump records it

        [Fact]
        public void Tpm12VersionFlagsAndNvIndexComeFromRecordedPairs()
        {
            Replay(
                Pair("TPM_CAP_VERSION_INFO", GetCap12(0x1A), Rsp12(true, 0x00, 0x30, 1, 2, 0, 0, 0x00, 0x02, 2, (byte)'I', (byte)'N', (byte)'T', (byte)'C', 0, 0)),
                Pair("TPM_PERMANENT_FLAGS ", GetCap12(0x04, 0, 0, 1, 0x08), Rsp12(true, Flags(0x1F, 20, 1, 15))),
                Pair("TPM_STCLEAR_FLAGS ", GetCap12(0x04, 0, 0, 1, 0x09), Rsp12(true, Flags(0x20, 5, 4))),
                Pair("NV_PUBLIC_DATA_FOR_AUX_INDEX_50000002", GetCap12(0x11, 0x50, 0, 0, 2), Rsp12(true, NvDataPublic(0x50000002, 0xA000, 64))),
                Pair("TPM_READ_DATA_AT_AUX_INDEX_50000002", NvRead12(0x50000002, 64), Rsp12(false, new byte[] { 0, 0, 0, 64 }.Concat(new byte[64]).ToArray())),
                Pair("FAILED_TPM_READ_DATA_AT_AUX_INDEX_50000002", NvRead12(0x50000002, 65), Bytes(0x00, 0xC4, 0, 0, 0, 10, 0, 0, 0, 0x11), "00000001"));

            TpmInfo.Flush();
            ITpmInfo info = TpmInfo.Instance;
            Assert.Equal(1, info.Version.VerMajor);
            Assert.Equal(2, info.Version.VerMinor);
            Assert.Equal(Tpm12Response.TpmRev103, info.Version.SpecRevision);
            Assert.Equal("Intel(INTC)", info.Version.VendorFullName);
            Assert.True(info.PermanentFlags.NvLocked);
            Assert.True(info.PermanentFlags.Ownership);
            Assert.False(info.PermanentFlags.DisableFlag);
            Assert.True(info.StClearFlags.GlobalLock);
            Assert.False(info.StClearFlags.Deactivated);

            // The size the public data reports, and the size found by probing reads through submit.
            var aux = info.GetAuxIndex(0x50000002);
            Assert.Equal(64u, aux.IndexSizeRead);
            Assert.Equal(64u, aux.IndexSizeCalc);
            Assert.True(aux.PublicData.Permissions.TpmNvPerGloballock);
            Assert.False(aux.PublicData.WriteDefine);
            Assert.True(aux.IsIndexLocked(info.PermanentFlags.NvLocked, info.StClearFlags.GlobalLock));
            Assert.False(aux.IsIndexLocked(true, false));
        }

        [Fact]
        public void Tpm12FailuresReachTheCheckAsTheExceptionsItCatches()
        {
            Replay(
                Pair("TPM_CAP_VERSION_INFO", GetCap12(0x1A), Rsp12(true, 0x00, 0x31, 1, 2, 0, 0, 0x00, 0x02, 2, 0, 0, 0, 0, 0, 0)),
                Pair("NV_PUBLIC_DATA_FOR_AUX_INDEX_50000003", GetCap12(0x11, 0x50, 0, 0, 3), Bytes(0x00, 0xC4, 0, 0, 0, 10, 0, 0, 0, 2), TPM_RESULT.TPM_E_BADINDEX.ToString("X")));

            TpmInfo.Flush();
            Assert.Throws<DetectionException>(() => TpmInfo.Instance.Version); // wrong structure tag
            var badIndex = Assert.Throws<TpmLibException>(() => TpmInfo.Instance.GetAuxIndex(0x50000003));
            Assert.Equal((uint)TPM_RESULT.TPM_E_BADINDEX, badIndex.ErrorCode);
            Assert.Throws<TpmLibException>(() => TpmInfo.Instance.StClearFlags); // not recorded

            // On the hardware path the TDDL stand-in has no TPM to send to.
            TPMFactory.Reset();
            DetectionEngine.TpmCmdRsp = TPMFactory.GetTpmCmdRsp();
            TpmInfo.Flush();
            Assert.Throws<TpmLibException>(() => TpmInfo.Instance.Version);
            TPMFactory.Reset();
        }

        [Fact]
        public void Tpm20VersionAndNvReadPublicComeFromRecordedPairs()
        {
            var properties = new uint[]
            {
                0x322E3000, 0, 138, 45, 2016, 0x494E5443, 0, 0, 0, 0, 0, 0x000B0000, 0x00000001,
            };
            var capReply = Bytes(0x01, 0, 0, 0, 6).Concat(Be((uint)properties.Length))
                .Concat(properties.SelectMany((v, i) => Be(0x100u + (uint)i).Concat(Be(v)))).ToArray();
            Replay(
                Pair("TPM20_GET_CAP_ALL", Bytes(0x80, 0x01, 0, 0, 0, 0x16, 0, 0, 0x01, 0x7A, 0, 0, 0, 6, 0, 0, 0x01, 0, 0, 0, 0, 0x3F), Rsp20(capReply)),
                Pair("TPM20_NV_READ_PUBLIC_PS_1C10103", NvReadPublic20(0x01C10103), Rsp20(NvPublic20(0x01C10103, 0x00040802, 70))));

            Tpm20Info.Flush();
            var version = Tpm20Info.Instance.Version;
            Assert.Equal(2, version.VerMajor);
            Assert.Equal(0, version.VerMinor);
            Assert.Equal(138, version.SpecRevision);
            Assert.Equal("14 February", version.SpecDayMonth);
            Assert.Equal("Intel(INTC)", version.VendorFullName);
            Assert.Equal(0x000B000000000001UL, version.FirmwareVersion);

            var ps = Tpm20Info.Instance.TPM20NVReadResponsePS1C10103;
            Assert.True(ps.PSIndexExists);
            Assert.Equal(0x000Bu, ps.PSIndexHashAlgorithm); // TPM_ALG_SHA256
            Assert.Equal(70u, ps.PSIndexSize);
            Assert.Equal(0x00040802UL, ps.PSIndexAttributes);
            Assert.True(ps.PSIndexWriteLock);
        }

        [Fact]
        public void Tpm20ErrorReplyMeansAbsentAndAMalformedOneFails()
        {
            Replay(
                Pair("TPM20_NV_READ_PUBLIC_AUX", NvReadPublic20(0x01800003), Bytes(0x80, 0x01, 0, 0, 0, 10, 0, 0, 0x01, 0x8B), "18B"),
                Pair("TPM20_NV_READ_PUBLIC_SGX", NvReadPublic20(0x01800004), Bytes(0x80, 0x01, 0, 0, 0, 10, 0, 0)));

            Tpm20Info.Flush();
            Assert.False(Tpm20Info.Instance.TPM20NVReadResponseAUX.AuxIndexExists); // TPM_RC_HANDLE
            Assert.Throws<TestFailureException>(() => Tpm20Info.Instance.TPM20NVReadResponseSGX);
            // No recorded reply: the null response is what TPM.cs reads as "index absent".
            Assert.Throws<ArgumentNullException>(() => Tpm20Info.Instance.TPM20NVReadResponsePPI);
        }

        private static void Replay(params TPMData[] pairs)
        {
            TPMFactory.Reset();
            DetectionEngine.TpmCmdRsp = TPMFactory.GetTpmCmdRsp(pairs.ToList());
        }

        private static TPMData Pair(string cmdType, byte[] cmd, byte[] rsp, string success = OK)
        {
            return new TPMData(cmdType, new TableData(cmd), new TableData(rsp), success);
        }

        private static byte[] Bytes(params int[] values)
        {
            return values.Select(v => (byte)v).ToArray();
        }

        private static byte[] Be(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// TPM_GetCapability: TPM_TAG_RQU_COMMAND, paramSize, TPM_ORD_GetCapability, capArea, subCap
        /// </summary>
        private static byte[] GetCap12(byte capArea, params byte[] subCap)
        {
            var body = Be(0x65).Concat(Be(capArea)).Concat(Be((uint)subCap.Length)).Concat(subCap).ToArray();
            return Bytes(0x00, 0xC1).Concat(Be((uint)body.Length + 6)).Concat(body).ToArray();
        }

        /// <summary>
        /// TPM_NV_ReadValue of size bytes from offset 0
        /// </summary>
        private static byte[] NvRead12(uint index, uint size)
        {
            return Bytes(0x00, 0xC1, 0, 0, 0, 22, 0, 0, 0, 0xCF).Concat(Be(index)).Concat(Be(0)).Concat(Be(size)).ToArray();
        }

        /// <summary>
        /// A successful TPM 1.2 reply: TPM_TAG_RSP_COMMAND, paramSize, TPM_SUCCESS, then (for
        /// TPM_GetCapability) respSize and the payload
        /// </summary>
        private static byte[] Rsp12(bool withRespSize, params byte[] payload)
        {
            var body = withRespSize ? Be((uint)payload.Length).Concat(payload).ToArray() : payload;
            return Bytes(0x00, 0xC4).Concat(Be((uint)body.Length + 10)).Concat(Be(0)).Concat(body).ToArray();
        }

        /// <summary>
        /// A flags structure: its tag, then count one-byte booleans with the given ones set
        /// </summary>
        private static byte[] Flags(ushort tag, int count, params int[] set)
        {
            return new[] { (byte)(tag >> 8), (byte)tag }.Concat(Enumerable.Range(0, count).Select(i => (byte)(set.Contains(i) ? 1 : 0))).ToArray();
        }

        /// <summary>
        /// TPM_NV_DATA_PUBLIC with 3-byte PCR selections, the attributes and dataSize given, and
        /// bReadSTClear, bWriteSTClear and bWriteDefine clear
        /// </summary>
        private static byte[] NvDataPublic(uint index, uint attributes, uint dataSize)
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
    }
}

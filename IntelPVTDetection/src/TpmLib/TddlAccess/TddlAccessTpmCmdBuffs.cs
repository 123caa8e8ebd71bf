/*
 * Command templates the TPM library sends, byte for byte as the TCG specifications lay them out
 * (big-endian). TPM 1.2 (TPM Main Part 3): tag TPM_TAG_RQU_COMMAND (00 C1), paramSize, ordinal,
 * then the parameters. TPM 2.0 (TPM 2.0 Library Part 3): tag TPM_ST_NO_SESSIONS (80 01),
 * commandSize, commandCode, then the handles and parameters. The TPM 1.2 NV templates carry a
 * zero index, offset or size where the object model patches a copy (TpmLibUtils.SetBufValueUint
 * at the offsets TpmNvIndex and TpmNvPublicData name). Simulation files replay a command by exact
 * byte match, so a recording made with these templates only replays with the same templates.
 */
namespace TpmLib.TddlAccess
{
    public static class TddlAccessTpmCmdBuffs
    {
        #region TPM 1.2

        /// <summary>
        /// TPM_GetCapability(TPM_CAP_FLAG, TPM_CAP_FLAG_PERMANENT): answers TPM_PERMANENT_FLAGS
        /// </summary>
        public static readonly byte[] TPMCapPerm =
        {
            0x00, 0xC1,             // TPM_TAG_RQU_COMMAND
            0x00, 0x00, 0x00, 0x16, // paramSize 22
            0x00, 0x00, 0x00, 0x65, // TPM_ORD_GetCapability
            0x00, 0x00, 0x00, 0x04, // capArea TPM_CAP_FLAG
            0x00, 0x00, 0x00, 0x04, // subCapSize
            0x00, 0x00, 0x01, 0x08, // subCap TPM_CAP_FLAG_PERMANENT
        };

        /// <summary>
        /// TPM_GetCapability(TPM_CAP_FLAG, TPM_CAP_FLAG_VOLATILE): answers TPM_STCLEAR_FLAGS
        /// </summary>
        public static readonly byte[] TPMCapVol =
        {
            0x00, 0xC1,             // TPM_TAG_RQU_COMMAND
            0x00, 0x00, 0x00, 0x16, // paramSize 22
            0x00, 0x00, 0x00, 0x65, // TPM_ORD_GetCapability
            0x00, 0x00, 0x00, 0x04, // capArea TPM_CAP_FLAG
            0x00, 0x00, 0x00, 0x04, // subCapSize
            0x00, 0x00, 0x01, 0x09, // subCap TPM_CAP_FLAG_VOLATILE
        };

        /// <summary>
        /// TPM_GetCapability(TPM_CAP_VERSION_VAL): answers TPM_CAP_VERSION_INFO
        /// </summary>
        public static readonly byte[] TPMCapVersionVal =
        {
            0x00, 0xC1,             // TPM_TAG_RQU_COMMAND
            0x00, 0x00, 0x00, 0x12, // paramSize 18
            0x00, 0x00, 0x00, 0x65, // TPM_ORD_GetCapability
            0x00, 0x00, 0x00, 0x1A, // capArea TPM_CAP_VERSION_VAL
            0x00, 0x00, 0x00, 0x00, // subCapSize 0
        };

        /// <summary>
        /// TPM_GetCapability(TPM_CAP_NV_INDEX, index): answers the index's TPM_NV_DATA_PUBLIC.
        /// The index goes at offset 18.
        /// </summary>
        public static readonly byte[] TPMCapGetNvindex =
        {
            0x00, 0xC1,             // TPM_TAG_RQU_COMMAND
            0x00, 0x00, 0x00, 0x16, // paramSize 22
            0x00, 0x00, 0x00, 0x65, // TPM_ORD_GetCapability
            0x00, 0x00, 0x00, 0x11, // capArea TPM_CAP_NV_INDEX
            0x00, 0x00, 0x00, 0x04, // subCapSize
            0x00, 0x00, 0x00, 0x00, // subCap: the NV index
        };

        /// <summary>
        /// TPM_NV_ReadValue without authorization: reads dataSize bytes from offset of nvIndex.
        /// The index goes at offset 10, the offset at 14 and the size at 18. The template reads
        /// one byte at offset 0, the probe the size search moves through the index.
        /// </summary>
        public static readonly byte[] TPMNvReadCmd =
        {
            0x00, 0xC1,             // TPM_TAG_RQU_COMMAND
            0x00, 0x00, 0x00, 0x16, // paramSize 22
            0x00, 0x00, 0x00, 0xCF, // TPM_ORD_NV_ReadValue
            0x00, 0x00, 0x00, 0x00, // nvIndex
            0x00, 0x00, 0x00, 0x00, // offset
            0x00, 0x00, 0x00, 0x01, // dataSize
        };

        #endregion

        #region TPM 2.0

        /// <summary>
        /// TPM2_GetCapability(TPM_CAP_TPM_PROPERTIES, TPM_PT_FIXED, 63): the fixed properties from
        /// TPM_PT_FAMILY_INDICATOR on, one TPMS_TAGGED_PROPERTY (8 bytes) each, so the version,
        /// level, revision, date, manufacturer and firmware values sit at fixed reply offsets. 63
        /// properties make a 523-byte reply, which fits the reply buffer of the TPM 2.0 simulator
        /// client.
        /// </summary>
        public static readonly byte[] Tpm20GetCapabilitiesAll =
        {
            0x80, 0x01,             // TPM_ST_NO_SESSIONS
            0x00, 0x00, 0x00, 0x16, // commandSize 22
            0x00, 0x00, 0x01, 0x7A, // TPM_CC_GetCapability
            0x00, 0x00, 0x00, 0x06, // capability TPM_CAP_TPM_PROPERTIES
            0x00, 0x00, 0x01, 0x00, // property TPM_PT_FIXED
            0x00, 0x00, 0x00, 0x3F, // propertyCount 63
        };

        /// <summary>
        /// Size of Tpm20GetCapabilitiesAll, big-endian, as the TPM 2.0 simulator protocol sends it
        /// </summary>
        public static readonly byte[] Tpm20GetCapCommandSize = { 0x00, 0x00, 0x00, 0x16 };

        /// <summary>
        /// Size of a TPM2_NV_ReadPublic command, big-endian, as the TPM 2.0 simulator protocol
        /// sends it
        /// </summary>
        public static readonly byte[] Tpm20Get_NVReadPublicCommandSize = { 0x00, 0x00, 0x00, 0x0E };

        /// <summary>
        /// TPM2_NV_ReadPublic of the Intel TXT AUX index, 0x01800003
        /// </summary>
        public static readonly byte[] TPM2_NV_ReadPublicAUX_Cmd = MakeNvReadPublic(0x01800003);

        /// <summary>
        /// TPM2_NV_ReadPublic of the Intel TXT PS (platform supplier policy) index, 0x01800001
        /// </summary>
        public static readonly byte[] TPM2_NV_ReadPublicPS_Cmd = MakeNvReadPublic(0x01800001);

        /// <summary>
        /// TPM2_NV_ReadPublic of the SGX index, 0x01800004
        /// </summary>
        public static readonly byte[] TPM2_NV_ReadPublicSGX_Cmd = MakeNvReadPublic(0x01800004);

        /// <summary>
        /// TPM2_NV_ReadPublic of the PPI index, 0x01800005 (the same numbering as the
        /// 0x01C10105 index of the newer set)
        /// </summary>
        public static readonly byte[] TPM2_NV_ReadPublicPPI_Cmd = MakeNvReadPublic(0x01800005);

        /// <summary>
        /// TPM2_NV_ReadPublic of the AUX index of the newer set, 0x01C10102
        /// </summary>
        public static readonly byte[] TPM2_NV_ReadPublicAUX_1C10102_Cmd = MakeNvReadPublic(0x01C10102);

        /// <summary>
        /// TPM2_NV_ReadPublic of the PS index of the newer set, 0x01C10103
        /// </summary>
        public static readonly byte[] TPM2_NV_ReadPublicPS_1C10103_Cmd = MakeNvReadPublic(0x01C10103);

        /// <summary>
        /// TPM2_NV_ReadPublic of the SGX index of the newer set, 0x01C10104
        /// </summary>
        public static readonly byte[] TPM2_NV_ReadPublicSGX_1C10104_Cmd = MakeNvReadPublic(0x01C10104);

        /// <summary>
        /// TPM2_NV_ReadPublic of the PPI index of the newer set, 0x01C10105
        /// </summary>
        public static readonly byte[] TPM2_NV_ReadPublicPPI_1C10105_Cmd = MakeNvReadPublic(0x01C10105);

        // The same commands under the names the platform dump records them with. The TPM checks
        // replay a recording with the TPM2_ names, so both names hold the same bytes.
        public static readonly byte[] _tpm20_NV_ReadPublicAUX_Cmd = TPM2_NV_ReadPublicAUX_Cmd;
        public static readonly byte[] _tpm20_NV_ReadPublicPS_Cmd = TPM2_NV_ReadPublicPS_Cmd;
        public static readonly byte[] _tpm20_NV_ReadPublicSGX_Cmd = TPM2_NV_ReadPublicSGX_Cmd;
        public static readonly byte[] _tpm20_NV_ReadPublicPPI_Cmd = TPM2_NV_ReadPublicPPI_Cmd;
        public static readonly byte[] _tpm20_NV_ReadPublicAUX_1C10102_Cmd = TPM2_NV_ReadPublicAUX_1C10102_Cmd;
        public static readonly byte[] _tpm20_NV_ReadPublicPS_1C10103_Cmd = TPM2_NV_ReadPublicPS_1C10103_Cmd;
        public static readonly byte[] _tpm20_NV_ReadPublicSGX_1C10104_Cmd = TPM2_NV_ReadPublicSGX_1C10104_Cmd;
        public static readonly byte[] _tpm20_NV_ReadPublicPPI_1C10105_Cmd = TPM2_NV_ReadPublicPPI_1C10105_Cmd;

        /// <summary>
        /// TPM2_NV_ReadPublic(nvIndex): tag, commandSize 14, TPM_CC_NV_ReadPublic, the index handle
        /// </summary>
        private static byte[] MakeNvReadPublic(uint nvIndex)
        {
            return new byte[]
            {
                0x80, 0x01,             // TPM_ST_NO_SESSIONS
                0x00, 0x00, 0x00, 0x0E, // commandSize 14
                0x00, 0x00, 0x01, 0x69, // TPM_CC_NV_ReadPublic
                (byte)(nvIndex >> 24), (byte)(nvIndex >> 16), (byte)(nvIndex >> 8), (byte)nvIndex,
            };
        }

        #endregion
    }
}

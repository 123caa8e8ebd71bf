/*
 * Builds, once per process, a list of command and reply records from the chip. It picks the query
 * set by the detected chip type and, for real hardware, first checks readiness: an ACPI table, the
 * chip object and a vendor-ID register that does not read as all ones. It then sends each fixed
 * query through DetectionEngine.TpmCmdRsp and wraps the request, reply and hex result code in
 * TPMData entries. The list is cached in a static field that the constructor can also preset, so
 * GetTpmCmdRspList returns whichever value got there first. Errors are logged and end collection
 * early, so a partial list may come back, while null means no chip was found or readiness failed.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Driver.DriverLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using TpmLib;
using TpmLib.TddlAccess;
using TpmLib.TpmObjModel;
using TpmModel = Intel.PVT.Detection.TpmModel;

namespace PlatformDump
{
    public class TpmCmdRspListFactory
    {
        /// <summary>
        /// These are the NV storage indices queried by the TPM1 path, and each shows up in hex in
        /// the record names; for example, 0x50000002 gives TPM_READ_DATA_AT_AUX_INDEX_50000002.
        /// </summary>
        private const uint NVINDEX_LCP_DEF = 0x50000001;
        private const uint NVINDEX_TXT_AUX2 = 0x50000002;
        private const uint NVINDEX_TXT_AUX3 = 0x50000003;
        public const uint NVINDEX_SGX = 0x50000004;
        /// <summary>
        /// This is the byte position in the TPMCapGetNvindex command where GetNvPublicData writes
        /// the 32-bit index before the command is sent.
        /// </summary>
        internal const uint NVGETCAPS_INDEX_OFFSET = 18; // bytes
        /// <summary>
        /// IsValidVendorId reads the sum of these two values, 0xFED40000 + 0xF00 = 0xFED40F00.
        /// </summary>
        private const ulong REGOFFSET_TPM_DECODE_AREA = 0xFED40000;
        private const uint REGOFFSET_TPM_DID_VID_0 = 0xF00;
        private const int TPM_CONST_HW_DID_NOT_PRESENT = 0xFFFF;
        /// <summary>
        /// Only the low 16 bits of that register are kept, and if all of them are set (0xFFFF) the
        /// vendor ID counts as absent.
        /// </summary>
        private const uint TPM_REG_MASK_VID = 0x0000FFFF;
        /// <summary>
        /// This cache is shared by every instance and by the static getter, so each constructor
        /// call overwrites it, even with null.
        /// </summary>
        private static List<TPMData> _tpmDataList;

        /// <summary>
        /// Presetting the cache lets a caller supply the list, so the static getter skips
        /// collection altogether.
        /// </summary>
        public TpmCmdRspListFactory(List<TPMData> tpmList)
        {
            _tpmDataList = tpmList;
        }

        public static List<TPMData> GetTpmCmdRspList()
        {
            // Collection runs only while the cache is null. A null result is stored as well, so a
            // machine with no chip or failed readiness is queried again on every call, whereas an
            // empty or partial list stays cached.
            return _tpmDataList ?? (_tpmDataList = CollectCmdRspPairs());
        }

        private static List<TPMData> CollectCmdRspPairs()
        {
            // The list starts empty, so an exception, or a chip type that matches no branch,
            // yields an empty list rather than null.
            var p_tpmData = new List<TPMData>();

            try
            {
                // Tpm1 uses the older command buffers, while Tpm2 and PTT share the newer command
                // set and its reply parsing.
                if (TPM.Instance.TpmType == TPM.TpmPresentAndType.TPM1)
                {
                    p_tpmData = BuildTpm1CmdRspList();
                }
                else if (TPM.Instance.TpmType == TPM.TpmPresentAndType.TPM2 || TPM.Instance.TpmType == TPM.TpmPresentAndType.PTT)
                {
                    p_tpmData = BuildTpm2CmdRspList();
                }
                else if (TPM.Instance.TpmType == TPM.TpmPresentAndType.NoTPM)
                {
                    Logger.Write("No Tpm present on the system");
                    // Null here, unlike an empty list, marks that no chip was found.
                    p_tpmData = null;
                }
            }
            catch (Exception e)
            {
                // Any failure during type detection or list building is logged with priority 1
                // under the TPM_DATA_DUMP category and then swallowed.
                Logger.Write("Failure message:" + e.Message, "TPM_DATA_DUMP", 1);
            }
            return p_tpmData;
        }

        /// <summary>
        /// Build the TPM2 command response pair list
        /// | CMD              |RESP                                         |
        /// -----------------------------------------------------------
        /// |TPM20_GET_CAP_ALL   | Response pair for TPM20_GET_CAP_ALL       |
        ///  .                   .
        ///  .                   .
        ///  .                   .
        /// |NV Read Public Cmd  | Response pair for NV read public command |
        /// </summary>
        /// <returns>Response pair list</returns>
        private static List<TPMData> BuildTpm2CmdRspList()
        {
            var tpmData = new List<TPMData>();

            //Check basic setup for TPM Hardware
            if (DetectionEngine.TpmCmdRsp is TpmHw && !IsBasicTpm2SetupDone())
            {
                // Readiness is checked only when the channel is real hardware, and a simulated
                // channel is queried directly. A failed check returns null, which the getter does
                // not keep.
                return null;
            }

            try
            {
                // Each query sends a fixed buffer with its size and records the name, the sent
                // bytes, the reply and the reply's return code in hex (a code of 0 is stored as
                // "0"). All queries share one try block, so the first exception skips every later
                // query.
                byte[] rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20GetCapCommandSize, TddlAccessTpmCmdBuffs.Tpm20GetCapabilitiesAll);
                tpmData.Add(new TPMData("TPM20_GET_CAP_ALL", new TableData(TddlAccessTpmCmdBuffs.Tpm20GetCapabilitiesAll), new TableData(rsp), TpmModel.Tpm20Response.ReturnCode(rsp).ToString("X")));

                // The NV read-public queries all use one command size and differ only in the
                // buffer, which selects the storage area.
                rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicAUX_Cmd);
                tpmData.Add(new TPMData("TPM20_NV_READ_PUBLIC_AUX", new TableData(TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicAUX_Cmd), new TableData(rsp), TpmModel.Tpm20Response.ReturnCode(rsp).ToString("X")));

                rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicPS_Cmd);
                tpmData.Add(new TPMData("TPM20_NV_READ_PUBLIC_PS", new TableData(TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicPS_Cmd), new TableData(rsp), TpmModel.Tpm20Response.ReturnCode(rsp).ToString("X")));

                rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicSGX_Cmd);
                tpmData.Add(new TPMData("TPM20_NV_READ_PUBLIC_SGX", new TableData(TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicSGX_Cmd), new TableData(rsp), TpmModel.Tpm20Response.ReturnCode(rsp).ToString("X")));

                rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicPPI_Cmd);
                tpmData.Add(new TPMData("TPM20_NV_READ_PUBLIC_PPI", new TableData(TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicPPI_Cmd), new TableData(rsp), TpmModel.Tpm20Response.ReturnCode(rsp).ToString("X")));

                // A second group of four buffers follows in the same AUX, PS, SGX and PPI order,
                // each recorded under its own name.
                rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicAUX_1C10102_Cmd);
                tpmData.Add(new TPMData("TPM20_NV_READ_PUBLIC_AUX_1C10102", new TableData(TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicAUX_1C10102_Cmd), new TableData(rsp), TpmModel.Tpm20Response.ReturnCode(rsp).ToString("X")));

                rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicPS_1C10103_Cmd);
                tpmData.Add(new TPMData("TPM20_NV_READ_PUBLIC_PS_1C10103", new TableData(TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicPS_1C10103_Cmd), new TableData(rsp), TpmModel.Tpm20Response.ReturnCode(rsp).ToString("X")));

                rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicSGX_1C10104_Cmd);
                tpmData.Add(new TPMData("TPM20_NV_READ_PUBLIC_SGX_1C10104", new TableData(TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicSGX_1C10104_Cmd), new TableData(rsp), TpmModel.Tpm20Response.ReturnCode(rsp).ToString("X")));

                rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicPPI_1C10105_Cmd);
                tpmData.Add(new TPMData("TPM20_NV_READ_PUBLIC_PPI_1C10105", new TableData(TddlAccessTpmCmdBuffs._tpm20_NV_ReadPublicPPI_1C10105_Cmd), new TableData(rsp), TpmModel.Tpm20Response.ReturnCode(rsp).ToString("X")));

            }
            catch (Exception e)
            {
                Logger.Write("Failure message:" + e.Message, "TPM_DATA_DUMP", 1);
            }
            return tpmData;
        }

        private static bool IsBasicTpm2SetupDone()
        {
            // A running simulator bypasses all of the hardware checks below.
            if (TpmSimulatorUtils.IsTpmSimRunning()) 
                return true;
            
            TpmModel.Tpm20Info tpm20Info = TpmModel.Tpm20Info.Instance;

            // With PTT enabled, the MMIO vendor-ID read is skipped and only the ACPI TPM2 table
            // and the Tpm20Info singleton are required. Otherwise all three checks must pass, and
            // they short-circuit in that order.
            if (TPM.Instance.IsPttEnabled)
                return (GetAcpiTpm2TableLength() != 0 && tpm20Info != null);
            
            return (GetAcpiTpm2TableLength() != 0 && tpm20Info != null && IsValidVendorId());
        }
        private static uint GetAcpiTpm2TableLength()
        {
            try
            {
                // This returns the length of the first table registered as TPM2. Any exception,
                // including an index error when the lookup returns no tables, becomes 0, which
                // callers treat as not ready.
                return DetectionEngine.AcpiRegistryApi.GetTable("TPM2")[0].Length;
            }
            catch (Exception)
            {               
                return 0;
            }
        }

        /// <summary>
        /// Build the TPM1 command response pair list
        /// | CMD              |RESP                                         |
        /// -----------------------------------------------------------
        /// |TPM_CAP_VERSION_INFO| Response pair for TPM_CAP_VERSION_INFO    |
        ///  .                   .
        ///  .                   .
        ///  .                   .
        /// |TPM_STCLEAR_FLAGS   | Response pair for TPM_STCLEAR_FLAGS      |
        /// </summary>
        /// <returns>Response pair list</returns>
        private static List<TPMData> BuildTpm1CmdRspList()
        {
            //Check basic setup for TPM Hardware
            if (DetectionEngine.TpmCmdRsp is TpmHw && !IsBasicTpmSetupDone())
            {
                // Null here marks a hardware setup that is not ready, as opposed to an empty list.
                return null;
            }

            List<TPMData> tpmData = new List<TPMData>();

            try
            {
                // One TDDL access object is created here and reused by every storage-area read
                // below, while the capability and public-data queries go through
                // DetectionEngine.TpmCmdRsp.
                var tddl = CTddlAccess.Make();

                // TPM1 entries record NO_ERR as the result code and do not parse a code from the
                // reply.
                tpmData.Add(new TPMData("TPM_PERMANENT_FLAGS ", new TableData(TddlAccessTpmCmdBuffs.TPMCapPerm), new TableData(DetectionEngine.TpmCmdRsp.GetTpmCmdRspPair(TddlAccessTpmCmdBuffs.TPMCapPerm)), TDDL_RESULT.NO_ERR.ToString("X")));
                tpmData.Add(new TPMData("TPM_CAP_VERSION_INFO", new TableData(TddlAccessTpmCmdBuffs.TPMCapVersionVal), new TableData(DetectionEngine.TpmCmdRsp.GetTpmCmdRspPair(TddlAccessTpmCmdBuffs.TPMCapVersionVal)), TDDL_RESULT.NO_ERR.ToString("X")));

                #region Add NVRAM Entries to the list
                //Add NV public data for the index
                tpmData.AddRange(GetNvPublicData(NVINDEX_TXT_AUX2, "NV_PUBLIC_DATA_FOR_AUX_INDEX_"));
                // Public data is gathered for all four indices before any contents are read. Each
                // call adds exactly one entry, prefixed INVALID_ when the query fails.
                tpmData.AddRange(GetNvPublicData(NVINDEX_TXT_AUX3, "NV_PUBLIC_DATA_FOR_AUX_INDEX_"));
                tpmData.AddRange(GetNvPublicData(NVINDEX_LCP_DEF, "NV_PUBLIC_DATA_FOR_LCP_INDEX_"));
                tpmData.AddRange(GetNvPublicData(NVINDEX_SGX, "NV_PUBLIC_DATA_FOR_SGX_INDEX_"));


                //Check if its HW, read data for the indices aux2 -> 0x50000002 aux3
                if (DetectionEngine.TpmCmdRsp is TpmHw)
                {
                    // The hardware reads catch their own TpmLibException, so one failing index
                    // does not stop the others.
                    tpmData.AddRange(ReadOffsetDataFromHw(NVINDEX_TXT_AUX2, tddl, "TPM_READ_DATA_AT_AUX_INDEX_"));
                    tpmData.AddRange(ReadOffsetDataFromHw(NVINDEX_TXT_AUX3, tddl, "TPM_READ_DATA_AT_AUX_INDEX_"));
                    tpmData.AddRange(ReadOffsetDataFromHw(NVINDEX_LCP_DEF, tddl, "TPM_READ_DATA_AT_LCP_INDEX_"));
                    tpmData.AddRange(ReadOffsetDataFromHw(NVINDEX_SGX, tddl, "TPM_READ_DATA_AT_SGX_INDEX_"));
                }
                else //Simulator
                {
                    // The simulator reads catch nothing, so a TpmLibException here skips the
                    // remaining reads and the STCLEAR query and reaches the catch below.
                    tpmData.AddRange(ReadOffsetDataSim(NVINDEX_TXT_AUX2, tddl, "TPM_READ_DATA_AT_AUX_INDEX_"));
                    tpmData.AddRange(ReadOffsetDataSim(NVINDEX_TXT_AUX3, tddl, "TPM_READ_DATA_AT_AUX_INDEX_"));
                    tpmData.AddRange(ReadOffsetDataSim(NVINDEX_LCP_DEF, tddl, "TPM_READ_DATA_AT_LCP_INDEX_"));
                    tpmData.AddRange(ReadOffsetDataSim(NVINDEX_SGX, tddl, "TPM_READ_DATA_AT_SGX_INDEX_"));
                }


                // This query runs last, so it is missing from the list whenever any earlier step
                // throws.
                tpmData.Add(new TPMData("TPM_STCLEAR_FLAGS ", new TableData(TddlAccessTpmCmdBuffs.TPMCapVol), new TableData(DetectionEngine.TpmCmdRsp.GetTpmCmdRspPair(TddlAccessTpmCmdBuffs.TPMCapVol)), TDDL_RESULT.NO_ERR.ToString("X")));
                #endregion Add NVRAM Entries to the list
            }
            catch (TpmLibException tpmLibExc)
            {
                // Only TpmLibException is handled here, and any other exception type propagates to
                // CollectCmdRspPairs.
                Logger.Write("Failure message:" + tpmLibExc.Message, "TPM_DATA_DUMP", 1);
            }

            return tpmData;
        }
        private static bool IsValidVendorId()
        {
            // This reads the 32-bit register at 0xFED40F00 through the driver's MMIO interface and
            // masks it to the low 16 bits. For example, 0x1234FFFF masks to 0xFFFF and fails,
            // while 0xFFFF1234 masks to 0x1234 and passes.
            return !((((IMmio)GetPvtDriverLibLocally()).MMIoRead_32(REGOFFSET_TPM_DECODE_AREA + REGOFFSET_TPM_DID_VID_0) & TPM_REG_MASK_VID) == TPM_REG_MASK_VID);
        }
        private static bool IsBasicTpmSetupDone()
        {
            // TPM1 readiness needs the library object, a non-empty ACPI TCPA table and a valid
            // vendor ID. Because the checks short-circuit, the MMIO read happens only when the
            // first two pass.
            return (DetectionLibFactory.GetTpmLib() != null && GetAcpiTcpaTableLength() != 0 && IsValidVendorId());
        }

        /// <summary>
        /// This returns the driver library singleton inside a Tracer scope. A
        /// TypeInitializationException from its static setup is rethrown as DriverLibException
        /// carrying the original message, and IsValidVendorId does not catch it.
        /// </summary>
        private static IDriverLibAPI GetPvtDriverLibLocally()
        {
            // Trace/log the method
            using (Tracer trace = new Tracer("DetectionLibFactory"))
            {
                try
                {
                    return ManagedDriverLib.Instance;
                }
                catch (TypeInitializationException tie)
                {
                    throw new DriverLibException("Unable to access driver due to error: " + tie.Message);
                }
            }
        }
        private static uint GetAcpiTcpaTableLength()
        {
            try
            {
                // This works like the TPM2 lookup but for the TCPA table, so any exception yields
                // 0.
                return DetectionEngine.AcpiRegistryApi.GetTable("TCPA")[0].Length;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Reads a storage area at its computed size and records it, then probes with one byte
        /// more. Only a TpmLibException from the probe is recorded, as a FAILED_ entry with
        /// UNSUPPORTED_RESULT, and a probe that succeeds adds nothing. For example, a computed size
        /// of 64 leads to a 65-byte probe.
        /// </summary>
        private static IEnumerable<TPMData> ReadOffsetDataFromHw(uint index, ITddlAccess tddl, string cmdType)
        {
            var ret = new List<TPMData>();
            try
            {
                uint indexSize = TpmNvIndex.CalcNvIndexSizeBinary(index, tddl);
                byte[] cmd;
                byte[] rsp = TpmNvIndex.ReadNvIndexData(tddl, index, indexSize, out cmd);

                ret.Add(new TPMData(cmdType + index.ToString("X"), new TableData(cmd), new TableData(rsp), TDDL_RESULT.NO_ERR.ToString("X")));

                //Try to read +1 size from index should not be allowed
                try
                {
                    byte[] rsp2 = TpmNvIndex.ReadNvIndexData(tddl, index, indexSize + 1, out cmd);
                }
                catch (TpmLibException readExc)
                {
                    ret.Add(new TPMData("FAILED_" + cmdType + index.ToString("X"), new TableData(readExc.CmdBuf), new TableData(readExc.RspBuf), TDDL_RESULT.UNSUPPORTED_RESULT.ToString("X")));
                }
            }
            catch (TpmLibException tpmLibExc)
            {
                // A failure while sizing or during the first read records a single FAILED_ entry
                // built from the exception's buffers with TPM_CMND_FAIL, and nothing is rethrown.
                ret.Add(new TPMData("FAILED_" + cmdType + index.ToString("X"), new TableData(tpmLibExc.CmdBuf), new TableData(tpmLibExc.RspBuf), TPM_RESULT.TPM_CMND_FAIL.ToString("X")));
                Logger.Write("Failure message:" + tpmLibExc.Message, "TPM_DATA_DUMP", 1);
            }
            return ret;
        }

        /// <summary>
        /// The simulator variant catches no exceptions, and it records the oversize reply as
        /// FAILED_ whether or not that read succeeded. For example, a size of 8 gives a normal
        /// entry plus a 9-byte probe entry.
        /// </summary>
        private static IEnumerable<TPMData> ReadOffsetDataSim(uint index, ITddlAccess tddl, string cmdType)
        {
            List<TPMData> ret = new List<TPMData>();
            var indexSize = TpmNvIndex.CalcNvIndexSizeBinary(index, tddl);
            byte[] cmd;
            byte[] rsp = TpmNvIndex.ReadNvIndexData(tddl, index, indexSize, out cmd);
            // A computed size of 0 or 1 counts as failure, and only one FAILED_ entry is recorded
            // from the first read's buffers.
            if (indexSize > 1)
            {
                ret.Add(new TPMData(cmdType + index.ToString("X"), new TableData(cmd), new TableData(rsp), TDDL_RESULT.NO_ERR.ToString("X")));
                byte[] rsp2 = TpmNvIndex.ReadNvIndexData(tddl, index, indexSize + 1, out cmd);
                ret.Add(new TPMData("FAILED_" + cmdType + index.ToString("X"), new TableData(cmd), new TableData(rsp2), TDDL_RESULT.UNSUPPORTED_RESULT.ToString("X")));
            }
            else
            {
                ret.Add(new TPMData("FAILED_" + cmdType + index.ToString("X"), new TableData(cmd), new TableData(rsp), TPM_RESULT.TPM_CMND_FAIL.ToString("X")));
            }

            return ret;
        }

        private static IEnumerable<TPMData> GetNvPublicData(uint nvindex, string cmdType)
        {
            List<TPMData> ret = new List<TPMData>();
            byte[] cmd = TpmLibUtils.DuplicateArray(TddlAccessTpmCmdBuffs.TPMCapGetNvindex);
            try
            {
                // The index is written into a copy of the command at byte 18, so the recorded command holds
                // the index that was actually sent. For example, NVINDEX_SGX is recorded as
                // NV_PUBLIC_DATA_FOR_SGX_INDEX_50000004.
                TpmLibUtils.SetBufValueUint(nvindex, ref cmd, NVGETCAPS_INDEX_OFFSET);
                byte[] rsp = DetectionEngine.TpmCmdRsp.GetTpmCmdRspPair(cmd);
                ret.Add(new TPMData(cmdType + nvindex.ToString("X"), new TableData(cmd), new TableData(rsp), TDDL_RESULT.NO_ERR.ToString("X")));
            }
            catch (TpmLibException tpmLibExc)
            {
                // On failure the entry is prefixed INVALID_, uses the exception's buffers and
                // TPM_CMND_FAIL, and the message is logged without being rethrown.
                ret.Add(new TPMData("INVALID_" + cmdType + nvindex.ToString("X"), new TableData(tpmLibExc.CmdBuf), new TableData(tpmLibExc.RspBuf), TPM_RESULT.TPM_CMND_FAIL.ToString("X")));
                Logger.Write("Failure message:" + tpmLibExc.Message, "TPM_DATA_DUMP", 1);
            }
            return ret;
        }
    }
}

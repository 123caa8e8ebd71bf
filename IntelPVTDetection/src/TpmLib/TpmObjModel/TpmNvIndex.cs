using System;
using static Intel.PVT.Detection.DetectionEngine;
using Intel.PVT.Detection.TpmModel;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using TpmLib.TddlAccess;

namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// Contains data representing a given Tpm NV index.  One consumer of this class 
    /// is TxtLcpPolicy which is used to grab the Tpm information concerning the 
    /// Launch Control Policy Making 
    /// </summary>
    public class TpmNvIndex : Tpm12Response, ITpmNvIndex
    {
        private const string LOG_CLASS = "TpmNvIndex";

        private readonly uint _indexSizeRead;
        private readonly uint _indexSizeCalc;
        private readonly uint _index;
        private readonly TpmNvPublicData _publicData;

        internal const uint NV_READINDEX_INDEX_OFFSET = 10;
        internal const uint NVINDEX_SIZE_OFFSET = 18;
        internal const uint NV_INDEX_FIRST_BYTE_OFFSET = 14;

        public const uint NVINDEX_LCP_DEF = 0x50000001;
        public const uint NVINDEX_TXT_AUX = 0x50000002;

        protected TpmNvIndex()
        {
        }
        protected TpmNvIndex(TpmNvIndex par): base(par.CmdBytes, par.RspBytes)
        {
            _indexSizeRead = par._indexSizeRead;
            _indexSizeCalc = par._indexSizeCalc;
            _index = par._index;
            _publicData = new TpmNvPublicData(par._publicData);
        }
        protected TpmNvIndex(byte[] cmdBuf, byte[] rspBuf, uint index, uint indexSizeRead, uint indexSizeCalc, TpmNvPublicData pubData):base(cmdBuf, rspBuf)
        {
            _indexSizeRead = indexSizeRead;
            _indexSizeCalc = indexSizeCalc;
            _index = index;
            _publicData = pubData;
        }

        /// <summary>
        /// Creates the buffer to send a tpm nv read command
        /// </summary>
        /// <param name="nvIndex"></param>
        /// <returns></returns>
        private static byte[] MakeNvReadCmdBuf(uint nvIndex)
        {
            byte[] readCmd = TpmLibUtils.DuplicateArray(TddlAccessTpmCmdBuffs.TPMNvReadCmd);
            TpmLibUtils.SetBufValueUint(nvIndex, ref readCmd, NV_READINDEX_INDEX_OFFSET);
            return readCmd;
        }

        /// <summary>
        /// Determine size of an NV Index using TpmNvReadValue to check for a range of 
        /// index sizes.  Seems that the nvAttribs.dataSize reported by TpmNvPublicData
        /// does not necessarily specify the correct size to read.  This returns the
        /// maximum read size when called using ReadIndexData in TpmNvPublicData.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="tlib"></param>
        /// <param name="high">High limit to probe</param>
        /// <param name="low">Low limit to probe</param>
        /// <param name="offset">Tested value in the middle of the probe</param>
        /// <returns></returns>
        public static uint CalcNvIndexSizeBinary(uint index, ITddlAccess tlib, uint high, uint low, uint offset)
        {
            var cName = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;

            if (tlib == null)
            {
                var errMsg = cName + " -> TpmNvIndex.CalcNvIndexSize called before TPM lib instantiated";
                Logger.Write(errMsg, LOG_CLASS, 1);
                throw new ArgumentNullException(errMsg);
            }

            var readCmd = MakeNvReadCmdBuf(index);

            while (offset > low)
            {
                // Set offset value for TpmNvReadValue command
                TpmLibUtils.SetBufValueUint(offset, ref readCmd, NV_INDEX_FIRST_BYTE_OFFSET);

                byte[] ignoreRspBuf;
                if (SubmitAndValidate(readCmd, tlib, out ignoreRspBuf) == 0)
                {
                    low = offset;
                }
                else
                {
                    high = offset;
                }
                offset = (low + high) / 2;

                
            }

            return offset+1;
        }

        /// <summary>
        /// Size of an NV index, probed over the same range as Make (0 to 256)
        /// </summary>
        public static uint CalcNvIndexSizeBinary(uint index, ITddlAccess tlib)
        {
            return CalcNvIndexSizeBinary(index, tlib, 256, 0, 128);
        }

        private static uint SubmitAndValidate(byte[] cmdBuf, ITddlAccess tlib, out byte[] ResponseBuffer)
        {
            byte[] rspBuf;
            uint result = TpmCmdRsp.submit(cmdBuf, out rspBuf);
            ResponseBuffer = rspBuf;

            if (result == 0)
            {
                // Make sure Tpm did not return an error...
                try
                {
                    CTddlAccess.ValidateResults(cmdBuf, rspBuf);
                }
                catch (TpmLibException err)
                {
                    return err.ErrorCode;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the NV index at the specified index. Returns null if there is nothing at that index.
        /// </summary>
        /// <param name="tlib"></param>
        /// <param name="index"></param>
        /// <param name="indexSize"></param>
        /// <param name="cmdBuf"></param>
        /// <returns></returns>
        public static byte[] ReadNvIndexData(ITddlAccess tlib, uint index, uint indexSize, out byte[] cmdBuf)
        {
            if (tlib == null)
            {
                throw new ArgumentNullException("tlib", "TpmNvIndex.ReadNvIndexData called before TPM lib instantiated");
            }
            if (indexSize<=0)
            {
                throw new ArgumentOutOfRangeException("indexSize", "TpmNvIndex.ReadNvIndexData called but NV Index size is Zero.");
            }

            cmdBuf = MakeNvReadCmdBuf(index);

            TpmLibUtils.SetBufValueUint(indexSize, ref cmdBuf, NVINDEX_SIZE_OFFSET);

            return TpmCmdRsp.GetTpmCmdRspPair(cmdBuf);
        }

        public static TpmNvIndex Make(uint index)
        {
            var tlib = CTddlAccess.Make();
            return Make(tlib, index);
        }

        public static TpmNvIndex Make(ITddlAccess tlib, uint index)
        {
            TpmNvPublicData tpmNvPubData = TpmNvPublicData.Make(tlib, index);
            var indexSizeReported = tpmNvPubData.DataSize;

            const uint newHigh = 256;
            const uint newLow = 0;
            uint newOffset = (newHigh + newLow) / 2;

            var indexSize = CalcNvIndexSizeBinary(index, tlib, newHigh, newLow, newOffset);

            byte[] cmd, result = ReadNvIndexData(tlib, index, indexSize, out cmd);

            return new TpmNvIndex(cmd, result, index, indexSizeReported, indexSize, tpmNvPubData);
        }

        /// <summary>
        /// Public Data
        /// </summary>
        public ITpmNvPublicData PublicData
        {
            get { return _publicData; }
        }

        /// <summary>
        /// Index Id
        /// </summary>
        public uint Index
        {
            get { return _index; }
        }

        /// <summary>
        /// The size of the index contents as reported by Tpm GetNvIndex response.
        /// This is not a correct reflection of what returned by TPM 1R26 HW 
        /// </summary>
        public uint IndexSizeRead
        {
            get { return _indexSizeRead; }
        }

        /// <summary>
        /// The calculated size of the index, determined by a binary search over read
        /// offsets matching the apparent filled index size.
        /// </summary>
        public uint IndexSizeCalc
        {
            get { return _indexSizeCalc; }
        }

        /// <summary>
        /// Returns true if index is write protected due to permanent or non-permanent lock. With the
        /// permanent nvLocked flag clear the TPM enforces no NV access control, so nothing is locked.
        /// </summary>
        /// <param name="permFlagsNvLocked"></param>
        /// <param name="stClearFlagsGlobalLock"></param>
        /// <returns></returns>
        public bool IsIndexLocked(bool permFlagsNvLocked, bool stClearFlagsGlobalLock)
        {
            
            var perWriteDefinedAndWriteDefined =
                PublicData.Permissions.TpmNvPerWritedefine && PublicData.WriteDefine;
            if (!perWriteDefinedAndWriteDefined)
            {
                Logger.Write(
                    String.Format(
                        "NVIndex({0:X}): PublicData.Permissions.perWriteDefine: {1}, PublicData.WriteDefine: {2}",
                        Index, PublicData.Permissions.TpmNvPerWritedefine, PublicData.WriteDefine), LOG_CLASS, 3);
            }

            var perGlobalLockAndGlobalLock =
                PublicData.Permissions.TpmNvPerGloballock && stClearFlagsGlobalLock;
            if (!perGlobalLockAndGlobalLock)
            {
                Logger.Write(
                    String.Format(
                        "NVIndex({0:X}): PublicData.Permissions.TpmNvPerGloballock: {1}, stClearFlagsGlobalLock: {2}",
                    Index, PublicData.Permissions.TpmNvPerGloballock, stClearFlagsGlobalLock), LOG_CLASS, 3);
            }

            var perWriteStClearAndWriteStClear =
                PublicData.Permissions.TpmNvPerWriteStclear && PublicData.WriteStClear;
            if (!perWriteStClearAndWriteStClear)
            {
                Logger.Write(
                    String.Format(
                        "NVIndex({0:X}): PublicData.Permissions.TpmNvPerWriteStclear: {1}, PublicData.WriteStClear: {2}",
                        Index, PublicData.Permissions.TpmNvPerWriteStclear, PublicData.WriteStClear), LOG_CLASS, 3);
            }
            
            var index = permFlagsNvLocked && (perWriteDefinedAndWriteDefined || perGlobalLockAndGlobalLock || perWriteStClearAndWriteStClear);
            Logger.Write(String.Format("Index({0:X}) {1} locked.", Index, (index ? "is" : "is not")), LOG_CLASS, 3);
            return index;
        }
    }
}

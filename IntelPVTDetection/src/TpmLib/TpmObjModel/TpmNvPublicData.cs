/*
 * Queries the TPM for the public data of one NV index and decodes that response. Make copies the
 * capability command template, writes the index at byte 18, submits it and wraps the reply; the
 * constructor then slices the permission attributes out of the reply. The remaining fields are
 * found by counting back from the end of the response, so their offsets assume the permission
 * block, three flag bytes and a four-byte size close the buffer.
 */
using static Intel.PVT.Detection.DetectionEngine;
using Intel.PVT.Detection.TpmModel;
using TpmLib.TddlAccess;

namespace TpmLib.TpmObjModel
{
    public class TpmNvPublicData : Tpm12Response, ITpmNvPublicData
    {
        private readonly TpmNvPublicAttributes _permissions;

        internal const uint NVGETCAPS_INDEX_OFFSET = 18;
        private const uint NV_PUBLICDATA_OFFSET_TAG = 0x00;
        private const uint NV_PUBLICDATA_OFFSET_DATASIZE = 0x04;
        private const uint NV_PUBLICDATA_OFFSET_WRITE_DEFINE = 0x05;
        private const uint NV_PUBLICDATA_OFFSET_WRITE_ST_CLEAR = 0x06;
        private const uint NV_PUBLICDATA_OFFSET_READ_ST_CLEAR = 0x07;
        private const int NV_PUBLICDATA_OFFSET_PERMISSION = 13;

        private static TpmNvPublicAttributes MakePermissions(byte[] srcBytes)
        {
            var perBuffer = new byte[TpmNvPublicAttributes.SIZOF_TPM_NV_PUBLICDATA_ATTRIBUTES];
            // Permissions start 13 bytes before the end; for a 40-byte reply that is byte 27, so
            // the six copied bytes span 27-32, ahead of the flags at 33-35 and DataSize at 36-39.
            // A reply shorter than 13 bytes gives a negative offset and ConstrainedCopy throws.
            var offset = srcBytes.Length - NV_PUBLICDATA_OFFSET_PERMISSION; 

            System.Array.ConstrainedCopy(srcBytes, offset, perBuffer, 0, perBuffer.Length);
            return new TpmNvPublicAttributes(perBuffer);
        }
        
        
        public static TpmNvPublicData Make(ITddlAccess tlib, uint index)
        {
            // Name of the calling method, used only to prefix the error message.
            var cName = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;

            if (tlib == null)
            {
                throw new System.ArgumentNullException(cName + " -> TpmNvIndex.ReadNvPublicData called before TPM lib instantiated");
            }

            var cmdBuf = TpmLibUtils.DuplicateArray(TddlAccessTpmCmdBuffs.TPMCapGetNvindex);
            TpmLibUtils.SetBufValueUint(index, ref cmdBuf, NVGETCAPS_INDEX_OFFSET);

            var resultBuf = TpmCmdRsp.GetTpmCmdRspPair(cmdBuf);

            return new TpmNvPublicData(cmdBuf, resultBuf);
        }

        public TpmNvPublicData(byte[] cmdBytes, byte[] rspBytes) : base(cmdBytes, rspBytes)
        {
            _permissions = MakePermissions(rspBytes);
        }

        internal TpmNvPublicData(TpmNvPublicData src)
            : base(src)
        {
            _permissions = MakePermissions(src.RspBytes);
        }

        public TPM_STRUCTURE_TAG PayloadTag
        {
            get
            {
                // The tag sits just after the 14-byte response header at bytes 14-15, so at least
                // 16 bytes are needed.
                if (0x10 + 0x00 > RspBytes.Length)
                {
                    throw new System.Data.ConstraintException("PayloadTag: TAG offset beyond response buffer");
                }
                return (TPM_STRUCTURE_TAG)TpmLibUtils.ConvertDataUshort(RspBytes, 0x0E + NV_PUBLICDATA_OFFSET_TAG);
            }
        }
        
        public bool IsValid
        {
            get
            {
                return (PayloadTag == TPM_STRUCTURE_TAG.TPM_TAG_NV_DATA_PUBLIC);
            }
        }

        public bool ReadStClear
        {
            get
            {
                // A flag is true only when its byte is exactly 1; any other nonzero value reads as
                // false.
                return (RspBytes[RspBytes.Length - NV_PUBLICDATA_OFFSET_READ_ST_CLEAR] == 1);
            }
        }

        public bool WriteStClear
        {
            get { return (RspBytes[RspBytes.Length - NV_PUBLICDATA_OFFSET_WRITE_ST_CLEAR] == 1); }
        }

        public bool WriteDefine
        {
            get { return (RspBytes[RspBytes.Length - NV_PUBLICDATA_OFFSET_WRITE_DEFINE] == 1); }
        }

        public uint DataSize
        {
            get
            {
                uint offset = (uint)(RspBytes.Length - NV_PUBLICDATA_OFFSET_DATASIZE);
                return TpmLibUtils.ConvertDataUint(RspBytes, offset);
            }
        }

        public ITpmNvPublicAttributes Permissions { get { return _permissions; } }
    }
}

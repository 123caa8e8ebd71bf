using System.Globalization;
using Intel.PVT.Detection.TpmModel;
using tpmLogger = Microsoft.Practices.EnterpriseLibrary.Logging.Logger;

namespace TpmLib.TpmObjModel
{
    public class TpmResponse
    {
        public const int BASE_RESP_STRUCT_LENGTH = 0xE;

        protected byte[] RspBytes { get; private set; }
        protected byte[] CmdBytes { get; private set; }

        protected TpmResponse()
        {
        }

        /// <summary>
        /// Provide a simple static test function, that should be run at the start of 
        /// the constructors of all child classes to validate size and tag values
        /// </summary>
        /// <param name="srcBytes"></param>
        /// <param name="reqBufSize"></param>
        /// <param name="reqTag"></param>
        /// <param name="logCat"></param>
        /// <param name="tagStartIndex"></param>
        /// <returns></returns>
        protected static bool ValidateRspBytes(byte[] srcBytes, int reqBufSize, TPM_STRUCTURE_TAG reqTag, string logCat, uint tagStartIndex= BASE_RESP_STRUCT_LENGTH)
        {
            // check tag first
            var tag = (TPM_STRUCTURE_TAG)TpmLibUtils.ConvertDataUshort(srcBytes, tagStartIndex);
            if (tag != reqTag)
            {
                throw new Intel.PVT.Common.Exceptions.DetectionException(
                    string.Format(CultureInfo.InvariantCulture, "TPM_VERSION validator, incorrect tag, need {0}(0x{1:X}). got {2} (0x{3:X}).",
                            reqTag, reqTag.GetHashCode(),
                            tag, tag.GetHashCode()));
            }
            // now check that buffer is at least as big as expected 
            if (srcBytes.Length < reqBufSize)
            {
                throw new Intel.PVT.Common.Exceptions.DetectionException(
                string.Format(CultureInfo.InvariantCulture, 
                        "TPM_VERSION validator, insufficient buffer size for command tag {0} (0x{1}).  Need {2} bytes, received {3}.",
                        tag, tag.GetHashCode(), reqBufSize, srcBytes.Length));
            }

            return true;
        }

        public TpmResponse(byte[] cmdBytes, byte[] rspBytes)
        {
            CmdBytes = cmdBytes;
            RspBytes = rspBytes;
        }

        protected TpmResponse(TpmResponse rsp)
        {
            CmdBytes = rsp.CmdBytes;
            RspBytes = rsp.RspBytes;
        }
    }
}

using System.Security.Cryptography.X509Certificates;
using static Intel.PVT.Detection.DetectionEngine;
using Intel.PVT.Detection.TpmModel;
using TpmLib.TddlAccess;

namespace TpmLib.TpmObjModel
{
    public class TpmStClearFlags : Tpm12Response, ITpmStClearFlags
    {
        /// <summary>
        /// This should be the same for all versions
        /// </summary>
        private static readonly byte[] TpmStClearCmdBytes = TddlAccessTpmCmdBuffs.TPMCapVol;

        private const string LOG_CAT = "TpmRespStClearFlags";
        
        
        private const int MIN_STRUCT_SIZE = 7;

        private TpmStClearFlags(){}
        private TpmStClearFlags(byte[] cmdBytes, byte[] rspBytes): base(cmdBytes, rspBytes) {}

        private static TpmStClearFlags MakeInstanceFromValidatedBuffer(byte[] rspBytes)
        {
            if (ValidateRspBytes(rspBytes, 21, TPM_STRUCTURE_TAG.TPM_TAG_STCLEAR_FLAGS, LOG_CAT)) // means we have a full valid structure
            {
                return new TpmStClearFlags(TpmStClearCmdBytes, rspBytes);
            }
            
            return new TpmStClearFlags();
        }

        public static TpmStClearFlags Make()
        {
            return Make(CTddlAccess.Make());
        }

        public static TpmStClearFlags Make(ITddlAccess tddl)
        {
            return MakeInstanceFromValidatedBuffer(TpmCmdRsp.GetTpmCmdRspPair(TddlAccessTpmCmdBuffs.TPMCapVol));
        }

        public static TpmStClearFlags Make(byte[] srcBytes)
        {
            return MakeInstanceFromValidatedBuffer(srcBytes);
        }

        public TPM_STRUCTURE_TAG StructTag
        {
            get { return (TPM_STRUCTURE_TAG)TpmLibUtils.ConvertDataUshort(RspBytes, 0x0E + 0x00); }
        }

        /// <summary>
        /// Return true if Tpm is Deactivated
        /// </summary>
        /// <actual version="TpmRev103">1</actual>
        /// <actual version="simulator">0</actual>
        public bool Deactivated
        {
            get { return (RspBytes[0x0E + 0x00 + sizeof(ushort)] == 1); }
        }

        /// <summary>
        /// Return true if Force Clear is disabled
        /// </summary>
        /// <actual version="TpmRev103">1</actual>
        /// <actual version="simulator">0</actual>
        public bool DisableForceClear
        {
            get
            {
                return (RspBytes[0x0E + 0x01 + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// Always returns false, indicating physical presence signal wasn't sent over LPC bus.
        /// Only locky thing as far as this flag goes. 
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool PhysicalPresence
        {
            get
            {
                return (RspBytes[0x0E + 0x02 + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// Always returns false
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool PhysicalPresenceLock
        {
            get
            {
                return (RspBytes[0x0E + 0x03 + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// Returns TRUE when Tpm Nv data is locked and preventing updates
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool GlobalLock
        {
            get
            {
                return (RspBytes[0x0E + 0x04 + sizeof (ushort)] == 1);
            }
        }
    }
}

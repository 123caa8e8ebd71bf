using System;
using static Intel.PVT.Detection.DetectionEngine;
using Intel.PVT.Detection.TpmModel;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using TpmLib.TddlAccess;

namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// Used by TpmInfo.Instance to read the Tpm Permanent flags.  Somewhat detrimental
    /// in the current implementation as TpmInfo has to read the TPM_STRUCTURE_VER_1_1 
    /// information to determine the order of the fields to properly create the 
    /// TPM_PERMANENT_FLAGS.  These functions could probably be merged. 
    /// </summary>
    public class TpmPermanentFlags: Tpm12Response, ITpmPermanentFlags
    {
        private const int MIN_STRUCT_SIZE = 22;

        private static readonly byte[] PermFlagsCmdBytes = TddlAccessTpmCmdBuffs.TPMCapPerm;
        private const string LOG_CAT = "TpmRespPermanentFlags";

        private TpmPermanentFlags(){}
        private TpmPermanentFlags(byte[] cmdBytes, byte[] rspBytes) :base(cmdBytes, rspBytes) {}

        private static TpmPermanentFlags MakeInstanceFromValidatedBuffer(byte[] rspBytes,
            int specRevision = TpmRev103)
        {
            var rspBufSize = ((specRevision >= TpmRev103) ? MIN_STRUCT_SIZE + 0xE : MIN_STRUCT_SIZE + 0xD);
            if (ValidateRspBytes(rspBytes, (int)rspBufSize, TPM_STRUCTURE_TAG.TPM_TAG_PERMANENT_FLAGS, LOG_CAT))
            {
                return new TpmPermanentFlags(PermFlagsCmdBytes, rspBytes);
            }
            return new TpmPermanentFlags();
        }

        public static TpmPermanentFlags Make()
        {
            return Make(CTddlAccess.Make());
        }
        
        public static TpmPermanentFlags Make(ITddlAccess tddl)
        {
            return Make(tddl, TpmRev103);
        }

        /// <summary>
        /// Makes an object from a connection to a  Tpm device.  This device will have had to 
        /// been opened. 
        /// </summary>
        /// <param name="tddl">Open TDDL Object</param>
        /// <param name="tpmSpecRev">TPM Specification revision to properly distinguish TPM 1.2 REV 103 from REV 85 and 94</param>
        /// <returns></returns>
        public static TpmPermanentFlags Make(ITddlAccess tddl, int tpmSpecRev)
        {
            return MakeInstanceFromValidatedBuffer(TpmCmdRsp.GetTpmCmdRspPair(TddlAccessTpmCmdBuffs.TPMCapPerm), tpmSpecRev);
        }

        /// <summary>
        /// Makes an object from a byte buffer 
        /// </summary>
        /// <param name="rspBytes">byte buffer of the value returned from 
        /// Tpm GetCapPermanentFlags call.  The response must be available
        /// and correct</param>
        public static TpmPermanentFlags Make(byte[] rspBytes)
        {
            return MakeInstanceFromValidatedBuffer(rspBytes);
        }

        /// <summary>
        /// Returns the Tag
        /// </summary>
        public TPM_STRUCTURE_TAG StructTag
        {
            get
            {
                return (TPM_STRUCTURE_TAG)TpmLibUtils.ConvertDataUshort(RspBytes, 0x0E + 0x00);
            }
        }

        /// <summary>
        /// Returns true if the Tpm has been disabled.
        /// Good view of the TPM with a bad view caused by a flaw in the TPM
        /// simulator code. 
        /// </summary>
        /// <actual version="TpmRev103">1</actual>
        /// <actual version="simulator">0</actual>
        public bool DisableFlag
        {
            get { return (RspBytes[0x0E + 0x00 + sizeof(ushort)] == 1); }
        }

        /// <summary>
        /// Returns true if Tpm is owned 
        /// </summary>
        /// <actual version="TpmRev103">1</actual>
        /// <actual version="simulator">1</actual>
        public bool Ownership
        {
            get { return (RspBytes[0x0E + 0x01 + sizeof(ushort)] == 1); }
        }

        /// <summary>
        /// Returns true if TPM has been deactivated 
        /// </summary>
        /// <actual version="TpmRev103">1</actual>
        /// <actual version="simulator">0</actual>
        public bool Deactivated
        {
            get { return (RspBytes[0x0E + 0x02 + sizeof (ushort)] == 1); }
        }

        /// <summary>
        /// Returns true if the Tpm EK is not allowed to be read
        /// </summary>
        /// <actual version="TpmRev103">1</actual>
        /// <actual version="simulator">0</actual>
        public bool ReadPubek
        {
            get
            {
                return (RspBytes[0x0E + 0x03 + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// Returns true if Owner can clear Tpm
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">1</actual>
        public bool DisableOwnerClear
        {
            get
            {
                return (RspBytes[0x0E + 0x04 + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// Returns true if TSS Utility Model can create a Key Maintenance Archive
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool AllowMaintenance
        {
            get
            {
                return (RspBytes[0x0E + 0x05 + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// Commands are locked in TpmRev 103 and do not function. 
        /// </summary>
        /// <actual version="TpmRev103">RspBytes[22] == 1</actual>
        /// <actual version="simulator">0</actual>
        public bool PhysicalPresenceLifetimeLock
        {
            get
            {
                return (RspBytes[0x0E + 0x06 + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// Returns true if the platform has indicated Tpm has physical presence 
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool PhysicalPresenceHwEnable
        {
            get
            {
                return (RspBytes[0x0E + 0x07 + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// Returns true if Physical Precence Commands are enabled by the Tpm
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool PhysicalPresenceCmdEnable
        {
            get
            {
                return (RspBytes[0x0E + 0x08 + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// CekpUsed not currently used in testing in TSS 7.2.x
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool CekpUsed
        {
            get
            { 
                return RspBytes[0x0E + 0x09 + sizeof (ushort)] == 1;
            }
        }

        /// <summary>
        /// Returns the TpmPost flag
        /// </summary>
        /// <actual version="TpmRev103">1</actual>
        /// <actual version="simulator">0</actual>
        public bool TpmPost
        {
            get
            {
                return (RspBytes[0x0E + 0x0A + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// Returns the TpmPostLock flag
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool TpmPostLock
        {
            get
            {
                return (RspBytes[0x0E + 0x0B + sizeof (ushort)] == 1);
            }
        }

        /// <summary>
        /// Returns the FIPS flag
        /// </summary>
        /// <actual version="TpmRev103">1</actual>
        /// <actual version="simulator">0</actual>
        public bool FIPS
        {
            get
            {
                return (RspBytes[0x0E + 0x0C + sizeof(ushort)] == 1);
            }
        }

        /// <summary>
        /// Returns true if the operator is enabled
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool Operator
        {
            get
            {
                return (RspBytes[0x0E + 0x0D + sizeof(ushort)] == 1);
            }
        }

        /// <summary>
        /// Returns true if EK revocation is enabled 
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool EnableRevokeEk
        {
            get
            {
                return (RspBytes[0x0E + 0x0E + sizeof(ushort)] == 1);
            }
        }

        /// <summary>
        /// IMPORTANT: Returns TRUE when Tpm Nv data is locked and preventing updates
        /// </summary>
        /// <actual version="TpmRev103">1 - Must change to check nvLocked tpm bitfield as well as per-NVIndex Gloablock</actual>
        /// <actual version="simulator">0</actual>
        public bool NvLocked
        {
            get
            {
                return (RspBytes[0x0E + 0x0F + sizeof(ushort)] == 1);
            }
        }

        /// <summary>
        /// Read/write SRK 
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool ReadSrkPub
        {
            get
            {
                return (RspBytes[0x0E + 0x10 + sizeof(ushort)] == 1);
            }
        }

        /// <summary>
        /// Returns true if the Tpm has been used and is in use. Technically can 
        /// be reset by owner.
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool TpmEstablished
        {
            get
            {
                return (RspBytes[0x0E + 0x11 + sizeof(ushort)] == 1);
            }
        }

        /// <summary>
        /// Not checked in TSS
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool MaintenanceDone
        {
            get
            {
                return (RspBytes[0x0E + 0x12 + sizeof(ushort)] == 1);
            }
        }

        /// <summary>
        /// Not checked in TSS
        /// </summary>
        /// <actual version="TpmRev103">0</actual>
        /// <actual version="simulator">0</actual>
        public bool DisableFullDaLogicInfo
        {
            get
            {
                return (RspBytes[0x0E + 0x13 + sizeof(ushort)] == 1);
            }
        }
    }
}

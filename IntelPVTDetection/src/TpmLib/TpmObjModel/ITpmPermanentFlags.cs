/*
 * TPM_PERMANENT_FLAGS as the reply to the TPMCapPerm command holds them, each flag of the
 * structure exposed as a bool.
 */
namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// TPM_PERMANENT_FLAGS (implemented by TpmPermanentFlags)
    /// </summary>
    public interface ITpmPermanentFlags
    {
        /// <summary>
        /// Reads TPM_TAG_PERMANENT_FLAGS (0x001F) when the reply parsed as this structure.
        /// </summary>
        TPM_STRUCTURE_TAG StructTag { get; }

        bool DisableFlag { get; }

        bool Ownership { get; }

        bool Deactivated { get; }

        bool ReadPubek { get; }

        bool DisableOwnerClear { get; }

        bool AllowMaintenance { get; }

        bool PhysicalPresenceLifetimeLock { get; }

        bool PhysicalPresenceHwEnable { get; }

        bool PhysicalPresenceCmdEnable { get; }

        bool CekpUsed { get; }

        bool TpmPost { get; }

        bool TpmPostLock { get; }

        bool FIPS { get; }

        bool Operator { get; }

        bool EnableRevokeEk { get; }

        /// <summary>
        /// NvLocked is the first of the two inputs that ITpmNvIndex.IsIndexLocked takes.
        /// </summary>
        bool NvLocked { get; }

        bool ReadSrkPub { get; }

        bool TpmEstablished { get; }

        bool MaintenanceDone { get; }

        bool DisableFullDaLogicInfo { get; }
    }
}

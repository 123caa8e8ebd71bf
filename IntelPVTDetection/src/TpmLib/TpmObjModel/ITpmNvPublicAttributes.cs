/*
 * Read-only view of an NV index's TPM_NV_ATTRIBUTES: the raw Bitfield plus one bool per
 * TPM_NV_PER_* permission bit, reached through ITpmNvPublicData.Permissions.
 */
namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// TPM_NV_ATTRIBUTES, the permissions of an NV index (implemented by TpmNvPublicAttributes)
    /// </summary>
    public interface ITpmNvPublicAttributes
    {
        uint Bitfield { get; }

        /// <summary>
        /// A well-formed structure carries TPM_TAG_NV_ATTRIBUTES (0x0017) here.
        /// </summary>
        TPM_STRUCTURE_TAG Tag { get; }

        bool IsValid { get; }

        string AsString { get; }

        bool TpmNvPerReadStclear { get; }

        bool TpmNvPerAuthread { get; }

        bool TpmNvPerOwnerread { get; }

        bool TpmNvPerPpread { get; }

        bool TpmNvPerGloballock { get; }

        bool TpmNvPerWriteStclear { get; }

        bool TpmNvPerWritedefine { get; }

        bool TpmNvPerWriteall { get; }

        bool TpmNvPerAuthwrite { get; }

        bool TpmNvPerOwnerwrite { get; }

        bool TpmNvPerPpwrite { get; }
    }
}

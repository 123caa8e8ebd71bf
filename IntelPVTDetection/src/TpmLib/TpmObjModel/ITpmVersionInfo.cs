/*
 * TPM_CAP_VERSION_INFO as the reply to the TPMCapVersionVal command holds it: version bytes, spec
 * level, errata and vendor fields.
 */
namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// TPM_CAP_VERSION_INFO (implemented by TpmVersionInfo)
    /// </summary>
    public interface ITpmVersionInfo
    {
        /// <summary>
        /// Reads TPM_TAG_CAP_VERSION_INFO (0x0030) for a well-formed reply.
        /// </summary>
        TPM_STRUCTURE_TAG StructTag { get; }

        byte VerMajor { get; }

        byte VerMinor { get; }

        byte RevMajor { get; }

        byte RevMinor { get; }

        ushort SpecLevel { get; }

        byte ErrataRev { get; }

        uint VendorSpecificSize { get; }

        string VendorTag { get; }

        string VendorName { get; }

        string VendorFullName { get; }

        int SpecRevision { get; }
    }
}

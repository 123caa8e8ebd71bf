/*
 * TPM_STCLEAR_FLAGS as the reply to the TPMCapVol command holds them.
 */
namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// TPM_STCLEAR_FLAGS (implemented by TpmStClearFlags)
    /// </summary>
    public interface ITpmStClearFlags
    {
        TPM_STRUCTURE_TAG StructTag { get; }

        bool Deactivated { get; }

        bool DisableForceClear { get; }

        bool PhysicalPresence { get; }

        bool PhysicalPresenceLock { get; }

        /// <summary>
        /// GlobalLock is the second input of ITpmNvIndex.IsIndexLocked.
        /// </summary>
        bool GlobalLock { get; }
    }
}

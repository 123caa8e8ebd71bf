/*
 * Declares a node of the processor topology (a package, a core or a thread) that the calling
 * thread can be pinned to: SetAffinity moves the calling thread onto it, ResetAffinity undoes
 * that. Implemented by LogicalProcessor (hardware) and SimLogicalProcessor (simulation).
 */
namespace Intel.PVT.Common
{
    /// <summary>
    /// A package, core or thread of the processor model
    /// </summary>
    public interface ILogicalProcessor
    {
        uint Id { get; }

        bool SetAffinity();

        bool ResetAffinity();
    }
}

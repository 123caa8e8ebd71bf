/*
 * Declares the few CPU facts that code outside the detection classes needs, so it can take a CPU
 * without depending on it. Implemented by CPU.
 */
namespace Intel.PVT.Common.Interfaces
{
    public interface ICpu
    {
        bool IsSkylake_Y_U_ES01 { get; }

        bool IsSkylake_H_S_ES01 { get; }

        /// <summary>
        /// The number of threads of the first package
        /// </summary>
        ulong NumberOfThreads { get; }
    }
}

/*
 * Declares model-specific register reads, either on whatever processor the calling thread runs on
 * or on a given logical processor. Implemented by MsrHw and MsrSim.
 */
namespace Intel.PVT.Common
{
    /// <summary>
    /// Reads model-specific registers
    /// </summary>
    public interface IMsr
    {
        /// <summary>
        /// Reads the MSR on the processor the calling thread currently runs on
        /// </summary>
        ulong ReadMSR(uint msrAddress);

        /// <summary>
        /// Reads the MSR on the given package, core or thread
        /// </summary>
        ulong ReadMsrWithLogicalProcessorAffinity(uint msrAddress, ILogicalProcessor logicalProcessorToReadFrom);
    }
}

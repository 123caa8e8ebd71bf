/*
 * Declares the processor topology: every package, every core and every thread. Implemented by
 * ProcessorModel (the operating system's topology) and SimProcessorModel (the recorded MSRs).
 */
using System.Collections.Generic;

namespace Intel.PVT.Common
{
    public interface IProcessorModel
    {
        List<ICpuPackage> GetCPUs();

        List<ICpuCore> GetCores();

        List<ICpuThread> GetThreads();
    }
}

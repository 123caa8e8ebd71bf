/*
 * Declares a core of the topology, holding its threads and knowing its package.
 */
using System.Collections.Generic;

namespace Intel.PVT.Common
{
    public interface ICpuCore : ILogicalProcessor
    {
        List<ICpuThread> Threads { get; }

        ICpuPackage Parent { get; }
    }
}

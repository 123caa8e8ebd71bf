/*
 * Declares a processor package of the topology, holding its cores.
 */
using System.Collections.Generic;

namespace Intel.PVT.Common
{
    public interface ICpuPackage : ILogicalProcessor
    {
        List<ICpuCore> Cores { get; }
    }
}

/*
 * Declares a hardware thread of the topology, knowing its core.
 */
namespace Intel.PVT.Common
{
    public interface ICpuThread : ILogicalProcessor
    {
        ICpuCore Parent { get; }
    }
}

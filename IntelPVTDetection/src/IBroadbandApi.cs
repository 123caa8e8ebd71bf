/*
 * Declares the mobile broadband query that DetectionEngine.BroadbandApi answers: the adapters
 * reported by the Mobile Broadband API, or replayed from a simulation file.
 */
using System.Collections.Generic;

namespace Intel.PVT.Detection
{
    public interface IBroadbandApi
    {
        List<BroadbandAdapter> GetBroadbandInfo();
    }
}

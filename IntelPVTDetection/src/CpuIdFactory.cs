/*
 * Caches one static ICpuId, either CpuIdHw or CpuIdSim; the first Make call after Reset decides.
 */
using System;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class CpuIdFactory
    {
        private static ICpuId _cpuId;

        public static void Reset()
        {
            _cpuId = null;
        }

        public static ICpuId MakeCpuId()
        {
            if (_cpuId != null)
            {
                return _cpuId;
            }
            else
            {
                _cpuId = new CpuIdHw();
                Logger.Write("CpuIds set to reading from hardware", "Simulator", 3);
                return _cpuId;
            }
        }

        public static ICpuId MakeCpuIdSim()
        {
            if (_cpuId != null)
            {
                return _cpuId;
            }
            // The log reads CpuIdInfo.CpuPackages[0], so the simulation data must hold at least
            // one package, and only that package's CpuId count is reported.
            _cpuId = new CpuIdSim();
            Logger.Write(String.Format("Simulating CpuId calls: input contains {0} CpuPackages and {1} CpuId elements per package",
                CpuIdInfo.CpuPackages.Count, CpuIdInfo.CpuPackages[0].CpuIdList.Count),
                "Simulator", 3);
            return _cpuId;
        }
    }
}

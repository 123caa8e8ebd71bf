/*
 * Implements ICpuId by forwarding each query to the static CpuId methods. The affinity variants
 * need the ILogicalProcessor to be the concrete LogicalProcessor and throw a DetectionException
 * for null or any other implementation.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Chuck;

namespace Intel.PVT.Detection
{
    public class CpuIdHw : ICpuId
    {
        public CpuId GetCpuId(CpuQueryType queryType)
        {
            return CpuId.GetCpuId(queryType);
        }

        public CpuId GetCpuId(CpuQueryType queryType, uint ecxValue)
        {
            return CpuId.GetCpuId(queryType, ecxValue);
        }

        /// <summary>
        /// Passes 0 as the ecx value, so this matches the other overload called with ecxValue 0.
        /// </summary>
        public CpuId GetCpuIdWithLogicalProcessorAffinity(CpuQueryType cpuQueryType, ILogicalProcessor lp)
        {
            LogicalProcessor logicalProcessor = lp as LogicalProcessor;
            if (logicalProcessor == null)
            {
                throw new DetectionException("Invalid cast of LogicalProcceror");
            }

            return CpuId.GetCpuIdWithLogicalProcessorAffinity(cpuQueryType, 0, logicalProcessor);
        }

        public CpuId GetCpuIdWithLogicalProcessorAffinity(CpuQueryType cpuQueryType, uint ecxValue, ILogicalProcessor lp)
        {
            LogicalProcessor logicalProcessor = lp as LogicalProcessor;
            if (logicalProcessor == null)
            {
                throw new DetectionException("Invalid cast of LogicalProcceror");
            }

            return CpuId.GetCpuIdWithLogicalProcessorAffinity(cpuQueryType, ecxValue, logicalProcessor);
        }
    }
}

/*
 * Declares CPUID queries in four forms: with or without an explicit ECX input, and with or without
 * pinning the query to a given logical processor. Each form returns a CpuId for the requested
 * CpuQueryType.
 */
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Common.Exceptions.Driver;
using Intel.PVT.Common.Utilities;
using Intel.PVT.Common;
using Intel.PVT.Detection.Chuck;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public interface ICpuId
    {
        /// <summary>
        /// Interface to get the cpu id information with NO logical processor affinity 
        /// </summary>
        /// <param name="queryType"></param>
        /// <returns></returns>
        CpuId GetCpuId(CpuQueryType queryType);


        /// <summary>
        /// Interface to get the cpu id information with NO logical processor affinity 
        /// </summary>
        /// <param name="queryType"></param>
        /// <returns></returns>
        CpuId GetCpuId(CpuQueryType queryType, uint ecxValue);

        /// <summary>
        /// Interface to get the cpu id information with logical processor affinity 
        /// </summary>
        /// <param name="queryType"></param>
        /// <returns></returns>
        CpuId GetCpuIdWithLogicalProcessorAffinity(CpuQueryType cpuQueryType, ILogicalProcessor lp);


        /// <summary>
        /// The most specific overload, combining the ECX input with logical processor affinity; the
        /// shorter overloads cover the cases that leave out one or both.
        /// </summary>
        CpuId GetCpuIdWithLogicalProcessorAffinity(CpuQueryType cpuQueryType, uint ecxValue, ILogicalProcessor lp);
    }
}

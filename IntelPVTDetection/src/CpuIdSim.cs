/*
 * Answers CPUID queries from the shared CpuIdInfo.CpuPackages list instead of from the processor,
 * so detection can run on captured data. Each lookup finds a stored container by leaf and sub-leaf
 * and returns its four registers. When nothing matches, a CpuId of all zeros is returned, which
 * the capture code reads as an unsupported leaf or the end of a sub-leaf walk.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Common.Chipset;


namespace Intel.PVT.Detection
{
    public class CpuIdSim : ICpuId
	{
        public CpuIdSim()
        {
        }

        /// <summary>
        /// Looks up requested CPUID leaf in simulation input.
        /// If user is using logical processor affinity, finds the correct CPUID data to return by matching the package
        /// ID of the logical processor in affinity to the package ID stored in the CPUID data. 
        /// If user is not using logical processor affinity, defaults to returning CPUID for bootstrapping logical processor.
        /// </summary>
        /// <param name="queryType"></param>
        /// <returns></returns>
		public CpuId GetCpuId(CpuQueryType queryType)
		{
            // Without a sub-leaf, the stored entry with ECX 0 is used.
            return GetCpuId(queryType, 0);
        }

        public CpuId GetCpuId(CpuQueryType queryType, uint ecxValue)
        {
            int lpContainer = 0;

            bool hasAffinity = false;
            
            var logicalProcessors = DetectionEngine.ProcessorModel.GetCPUs();
            // Finds the first processor in the model marked with affinity, and every entry must be
            // a SimCpuPackage for the cast to work. lpContainer then holds that processor's
            // position, or the count if none has affinity.
            for (lpContainer = 0; lpContainer < logicalProcessors.Count; lpContainer++)
            {
                if (((SimCpuPackage)logicalProcessors[lpContainer]).HasAffinity)
                {
                    hasAffinity = true;
                    break;
                }
            }

            if (!hasAffinity)
            {
                // With no affinity set, package 0 answers.
                foreach (CpuIdInfo.CpuPkgIds.CpuIdContainer cpuContainer in CpuIdInfo.CpuPackages[0].CpuIdList)
                {
                    if (cpuContainer.QueryType == queryType && cpuContainer.EcxInput == ecxValue)
                    {
                        return new CpuId(cpuContainer.A, cpuContainer.B, cpuContainer.C, cpuContainer.D);
                    }
                }
            }
            else
            {
                // The package is chosen by position, so the processor at index 1 of GetCPUs()
                // reads CpuPackages[1]; both lists must be in the same order.
                foreach (CpuIdInfo.CpuPkgIds.CpuIdContainer cpuContainer in CpuIdInfo.CpuPackages[lpContainer].CpuIdList)
                {
                    if (cpuContainer.QueryType == queryType && cpuContainer.EcxInput == ecxValue)
                    {
                        return new CpuId(cpuContainer.A, cpuContainer.B, cpuContainer.C, cpuContainer.D);
                    }
                }
            }
            return new CpuId(0, 0, 0, 0);

        }
		
		public CpuId GetCpuIdWithLogicalProcessorAffinity(CpuQueryType cpuQueryType, ILogicalProcessor lp)
		{
            return GetCpuIdWithLogicalProcessorAffinity(cpuQueryType, 0, lp);
		}

        public CpuId GetCpuIdWithLogicalProcessorAffinity(CpuQueryType cpuQueryType, uint ecxValue, ILogicalProcessor lp)
        {

            // Here the package is matched by Id rather than by position: it is the one whose
            // PackageId equals lp.Id, which must exist. FindAll gathers every container for this
            // leaf and sub-leaf, and the first one answers.
            var l = CpuIdInfo.CpuPackages.Find((p) => p.PackageId == lp.Id).CpuIdList.FindAll((p) => p.QueryType == cpuQueryType && p.EcxInput == ecxValue);
            
            if (l.Count > 0)
            {
                return new CpuId(l[0].A, l[0].B, l[0].C, l[0].D);
            }
            else
            {
                return new CpuId(0, 0, 0, 0);
            }
        }
    }
}

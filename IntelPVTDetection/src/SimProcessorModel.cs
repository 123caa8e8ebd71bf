/*
 * Builds the simulated CPU topology from recorded MSR readings, each tagged with package, core and
 * hyper-thread ids. Only readings at one MSR address are used, with a second address as the
 * fallback. Packages run from 0 to the highest package id, and cores span each package's lowest to
 * highest core id. Each core gets as many threads as its highest hyper-thread id plus one. The
 * lists are static, so a new model replaces what earlier instances and ClearAffinity see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Common;
namespace Intel.PVT.Detection
{
    public class SimProcessorModel : IProcessorModel
    {
        private static List<ICpuCore> _allCpuCores;
        private static List<ICpuThread> _allCpuThreads;
        private static List<ICpuPackage> _allCpuPackages;

        public SimProcessorModel(List<MSR> msrs)
        {
            _allCpuPackages = new List<ICpuPackage>();
            _allCpuCores = new List<ICpuCore>();
            _allCpuThreads = new List<ICpuThread>();

            var pkgs = msrs.FindAll(m => m.Address == 0x3A);
            if (pkgs.Count < 1)
            {
                pkgs = msrs.FindAll(m => m.Address == 0x8B);
            }
            // If neither address appears, the constructor throws, and the static lists are left
            // empty because they were already replaced.
            if(pkgs.Count < 1)
            {
                throw new Exception("The simulated MSRs not present, cannot initialize the Simulated ProcessorModel");
            }
            uint pkgCount;
            GetCpuPkgCount(pkgs, out pkgCount);

            // Example: package ids 0 and 1 give pkgCount 2. A package whose core ids are 2 and 5
            // gets cores 2, 3, 4 and 5; cores 3 and 4 have no readings, so GetThreadCount yields
            // one thread each. A gap in package ids, such as 0 and 2, leaves package 1 with no
            // readings, and GetMinCoreId throws.
            for (uint package = 0; package < pkgCount; package++)
            {
                var cpuPackage = new SimCpuPackage(package, new GROUP_AFFINITY());    
                var threads = pkgs.FindAll(m => m.CpuPackageId == package);
                for (uint core = GetMinCoreId(threads); core < GetMaxCoreId(threads) + 1; core++)
                {
                    var cpuCore = new SimCpuCore(core, new GROUP_AFFINITY(), cpuPackage);
                    uint thrdCount;
                    GetThreadCount(threads.FindAll(m => m.CpuCoreId == core), out thrdCount);
                    for (uint t = 0; t < thrdCount; t++)
                    {
                        // Thread ids restart at 0 in every core, so they are unique only within
                        // their core.
                        var cpuThread = new SimCpuThread(t, new GROUP_AFFINITY(), cpuCore);
                        cpuCore.AddThread(cpuThread);
                        _allCpuThreads.Add(cpuThread);
                    }                    
                    _allCpuCores.Add(cpuCore);
                    cpuPackage.AddCore(cpuCore);
                }
                _allCpuPackages.Add(cpuPackage);
            }
        }

        /// <summary>
        /// Returns the highest package id plus one through the out parameter.
        /// </summary>
        private void GetCpuPkgCount(IEnumerable<MSR> msrs, out uint pkg)
        {
            pkg = 0;
            foreach (MSR m in msrs)
            {
                if (m.CpuPackageId > pkg)
                {
                    pkg = m.CpuPackageId;
                }
            }
            pkg++;
        }

        private uint GetMaxCoreId(IEnumerable<MSR> msrs)
        {
            uint ret = 0;
            foreach(MSR m in msrs)
            {
                if(m.CpuCoreId > ret)
                {
                    ret = m.CpuCoreId;
                }
            }
            return ret;
        }

        /// <summary>
        /// Throws on empty input, which happens when a package id inside the range has no readings.
        /// </summary>
        private uint GetMinCoreId(IEnumerable<MSR> msrs)
        {
            uint ret = uint.MaxValue;
            foreach (MSR m in msrs)
            {
                if (m.CpuCoreId < ret)
                {
                    ret = m.CpuCoreId;
                }
            }
            if(ret == uint.MaxValue)
            {
                throw new Exception("Error initializing Simulated Processor Model: could not get the minimum core Id");
            }
            return ret;
        }

        private void GetThreadCount(IEnumerable<MSR> msrs, out uint thread)
        {
            thread = 0;
            foreach(MSR m in msrs)
            {
                if(m.CpuHyperThreadId > thread)
                {
                    thread = m.CpuHyperThreadId;
                }
            }
            thread++;
        }

        /// <summary>
        /// Walks packages only, since their SetAffinity cascades to cores and threads. Throws if
        /// called before any SimProcessorModel has been built, because the list is still null.
        /// </summary>
        public static void ClearAffinity()
        {
            foreach (SimCpuPackage pkg in _allCpuPackages)
            {
                pkg.SetAffinity(false);
            }
        }

        public List<ICpuPackage> GetCPUs()
        {
            return _allCpuPackages;
        }

        public List<ICpuCore> GetCores()
        {
            return _allCpuCores;
        }

        public List<ICpuThread> GetThreads()
        {
            return _allCpuThreads;
        }

        /// <summary>
        /// Does nothing; the topology lasts until another model is constructed.
        /// </summary>
        public void Reset()
        {
        }
    }
}

/*
 * A simulated CPU package holding its cores. Setting its affinity flag cascades to every core and,
 * through them, to every thread.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection
{
    public class SimCpuPackage : SimLogicalProcessor, ICpuPackage
    {
        private List<ICpuCore> _cores;

        public SimCpuPackage(uint id, GROUP_AFFINITY groupAffinity) : base(id, groupAffinity)
        {
            _cores = new List<ICpuCore>();
        }

        /// <summary>
        /// The supplied list is kept by reference, so AddCore appends to the caller's list.
        /// </summary>
        public SimCpuPackage(uint id, GROUP_AFFINITY groupAffinity, List<ICpuCore> cores) 
            : base(id, groupAffinity)
        {
            _cores = cores;
        }

        public void AddCore(SimCpuCore core)
        {
            _cores.Add(core);
        }

        public List<ICpuCore> Cores
        {
            get { return _cores; }
        }

        public void SetAffinity(bool affinity)
        {
            HasAffinity = affinity;
            // Every core must be a SimCpuCore, or the cast in the foreach throws
            // InvalidCastException.
            foreach (SimCpuCore ct in _cores)
            {
                ((SimCpuCore)ct).SetAffinity(affinity);
            }
        }
    }
}

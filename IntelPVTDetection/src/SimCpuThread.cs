/*
 * Leaf of the simulated topology: a hardware thread that remembers its core and keeps an affinity
 * flag. Setting affinity only changes that field.
 */
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
    public class SimCpuThread : SimLogicalProcessor, ICpuThread
    {
        private readonly ICpuCore _parent;

        public SimCpuThread(uint id, GROUP_AFFINITY groupAffinity, ICpuCore parent)
            : base(id, groupAffinity)
        {
            _parent = parent;
        }

        public void SetAffinity(bool affinity)
        {
            HasAffinity = affinity;
        }

        public ICpuCore Parent
        {
            get
            {
                return _parent;
            }
        }
    }
}

/*
 * Base for simulated packages, cores and threads. It holds the id, the group affinity and a
 * HasAffinity flag. It selects one processor by clearing every flag in the model and then setting
 * this node's subtree.
 */
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;

namespace Intel.PVT.Detection
{
    public abstract class SimLogicalProcessor : ILogicalProcessor
    {
        public bool HasAffinity;
        protected uint _id;
        protected GROUP_AFFINITY _groupAffinity;

        public SimLogicalProcessor()
        {
        }

        protected SimLogicalProcessor(SimLogicalProcessor lp)
        {
            _groupAffinity = lp._groupAffinity;
            _id = lp._id;
        }

        internal SimLogicalProcessor(uint id, GROUP_AFFINITY groupAffinity)
        {
            _groupAffinity = groupAffinity;
            _id = id;
        }

        public uint Id
        {
            get
            {
                return _id;
            }
        }

        public GROUP_AFFINITY GroupAffinity
        {
            get
            {
                return _groupAffinity;
            }
        }

        /// <summary>
        /// Order matters: ResetAffinity clears all flags first, so afterwards only this node and
        /// its descendants are flagged. For example, selecting a core flags that core and its
        /// threads, while its package stays unflagged.
        /// </summary>
        public bool SetAffinity()
        {
            ResetAffinity();
            if (this is SimCpuThread)
            {
                ((SimCpuThread)this).SetAffinity(true);
            }
            else if (this is SimCpuCore)
            {
                ((SimCpuCore)this).SetAffinity(true);
            }
            else if (this is SimCpuPackage)
            {
                ((SimCpuPackage)this).SetAffinity(true);
            }
            else
            {
                Logger.Write("Failed to set affinity to simulated SimLogicalProcessor", "Simulator->SimLogicalProcessor", (int)EventId.Critical);
                throw new Exception("Failed to set affinity to simulated SimLogicalProcessor");
            }
            return true;
        }

        /// <summary>
        /// Clears the static model that SimProcessorModel most recently built, not just this node's
        /// subtree, and always returns true.
        /// </summary>
        public bool ResetAffinity()
        {
            SimProcessorModel.ClearAffinity();
            return true;
        }
    }
}

/*
 * A simulated core in the package, core and thread tree built by SimProcessorModel. It keeps its
 * thread list and passes affinity flags down to those threads.
 */
using System.Collections.Generic;
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
    public class SimCpuCore : SimLogicalProcessor, ICpuCore
    {
        private readonly List<ICpuThread> _threads;
        private ICpuPackage _parent;

        /// <summary>
        /// Leaves the thread list null, so AddThread and SetAffinity need one of the other
        /// constructors.
        /// </summary>
        public SimCpuCore()
        {
        }

        /// <summary>
        /// Shares the source's thread list and parent by reference, so threads added to either core
        /// appear in both.
        /// </summary>
        protected SimCpuCore(SimCpuCore c) : base(c)
        {
            _threads = c._threads;
            _parent = c._parent;
        }


        public uint PackageId
        {
            get
            {
                return _parent.Id;
            }
        }

        /// <summary>
        /// Every thread in the list must be a SimCpuThread, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public void SetAffinity(bool affinity)
        {
            HasAffinity = affinity;
            foreach (ICpuThread ct in _threads)
            {
                ((SimCpuThread)ct).SetAffinity(affinity);
            }
        }
        
        internal SimCpuCore(uint id, GROUP_AFFINITY groupAffinity)
            : base(id, groupAffinity)
        {
            _threads = new List<ICpuThread>();
        }

        internal SimCpuCore(uint id, GROUP_AFFINITY groupAffinity, ICpuPackage parent)
            : base(id, groupAffinity)
        {
            _parent = parent;
            _threads = new List<ICpuThread>();
        }

        /// <summary>
        /// Uses the given list as is. The parent stays null until the Parent setter assigns it.
        /// </summary>
        internal SimCpuCore(uint id, GROUP_AFFINITY groupAffinity, List<ICpuThread> threads)
            : base(id, groupAffinity)
        {
            _id = id;
            _threads = threads;
        }

        public void AddThread(ICpuThread thread)
        {
            _threads.Add(thread);
        }

        public List<ICpuThread> Threads
        {
            get
            {
                return _threads;
            }
        }

        public ICpuPackage Parent
        {
            get
            {
                return _parent;
            }
            internal set
            {
                _parent = value;
            }
        }
    }
}

/*
 * Base of the hardware packages, cores and threads built by ProcessorModel. Each node holds its id
 * and the group affinity of the logical processors it spans. SetAffinity pins the calling thread
 * to that group affinity through SetThreadGroupAffinity, and ResetAffinity gives the thread back
 * the affinity it had before the first SetAffinity. Where kernel32 is missing (off Windows) both
 * return false and change nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Intel.PVT.Common
{
    /// <summary>
    /// A package, core or thread of the hardware processor model
    /// </summary>
    public abstract class LogicalProcessor : ILogicalProcessor
    {
        /// <summary>
        /// The affinity the calling thread had before it was first pinned, kept per thread until
        /// ResetAffinity restores it; null while the thread is not pinned.
        /// </summary>
        [ThreadStatic]
        private static GROUP_AFFINITY? _previousAffinity;

        private readonly uint _id;
        private GROUP_AFFINITY _groupAffinity;

        protected LogicalProcessor(uint id, GROUP_AFFINITY groupAffinity)
        {
            _id = id;
            _groupAffinity = groupAffinity;
        }

        public uint Id
        {
            get { return _id; }
        }

        public GROUP_AFFINITY GroupAffinity
        {
            get { return _groupAffinity; }
        }

        /// <summary>
        /// Pins the calling thread to this node's logical processors. A second SetAffinity before
        /// ResetAffinity moves the thread again but keeps the affinity saved by the first.
        /// </summary>
        public bool SetAffinity()
        {
            try
            {
                GROUP_AFFINITY previous;
                if (!SetThreadGroupAffinity(GetCurrentThread(), ref _groupAffinity, out previous))
                {
                    return false;
                }
                if (_previousAffinity == null)
                {
                    _previousAffinity = previous;
                }
                return true;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Restores the affinity the calling thread had before SetAffinity; does nothing and
        /// returns true when the thread is not pinned.
        /// </summary>
        public bool ResetAffinity()
        {
            if (_previousAffinity == null)
            {
                return true;
            }
            GROUP_AFFINITY previous = _previousAffinity.Value;
            GROUP_AFFINITY ignored;
            if (!SetThreadGroupAffinity(GetCurrentThread(), ref previous, out ignored))
            {
                return false;
            }
            _previousAffinity = null;
            return true;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThread();

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetThreadGroupAffinity(IntPtr hThread, ref GROUP_AFFINITY groupAffinity,
            out GROUP_AFFINITY previousGroupAffinity);
    }

    /// <summary>
    /// A hardware processor package
    /// </summary>
    internal sealed class CpuPackage : LogicalProcessor, ICpuPackage
    {
        private readonly List<ICpuCore> _cores = new List<ICpuCore>();

        internal CpuPackage(uint id, GROUP_AFFINITY groupAffinity) : base(id, groupAffinity)
        {
        }

        public List<ICpuCore> Cores
        {
            get { return _cores; }
        }
    }

    /// <summary>
    /// A hardware core
    /// </summary>
    internal sealed class CpuCore : LogicalProcessor, ICpuCore
    {
        private readonly List<ICpuThread> _threads = new List<ICpuThread>();
        private readonly ICpuPackage _parent;

        internal CpuCore(uint id, GROUP_AFFINITY groupAffinity, ICpuPackage parent) : base(id, groupAffinity)
        {
            _parent = parent;
        }

        public List<ICpuThread> Threads
        {
            get { return _threads; }
        }

        public ICpuPackage Parent
        {
            get { return _parent; }
        }
    }

    /// <summary>
    /// A hardware thread
    /// </summary>
    internal sealed class CpuThread : LogicalProcessor, ICpuThread
    {
        private readonly ICpuCore _parent;

        internal CpuThread(uint id, GROUP_AFFINITY groupAffinity, ICpuCore parent) : base(id, groupAffinity)
        {
            _parent = parent;
        }

        public ICpuCore Parent
        {
            get { return _parent; }
        }
    }
}

/*
 * The hardware processor model: the package, core and thread tree of this machine, read once at
 * construction from GetLogicalProcessorInformationEx. Packages are numbered in the order Windows
 * reports them, cores from 0 within their package and threads from 0 within their core, the same
 * numbering the simulated model uses. Each node carries the group affinity of the logical
 * processors under it, so SetAffinity pins the calling thread there. Where kernel32 is missing
 * (off Windows) the topology cannot be read; the model then holds one package with one core of
 * one thread per logical processor the runtime reports, numbered in order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Common
{
    public class ProcessorModel : IProcessorModel
    {
        private const string THIS_MODULE = "ProcessorModel";

        private const string NO_TOPOLOGY = "Processor topology not available ({0}); one core per logical processor is assumed";

        private const int RelationProcessorCore = 0;
        private const int RelationProcessorPackage = 3;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// Offsets in a SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX record: Relationship and Size come
        /// first, then a PROCESSOR_RELATIONSHIP whose GroupCount is at 22 and whose GroupMask
        /// array starts at 24.
        /// </summary>
        private const int SizeOffset = 4;
        private const int GroupCountOffset = 8 + 22;
        private const int GroupMaskOffset = 8 + 24;

        /// <summary>
        /// A KAFFINITY holds at most this many logical processors, so larger groups are split
        /// </summary>
        private static readonly int ProcessorsPerGroup = IntPtr.Size * 8;

        private readonly List<ICpuPackage> _packages = new List<ICpuPackage>();
        private readonly List<ICpuCore> _cores = new List<ICpuCore>();
        private readonly List<ICpuThread> _threads = new List<ICpuThread>();

        public ProcessorModel()
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    ReadTopology();
                }
                catch (DllNotFoundException ex)
                {
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format(NO_TOPOLOGY, ex.Message), THIS_MODULE, 2);
                    BuildFlatTopology();
                }
                catch (EntryPointNotFoundException ex)
                {
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format(NO_TOPOLOGY, ex.Message), THIS_MODULE, 2);
                    BuildFlatTopology();
                }
            }
        }

        public List<ICpuPackage> GetCPUs()
        {
            return _packages;
        }

        public List<ICpuCore> GetCores()
        {
            return _cores;
        }

        public List<ICpuThread> GetThreads()
        {
            return _threads;
        }

        /// <summary>
        /// Builds the tree from the package records and the core records. A core belongs to the
        /// package whose mask in the core's group shares a bit with the core's mask; each set bit of
        /// the core's mask is one thread.
        /// </summary>
        private void ReadTopology()
        {
            List<GROUP_AFFINITY[]> packageMasks = ReadRelations(RelationProcessorPackage);
            List<GROUP_AFFINITY[]> coreMasks = ReadRelations(RelationProcessorCore);

            for (int p = 0; p < packageMasks.Count; p++)
            {
                GROUP_AFFINITY[] pkgGroups = packageMasks[p];
                var package = new CpuPackage((uint)p, pkgGroups.Length > 0 ? pkgGroups[0] : new GROUP_AFFINITY());
                _packages.Add(package);

                uint coreId = 0;
                foreach (GROUP_AFFINITY[] coreGroups in coreMasks)
                {
                    GROUP_AFFINITY coreMask = coreGroups[0];
                    if (!Overlaps(pkgGroups, coreMask))
                    {
                        continue;
                    }
                    var core = new CpuCore(coreId++, coreMask, package);
                    package.Cores.Add(core);
                    _cores.Add(core);

                    ulong mask = coreMask.Mask.ToUInt64();
                    uint threadId = 0;
                    for (int bit = 0; bit < ProcessorsPerGroup; bit++)
                    {
                        if ((mask & (1UL << bit)) == 0)
                        {
                            continue;
                        }
                        var thread = new CpuThread(threadId++, MakeAffinity(coreMask.Group, bit), core);
                        core.Threads.Add(thread);
                        _threads.Add(thread);
                    }
                }
            }
        }

        private static bool Overlaps(GROUP_AFFINITY[] groups, GROUP_AFFINITY mask)
        {
            foreach (GROUP_AFFINITY g in groups)
            {
                if (g.Group == mask.Group && (g.Mask.ToUInt64() & mask.Mask.ToUInt64()) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the GroupMask array of every record of one relationship type
        /// </summary>
        private static List<GROUP_AFFINITY[]> ReadRelations(int relationship)
        {
            var result = new List<GROUP_AFFINITY[]>();
            uint length = 0;
            if (!GetLogicalProcessorInformationEx(relationship, IntPtr.Zero, ref length)
                && Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            IntPtr buffer = Marshal.AllocHGlobal((int)length);
            try
            {
                if (!GetLogicalProcessorInformationEx(relationship, buffer, ref length))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                int groupAffinitySize = Marshal.SizeOf(typeof(GROUP_AFFINITY));
                int offset = 0;
                while (offset < length)
                {
                    IntPtr record = IntPtr.Add(buffer, offset);
                    int size = Marshal.ReadInt32(record, SizeOffset);
                    int groupCount = (ushort)Marshal.ReadInt16(record, GroupCountOffset);
                    var groups = new GROUP_AFFINITY[groupCount];
                    for (int i = 0; i < groupCount; i++)
                    {
                        groups[i] = (GROUP_AFFINITY)Marshal.PtrToStructure(
                            IntPtr.Add(record, GroupMaskOffset + i * groupAffinitySize), typeof(GROUP_AFFINITY));
                    }
                    result.Add(groups);
                    offset += size;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return result;
        }

        /// <summary>
        /// One package holding, for each logical processor the runtime reports, a core of one
        /// thread; processor n is bit n % 64 (or 32) of group n / 64, and the package spans group 0.
        /// </summary>
        private void BuildFlatTopology()
        {
            ulong groupZeroMask = 0;
            for (int n = 0; n < Environment.ProcessorCount && n < ProcessorsPerGroup; n++)
            {
                groupZeroMask |= 1UL << n;
            }
            var package = new CpuPackage(0, new GROUP_AFFINITY { Group = 0, Mask = new UIntPtr(groupZeroMask) });
            _packages.Add(package);
            for (int n = 0; n < Environment.ProcessorCount; n++)
            {
                GROUP_AFFINITY affinity = MakeAffinity((ushort)(n / ProcessorsPerGroup), n % ProcessorsPerGroup);
                var core = new CpuCore((uint)n, affinity, package);
                var thread = new CpuThread(0, affinity, core);
                core.Threads.Add(thread);
                package.Cores.Add(core);
                _cores.Add(core);
                _threads.Add(thread);
            }
        }

        private static GROUP_AFFINITY MakeAffinity(ushort group, int bit)
        {
            return new GROUP_AFFINITY { Group = group, Mask = new UIntPtr(1UL << bit) };
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetLogicalProcessorInformationEx(int relationshipType, IntPtr buffer,
            ref uint returnedLength);
    }
}

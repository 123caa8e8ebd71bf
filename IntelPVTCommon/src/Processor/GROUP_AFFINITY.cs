/*
 * The Win32 GROUP_AFFINITY structure (winnt.h): a processor group number and a mask of the logical
 * processors within that group. Its layout matches the native one, so it is passed as it is to
 * SetThreadGroupAffinity and read as it is from GetLogicalProcessorInformationEx records.
 */
using System;
using System.Runtime.InteropServices;

namespace Intel.PVT.Common
{
    [StructLayout(LayoutKind.Sequential)]
    public struct GROUP_AFFINITY
    {
        /// <summary>
        /// KAFFINITY: one bit per logical processor of the group, pointer-sized
        /// </summary>
        public UIntPtr Mask;
        public ushort Group;
        public ushort Reserved0;
        public ushort Reserved1;
        public ushort Reserved2;
    }
}

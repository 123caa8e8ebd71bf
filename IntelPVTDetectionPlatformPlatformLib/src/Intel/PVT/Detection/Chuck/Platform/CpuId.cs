/*
 * Executes the CPUID instruction for PlatformLib.GetCpuId. Managed code has no CPUID, so a few
 * bytes of machine code that run it and store EAX, EBX, ECX and EDX are copied into executable
 * memory from VirtualAlloc and called through a delegate; the memory is freed after each query.
 * There is one routine for 64-bit and one for 32-bit processes. The query runs on the current
 * logical processor, so callers pin the thread first when the answer depends on it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Intel.PVT.Detection.Chuck.Platform
{
    /// <summary>
    /// Native CPUID for the current logical processor
    /// </summary>
    internal static class CpuId
    {
        private const uint MEM_COMMIT = 0x1000;
        private const uint MEM_RESERVE = 0x2000;
        private const uint MEM_RELEASE = 0x8000;
        private const uint PAGE_EXECUTE_READWRITE = 0x40;

        /// <summary>
        /// void cpuid(uint leaf, uint subLeaf, uint* registers), Windows x64 calling convention:
        /// leaf in ecx, sub-leaf in edx, registers in r8. rbx is saved because CPUID writes it.
        /// </summary>
        private static readonly byte[] Cpuid64 =
        {
            0x53,                   // push rbx
            0x89, 0xC8,             // mov  eax, ecx
            0x89, 0xD1,             // mov  ecx, edx
            0x0F, 0xA2,             // cpuid
            0x41, 0x89, 0x00,       // mov  [r8], eax
            0x41, 0x89, 0x58, 0x04, // mov  [r8+4], ebx
            0x41, 0x89, 0x48, 0x08, // mov  [r8+8], ecx
            0x41, 0x89, 0x50, 0x0C, // mov  [r8+12], edx
            0x5B,                   // pop  rbx
            0xC3                    // ret
        };

        /// <summary>
        /// The same routine for x86 cdecl: the arguments are on the stack, above the two saved
        /// registers and the return address.
        /// </summary>
        private static readonly byte[] Cpuid32 =
        {
            0x53,                   // push ebx
            0x57,                   // push edi
            0x8B, 0x44, 0x24, 0x0C, // mov  eax, [esp+12]
            0x8B, 0x4C, 0x24, 0x10, // mov  ecx, [esp+16]
            0x8B, 0x7C, 0x24, 0x14, // mov  edi, [esp+20]
            0x0F, 0xA2,             // cpuid
            0x89, 0x07,             // mov  [edi], eax
            0x89, 0x5F, 0x04,       // mov  [edi+4], ebx
            0x89, 0x4F, 0x08,       // mov  [edi+8], ecx
            0x89, 0x57, 0x0C,       // mov  [edi+12], edx
            0x5F,                   // pop  edi
            0x5B,                   // pop  ebx
            0xC3                    // ret
        };

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void CpuIdRoutine(uint leaf, uint subLeaf, [Out] uint[] registers);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr VirtualAlloc(IntPtr lpAddress, UIntPtr dwSize, uint flAllocationType, uint flProtect);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool VirtualFree(IntPtr lpAddress, UIntPtr dwSize, uint dwFreeType);

        /// <summary>
        /// Runs CPUID with EAX = the query's leaf and ECX = ecxValue.
        /// </summary>
        /// <param name="cpuQueryType">leaf</param>
        /// <param name="ecxValue">sub-leaf</param>
        /// <param name="eax">EAX output</param>
        /// <param name="ebx">EBX output</param>
        /// <param name="ecx">ECX output</param>
        /// <param name="edx">EDX output</param>
        public static void GetCpuId(CpuQueryType cpuQueryType, uint ecxValue,
            out uint eax, out uint ebx, out uint ecx, out uint edx)
        {
            var code = IntPtr.Size == 8 ? Cpuid64 : Cpuid32;
            var memory = VirtualAlloc(IntPtr.Zero, (UIntPtr)(uint)code.Length, MEM_COMMIT | MEM_RESERVE, PAGE_EXECUTE_READWRITE);
            if (memory == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                Marshal.Copy(code, 0, memory, code.Length);
                var routine = (CpuIdRoutine)Marshal.GetDelegateForFunctionPointer(memory, typeof(CpuIdRoutine));

                var registers = new uint[4];
                routine((uint)cpuQueryType, ecxValue, registers);

                eax = registers[0];
                ebx = registers[1];
                ecx = registers[2];
                edx = registers[3];
            }
            finally
            {
                VirtualFree(memory, UIntPtr.Zero, MEM_RELEASE);
            }
        }
    }
}

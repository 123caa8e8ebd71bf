/*
 * Facts about the processor that the wizard checks before it starts. IsGenuineIntel reads the
 * vendor string of CPUID leaf 0, which the processor returns in EBX, EDX and ECX, in that order.
 */
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Chuck.Platform;

namespace Intel.PVT.Detection.Platform
{
    public static class PlatformInfo
    {
        private const string INTEL_VENDOR = "GenuineIntel";

        /// <summary>
        /// True when the processor's CPUID vendor string is GenuineIntel.
        /// </summary>
        public static bool IsGenuineIntel
        {
            get
            {
                uint eax, ebx, ecx, edx;
                CpuId.GetCpuId(CpuQueryType.VendorString1, 0, out eax, out ebx, out ecx, out edx);
                return VendorString(ebx, edx, ecx) == INTEL_VENDOR;
            }
        }

        /// <summary>
        /// The twelve ASCII characters of the vendor string, four from each register, low byte
        /// first.
        /// </summary>
        private static string VendorString(params uint[] registers)
        {
            var text = new System.Text.StringBuilder(12);
            foreach (uint register in registers)
            {
                for (int shift = 0; shift < 32; shift += 8)
                {
                    text.Append((char)((register >> shift) & 0xFF));
                }
            }
            return text.ToString();
        }
    }
}

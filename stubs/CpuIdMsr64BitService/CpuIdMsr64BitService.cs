// Stand-in for the 64-bit CPUID/MSR helper service: on 64-bit Windows the program starts a 64-bit
// helper process and reaches it over a pipe for CPUID and MSR reads. That helper is not part of
// the project and does not exist here, so PipeService is always null; the callers then set
// ErrorReadingFrom64BitAppOccurred and fall back to the driver library or the platform library,
// as they do when the pipe fails.
using Intel.PVT.Common.Interfaces;

namespace Intel.PVT.Common
{
    public static class CpuIdMsr64BitService
    {
        /// <summary>
        /// The pipe to the 64-bit helper; null, since no helper was started
        /// </summary>
        public static ICpuIdMsr64Bit PipeService
        {
            get { return null; }
        }

        /// <summary>
        /// Whether the 64-bit helper was ever started; never here
        /// </summary>
        public static bool Was64BitAppInitialized
        {
            get { return false; }
        }

        /// <summary>
        /// Set by the callers when a read through the pipe failed and they fell back
        /// </summary>
        public static bool ErrorReadingFrom64BitAppOccurred { get; set; }

        /// <summary>
        /// Stops the 64-bit helper; there is none, so this does nothing
        /// </summary>
        public static void CloseService(bool force)
        {
        }
    }
}

/*
 * FLCOMP, component section dword 0 (read through FDOC/FDOD, section 1 index 0).
 */
namespace Intel.PVT.Common
{
    public class FlCompRegister : Register
    {
        public FlCompRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// Density of the first flash component, bits 2:0: 0 = 512 KB, doubling up to 7 = 64 MB.
        /// </summary>
        public ulong Component0Density { get { return GetField(0, 3); } }
    }
}

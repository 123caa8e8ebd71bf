/*
 * FLMAP1, descriptor map dword 2 (read through FDOC/FDOD, section 0 index 2). Base addresses are
 * in 16-byte units: flash address bits 11:4.
 */
namespace Intel.PVT.Common
{
    public class FlMap1Register : Register
    {
        public FlMap1Register(uint value) : base(value)
        {
        }

        /// <summary>
        /// FMBA, bits 7:0: flash master section base.
        /// </summary>
        public ulong FlashMasterBaseAddress { get { return GetField(0, 8); } }

        /// <summary>
        /// FPSBA, bits 23:16: PCH strap section base.
        /// </summary>
        public ulong FlashPCHStrapBaseAddress { get { return GetField(16, 8); } }
    }
}

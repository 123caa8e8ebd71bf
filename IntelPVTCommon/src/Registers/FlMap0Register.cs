/*
 * FLMAP0, descriptor map dword 1 (read through FDOC/FDOD, section 0 index 1). Base addresses are
 * in 16-byte units: flash address bits 11:4.
 */
namespace Intel.PVT.Common
{
    public class FlMap0Register : Register
    {
        public FlMap0Register(uint value) : base(value)
        {
        }

        /// <summary>
        /// FCBA, bits 7:0: flash component section base.
        /// </summary>
        public ulong FlashComponentBaseAddress { get { return GetField(0, 8); } }

        /// <summary>
        /// NC, bits 9:8: number of flash components minus one.
        /// </summary>
        public ulong NumberOfComponents { get { return GetField(8, 2); } }

        /// <summary>
        /// FRBA, bits 23:16: flash region section base.
        /// </summary>
        public ulong FlashRegionBaseAddress { get { return GetField(16, 8); } }
    }
}

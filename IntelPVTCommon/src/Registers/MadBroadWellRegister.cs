/*
 * MAD_CHNL, the memory address decoder channel register of Broadwell processors (MCHBAR + 5000h).
 */
namespace Intel.PVT.Common
{
    public class MadBroadWellRegister : Register
    {
        /// <summary>
        /// Offset from MCHBAR.
        /// </summary>
        public const uint RegisterOffset = 0x5000;

        public MadBroadWellRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// LPDDR, bit 6: 1 = LPDDR3.
        /// </summary>
        public ulong Lpddr { get { return GetField(6, 1); } }

        /// <summary>
        /// DDR4, bit 7: 1 = DDR4.
        /// </summary>
        public ulong Ddr4 { get { return GetField(7, 1); } }
    }
}

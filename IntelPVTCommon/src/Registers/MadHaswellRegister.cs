/*
 * MAD_CHNL, the memory address decoder channel register of Haswell processors (MCHBAR + 5000h).
 */
namespace Intel.PVT.Common
{
    public class MadHaswellRegister : Register
    {
        /// <summary>
        /// Offset from MCHBAR.
        /// </summary>
        public const uint RegisterOffset = 0x5000;

        public MadHaswellRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// LPDDR, bit 6: 1 = LPDDR3, 0 = DDR3.
        /// </summary>
        public ulong Lpddr { get { return GetField(6, 1); } }
    }
}

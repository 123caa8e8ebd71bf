/*
 * MAD_INTER_CHANNEL, the inter-channel memory address decoder register of Skylake and later
 * client processors (MCHBAR + 5000h).
 */
namespace Intel.PVT.Common
{
    public class MadSkyLakeRegister : Register
    {
        /// <summary>
        /// Offset from MCHBAR.
        /// </summary>
        public const uint RegisterOffset = 0x5000;

        public MadSkyLakeRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// DDR_TYPE, bits 1:0: 0 DDR4, 1 DDR3, 2 LPDDR3, 3 LPDDR4.
        /// </summary>
        public ulong DDR { get { return GetField(0, 2); } }
    }
}

/*
 * HSFS, the 16-bit hardware sequencing flash status register at SPIBAR + 04h (and MBARB + 04h
 * for GbE) of the PCHs before the 100 Series.
 */
namespace Intel.PVT.Common
{
    public class HsfsRegister
    {
        public HsfsRegister(ushort value)
        {
            RegisterValue = value;
        }

        /// <summary>
        /// Register bits 15:0.
        /// </summary>
        public ushort RegisterValue { get; set; }

        /// <summary>
        /// Flash descriptor override pin-strap status, bit 13.
        /// </summary>
        public ulong FDOPSS { get { return Register.GetBits(RegisterValue, 13, 1); } }

        /// <summary>
        /// Flash descriptor valid, bit 14.
        /// </summary>
        public ulong FDV { get { return Register.GetBits(RegisterValue, 14, 1); } }

        /// <summary>
        /// Flash configuration lock-down, bit 15.
        /// </summary>
        public ulong FLOCKDN { get { return Register.GetBits(RegisterValue, 15, 1); } }
    }
}
